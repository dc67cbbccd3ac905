// Stand-in for Unity's physics: rigidbodies, the fixed step (moving spheres against boxes and spheres), contact messages and raycasts.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public float mass = 1f;
        public Vector3 linearVelocity;
        public Vector3 angularVelocity;
        public bool isKinematic;
        public bool useGravity = true;
        public float linearDamping;
        public float angularDamping = 0.05f;
        public float maxAngularVelocity = 7f;

        Vector3 acceleration, velocityChange;
        internal Dictionary<Collider, Collision> touching = new Dictionary<Collider, Collision>();
        internal HashSet<Collider> inside = new HashSet<Collider>();

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) =>
            Add(ref acceleration, ref velocityChange, force, mode, mass);

        static void Add(ref Vector3 perSecond, ref Vector3 atOnce, Vector3 value, ForceMode mode, float resistance)
        {
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) value /= resistance;
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) perSecond += value;
            else atOnce += value;
        }

        /// <summary>Applies gravity, the forces added since the last step and damping to the velocities.</summary>
        internal void Integrate(float dt)
        {
            if (!isKinematic)
            {
                if (useGravity) acceleration += Physics.gravity;
                linearVelocity = (linearVelocity + acceleration * dt + velocityChange) * Mathf.Clamp01(1f - linearDamping * dt);
                angularVelocity *= Mathf.Clamp01(1f - angularDamping * dt);
                ClampSpin();
            }
            acceleration = velocityChange = Vector3.zero;
        }

        internal void ClampSpin()
        {
            float speed = angularVelocity.magnitude;
            if (speed > maxAngularVelocity) angularVelocity *= maxAngularVelocity / speed;
        }

        internal override Component Copy()
        {
            var copy = (Rigidbody)base.Copy();
            copy.touching = new Dictionary<Collider, Collision>();
            copy.inside = new HashSet<Collider>();
            return copy;
        }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    public class Collision
    {
        readonly ContactPoint[] points;

        internal Collision(Collider collider, Vector3 relativeVelocity, Vector3 point, Vector3 normal)
        {
            this.collider = collider;
            this.relativeVelocity = relativeVelocity;
            // Each collision carries exactly one contact point, whereas Unity can report several
            // points for one touching pair.
            points = new[] { new ContactPoint { point = point, normal = normal } };
        }

        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        /// <summary>The other object's velocity relative to this one's, before the contact.</summary>
        public Vector3 relativeVelocity { get; }
        public int contactCount => points.Length;
        public ContactPoint GetContact(int index) => points[index];

        /// <summary>The same contact as the other object sees it.</summary>
        internal Collision Mirror(Collider own) => new Collision(own, -relativeVelocity, points[0].point, -points[0].normal);
    }

    public struct Ray
    {
        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }

        public Vector3 origin { get; }
        public Vector3 direction { get; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };

        /// <summary>Unity's built-in layers; any other name is -1.</summary>
        public static int NameToLayer(string layerName)
        {
            // Layers named in a project's settings also resolve in Unity; here every such name
            // gives -1.
            switch (layerName)
            {
                case "Default": return 0;
                case "TransparentFX": return 1;
                case "Ignore Raycast": return 2;
                case "Water": return 4;
                case "UI": return 5;
                default: return -1;
            }
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        public static float bounceThreshold = 2f;
        public static float defaultContactOffset = 0.01f;
        /// <summary>
        /// Raycasts default to this mask, which includes layer 2, whereas Unity's default raycast
        /// mask leaves out the Ignore Raycast layer.
        /// </summary>
        const int AllLayers = -1;
        const int MaxHitsPerStep = 8;
        const float Touch = 1e-4f;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers) =>
            Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);

        /// <summary>The nearest collider the ray enters within maxDistance; colliders holding the origin are not hit.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = AllLayers)
        {
            hitInfo = default;
            var dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool found = false;
            foreach (var collider in Colliders())
            {
                if ((layerMask & (1 << collider.gameObject.layer)) == 0 || collider.Distance(origin, out _) < 0f) continue;
                float distance = collider.Entry(origin, dir, 0f);
                if (float.IsInfinity(distance) || distance > maxDistance) continue;
                hitInfo = new RaycastHit { point = origin + dir * distance, collider = collider };
                maxDistance = distance;
                found = true;
            }
            return found;
        }

        static List<Collider> Colliders() => World.objects.Where(go => go.activeInHierarchy)
            .SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled).ToList();

        /// <summary>One fixed step: moves each non-kinematic body, then sends its contact messages.</summary>
        internal static void Step(float dt)
        {
            var colliders = Colliders();
            var bodies = World.objects.Where(go => go.activeInHierarchy).Select(go => go.GetComponent<Rigidbody>()).Where(b => b != null).ToList();
            foreach (var body in bodies)
            {
                var touching = new Dictionary<Collider, Collision>();
                var inside = new HashSet<Collider>();
                body.Integrate(dt);
                // Other bodies' colliders act as fixed obstacles. Respond changes only the moving
                // body's own velocity and spin, whereas Unity's solver also pushes the other body.
                if (!body.isKinematic) Move(body, colliders.Where(c => c.attachedBody != body).ToList(), dt, touching, inside);
                Report(body, touching, inside);
            }
        }

        /// <summary>Sweeps the body's sphere along its step, stopping at each solid it meets to bounce or slide, and notes what it touched.</summary>
        static void Move(Rigidbody body, List<Collider> others, float dt, Dictionary<Collider, Collision> touching, HashSet<Collider> inside)
        {
            var transform = body.transform;
            var sphere = body.GetComponent<SphereCollider>();
            // Only an enabled SphereCollider on the body collides. A body without one moves
            // through everything, whereas Unity collides bodies of any collider shape.
            if (sphere == null || !sphere.enabled)
            {
                transform.position += body.linearVelocity * dt;
                Rotate(body, dt);
                return;
            }
            float r = sphere.worldRadius, skin = Mathf.Max(defaultContactOffset, Touch), left = dt;
            Vector3 offset = sphere.worldCenter - transform.position, p = transform.position + offset, v = body.linearVelocity, w = body.angularVelocity;
            foreach (var c in others)
            {
                float depth = c.Distance(p, out var n) - r;
                if (!c.isTrigger && depth < 0f) p -= n * depth;
            }
            for (int i = 0; i < MaxHitsPerStep && left > 0f; i++)
            {
                Collider hit = null;
                float time = left;
                var normal = Vector3.zero;
                foreach (var c in others)
                {
                    if (!c.isTrigger && Sweep(c, p, v, r, time, out float t, out var n))
                    {
                        hit = c;
                        time = t;
                        normal = n;
                    }
                }
                foreach (var c in others)
                    if (c.isTrigger && (c.Distance(p, out _) <= r || Sweep(c, p, v, r, time, out _, out _))) inside.Add(c);
                p += v * time;
                left -= time;
                if (hit == null) break;
                if (!touching.ContainsKey(hit)) touching[hit] = new Collision(hit, -v, p - normal * r, normal);
                Respond(sphere, hit, normal, r, ref v, ref w);
            }
            foreach (var c in others)
            {
                float gap = c.Distance(p, out var n) - r;
                if (c.isTrigger && gap <= 0f) inside.Add(c);
                else if (!c.isTrigger && gap <= skin && !touching.ContainsKey(c))
                {
                    n = c.ContactNormal(p, r, n);
                    touching[c] = new Collision(c, -v, p - n * r, n);
                }
            }
            transform.position = p - offset;
            body.linearVelocity = v;
            body.angularVelocity = w;
            body.ClampSpin();
            Rotate(body, dt);
        }

        /// <summary>Whether the sphere, moving in, meets the collider within the time limit (at once when touching it), and when and where.</summary>
        static bool Sweep(Collider c, Vector3 p, Vector3 v, float r, float limit, out float time, out Vector3 normal)
        {
            time = 0f;
            if (c.Distance(p, out normal) - r <= Touch)
            {
                normal = c.ContactNormal(p, r, normal);
                return Vector3.Dot(v, normal) < -1e-6f;
            }
            float speed = v.magnitude;
            if (speed < 1e-6f) return false;
            // From the entry of the bounds, advance by the gap: the sphere can't close a gap faster than its speed.
            time = c.Entry(p, v, r);
            for (int i = 0; i < 32 && time <= limit; i++)
            {
                float gap = c.Distance(p + v * time, out normal) - r;
                if (gap <= Touch)
                {
                    normal = c.ContactNormal(p + v * time, r, normal);
                    return Vector3.Dot(v, normal) < 0f;
                }
                time += gap / speed;
            }
            return false;
        }

        /// <summary>A sphere's contact response: the normal speed bounces above bounceThreshold or stops, then friction
        /// works against the slip of the contact point, turning sliding into rolling (ω = v / r).</summary>
        static void Respond(Collider own, Collider other, Vector3 n, float r, ref Vector3 v, ref Vector3 w)
        {
            PhysicsMaterial a = own.usedMaterial, b = other.usedMaterial;
            float approach = -Vector3.Dot(v, n);
            float bounce = approach > bounceThreshold ? PhysicsMaterial.Combine(a.bounciness, b.bounciness, a.bounceCombine, b.bounceCombine) : 0f;
            float push = approach * (1f + bounce);
            v += n * push;
            var slip = v - n * Vector3.Dot(v, n) + Vector3.Cross(w, -n * r);
            float slipSpeed = slip.magnitude;
            if (slipSpeed < 1e-6f) return;
            // A tangential impulse j (per unit mass) changes a solid sphere's slip by 3.5 j: j from its speed, 2.5 j from its spin.
            float friction = PhysicsMaterial.Combine(a.dynamicFriction, b.dynamicFriction, a.frictionCombine, b.frictionCombine);
            float j = Mathf.Min(slipSpeed / 3.5f, friction * push);
            v -= slip * (j / slipSpeed);
            w += Vector3.Cross(n, slip) * (2.5f * j / (slipSpeed * r));
        }

        static void Rotate(Rigidbody body, float dt)
        {
            var w = body.angularVelocity;
            if (w.sqrMagnitude > 0f) body.transform.rotation = Quaternion.AngleAxis(w.magnitude * dt * Mathf.Rad2Deg, w) * body.transform.rotation;
        }

        /// <summary>OnCollisionEnter/Stay/Exit and OnTriggerEnter/Exit to the body's object and the other object.</summary>
        static void Report(Rigidbody body, Dictionary<Collider, Collision> touching, HashSet<Collider> inside)
        {
            // OnTriggerStay is never sent, unlike Unity, which sends it on each step while a
            // collider stays inside a trigger.
            Dictionary<Collider, Collision> before = body.touching;
            HashSet<Collider> wasInside = body.inside;
            body.touching = touching;
            body.inside = inside;
            var own = body.GetComponent<SphereCollider>();
            // Exits first, so an object rolling from one collider onto another ends up touching.
            foreach (var pair in before) if (!touching.ContainsKey(pair.Key)) Tell(body, own, pair.Key, "OnCollisionExit", pair.Value);
            foreach (var c in wasInside) if (!inside.Contains(c)) Tell(body, own, c, "OnTriggerExit", null);
            foreach (var pair in touching) Tell(body, own, pair.Key, before.ContainsKey(pair.Key) ? "OnCollisionStay" : "OnCollisionEnter", pair.Value);
            foreach (var c in inside) if (!wasInside.Contains(c)) Tell(body, own, c, "OnTriggerEnter", null);
        }

        static void Tell(Rigidbody body, Collider own, Collider other, string message, Collision collision)
        {
            Send(body.gameObject, message, collision ?? (object)other);
            Send(other.gameObject, message, collision != null ? collision.Mirror(own) : (object)own);
        }

        static void Send(GameObject go, string message, object argument)
        {
            foreach (var behaviour in go.components.OfType<MonoBehaviour>().ToArray()) World.Send(behaviour, message, argument);
        }

        internal static void Reset()
        {
            gravity = new Vector3(0f, -9.81f, 0f);
            bounceThreshold = 2f;
            defaultContactOffset = 0.01f;
        }
    }
}
