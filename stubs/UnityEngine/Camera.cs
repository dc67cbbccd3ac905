// Stand-in for Unity's Camera, Screen, Texture and RenderTexture: projection and point conversions, no rendering.
namespace UnityEngine
{
    public enum TransparencySortMode { CustomAxis = 3 }

    public class Camera : Behaviour
    {
        Matrix4x4? customProjection;

        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public RenderTexture targetTexture { get; set; }
        public TransparencySortMode transparencySortMode { get; set; }
        public Vector3 transparencySortAxis { get; set; } = new Vector3(0f, 0f, 1f);

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The matrix set last, else the one the perspective or orthographic settings give.</summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection.HasValue) return customProjection.Value;
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float halfWidth = orthographicSize * aspect;
                return Matrix4x4.Ortho(-halfWidth, halfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
            }
            set => customProjection = value;
        }

        /// <summary>World to camera space: right-handed, the camera looking down -Z.</summary>
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                m.m20 = -m.m20; m.m21 = -m.m21; m.m22 = -m.m22; m.m23 = -m.m23;
                return m;
            }
        }

        /// <summary>x and y from 0 to 1 across the view, z the depth along the view in world units.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 cameraPoint = worldToCameraMatrix.MultiplyPoint(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(cameraPoint);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -cameraPoint.z);
        }

        /// <summary>x and y in pixels, z the depth along the view in world units.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float ndcX = 2f * position.x / pixelWidth - 1f, ndcY = 2f * position.y / pixelHeight - 1f;
            // The pixel's ray in camera space, from the near to the far plane, cut at the depth asked.
            Matrix4x4 unproject = projectionMatrix.inverse;
            Vector3 near = unproject.MultiplyPoint(new Vector3(ndcX, ndcY, -1f));
            Vector3 far = unproject.MultiplyPoint(new Vector3(ndcX, ndcY, 1f));
            Vector3 cameraPoint = near + (far - near) * ((-position.z - near.z) / (far.z - near.z));
            return worldToCameraMatrix.inverse.MultiplyPoint(cameraPoint);
        }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => true;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
