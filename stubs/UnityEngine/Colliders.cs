// Stand-in for Unity's colliders and physics materials: boxes and spheres, axis-aligned at their object's position.
namespace UnityEngine
{
    /// <summary>
    /// Each collider gives a signed distance with its outward normal, the time a moving sphere
    /// first reaches it, and a contact normal. A box works from its center offset and size scaled
    /// by the object's lossy scale, and finds entry by slab tests on its bounds grown by the
    /// sphere's radius. A sphere scales its radius by the largest absolute scale axis and solves a
    /// quadratic for entry. A box reports a face normal once the sphere sits level with that face,
    /// checking y first. Friction and bounce combine by the higher-ranked of the two modes, and a
    /// collider with no material uses one shared default.
    /// </summary>
    public enum PhysicsMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    public class PhysicsMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicsMaterialCombine frictionCombine;
        public PhysicsMaterialCombine bounceCombine;

        internal static readonly PhysicsMaterial standard = new PhysicsMaterial();

        /// <summary>Two values combined as Unity does: of two different modes the higher ranked wins (Average, Minimum, Multiply, Maximum).</summary>
        internal static float Combine(float a, float b, PhysicsMaterialCombine modeA, PhysicsMaterialCombine modeB)
        {
            switch (Rank(modeA) >= Rank(modeB) ? modeA : modeB)
            {
                case PhysicsMaterialCombine.Minimum: return Mathf.Min(a, b);
                case PhysicsMaterialCombine.Multiply: return a * b;
                case PhysicsMaterialCombine.Maximum: return Mathf.Max(a, b);
                default: return (a + b) / 2f;
            }
        }

        static int Rank(PhysicsMaterialCombine mode) =>
            mode == PhysicsMaterialCombine.Minimum ? 1 : mode == PhysicsMaterialCombine.Multiply ? 2 : (int)mode;
    }

    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;
        public PhysicsMaterial material { get; set; }

        internal PhysicsMaterial usedMaterial => material ?? PhysicsMaterial.standard;

        internal Vector3 WorldPoint(Vector3 local) => transform.position + Vector3.Scale(local, transform.lossyScale);

        /// <summary>Signed distance from the point to the surface (negative inside) and the outward normal nearest it.</summary>
        internal abstract float Distance(Vector3 point, out Vector3 normal);

        /// <summary>When a sphere of radius r at p moving by v per unit time first reaches the shape (a box: its bounds grown by r);
        /// 0 when already there, infinity when never.</summary>
        internal abstract float Entry(Vector3 p, Vector3 v, float r);

        /// <summary>The normal a sphere of radius r at p touching the collider meets.</summary>
        internal virtual Vector3 ContactNormal(Vector3 p, float r, Vector3 normal) => normal;

        internal Rigidbody attachedBody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 half
        {
            get
            {
                var s = Vector3.Scale(size, transform.lossyScale);
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)) * 0.5f;
            }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 h = half, d = point - WorldPoint(center);
            var q = new Vector3(Mathf.Abs(d.x) - h.x, Mathf.Abs(d.y) - h.y, Mathf.Abs(d.z) - h.z);
            var outside = new Vector3(Mathf.Sign(d.x) * Mathf.Max(q.x, 0f), Mathf.Sign(d.y) * Mathf.Max(q.y, 0f), Mathf.Sign(d.z) * Mathf.Max(q.z, 0f));
            float distance = outside.magnitude;
            if (distance > 0f)
            {
                normal = outside / distance;
                return distance;
            }
            // Inside: the nearest face.
            if (q.x >= q.y && q.x >= q.z) normal = new Vector3(Mathf.Sign(d.x), 0f, 0f);
            else if (q.y >= q.z) normal = new Vector3(0f, Mathf.Sign(d.y), 0f);
            else normal = new Vector3(0f, 0f, Mathf.Sign(d.z));
            return Mathf.Max(q.x, Mathf.Max(q.y, q.z));
        }

        internal override float Entry(Vector3 p, Vector3 v, float r)
        {
            Vector3 h = half + Vector3.one * r, d = p - WorldPoint(center);
            float enter = 0f, exit = float.PositiveInfinity;
            return Slab(d.x, v.x, h.x, ref enter, ref exit) && Slab(d.y, v.y, h.y, ref enter, ref exit) && Slab(d.z, v.z, h.z, ref enter, ref exit)
                ? enter : float.PositiveInfinity;
        }

        /// <summary>A sphere level with a face meets the face, not its edge: rolling over the seam of two boxes doesn't bump.</summary>
        internal override Vector3 ContactNormal(Vector3 p, float r, Vector3 normal)
        {
            Vector3 h = half, d = p - WorldPoint(center);
            const float level = 1e-3f;
            if (Mathf.Abs(d.y) - h.y >= r - level) return new Vector3(0f, Mathf.Sign(d.y), 0f);
            if (Mathf.Abs(d.x) - h.x >= r - level) return new Vector3(Mathf.Sign(d.x), 0f, 0f);
            if (Mathf.Abs(d.z) - h.z >= r - level) return new Vector3(0f, 0f, Mathf.Sign(d.z));
            return normal;
        }

        static bool Slab(float p, float v, float h, ref float enter, ref float exit)
        {
            if (Mathf.Abs(v) < 1e-12f) return Mathf.Abs(p) <= h;
            float t1 = (-h - p) / v, t2 = (h - p) / v;
            enter = Mathf.Max(enter, Mathf.Min(t1, t2));
            exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            return enter <= exit;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal Vector3 worldCenter => WorldPoint(center);

        internal float worldRadius
        {
            get
            {
                var s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            var d = point - worldCenter;
            float length = d.magnitude;
            normal = length > 0f ? d / length : Vector3.up;
            return length - worldRadius;
        }

        internal override float Entry(Vector3 p, Vector3 v, float r)
        {
            var m = p - worldCenter;
            float reach = worldRadius + r, c = Vector3.Dot(m, m) - reach * reach, b = Vector3.Dot(m, v), a = Vector3.Dot(v, v);
            if (c <= 0f) return 0f;
            float discriminant = b * b - a * c;
            return b >= 0f || discriminant < 0f ? float.PositiveInfinity : (-b - Mathf.Sqrt(discriminant)) / a;
        }
    }
}
