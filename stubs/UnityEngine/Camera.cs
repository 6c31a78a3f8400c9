// Stand-in for the Unity engine: not the engine. A camera renders nothing; it keeps its settings and converts
// points between world, screen and viewport with a plain projection from its transform, field of view and pixel size.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        private float? aspectValue;

        /// <summary>The camera rendering at this moment. Nothing renders here, so it stays null unless the frame loop sets it.</summary>
        public static Camera current { get; internal set; }

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public bool orthographic { get; set; }

        /// <summary>Half the height of the view in world units, for an orthographic camera.</summary>
        public float orthographicSize { get; set; } = 5f;

        public RenderTexture targetTexture { get; set; }

        /// <summary>Width in pixels of what the camera draws to: its target texture, or else the screen.</summary>
        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>Width over height; follows the pixel size until set.</summary>
        public float aspect
        {
            get
            {
                if (aspectValue.HasValue)
                {
                    return aspectValue.Value;
                }
                return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;
            }
            set { aspectValue = value; }
        }

        /// <summary>Makes the aspect follow the pixel size again.</summary>
        public void ResetAspect()
        {
            aspectValue = null;
        }

        /// <summary>Renders the camera once in the engine; here nothing is drawn.</summary>
        public void Render()
        {
        }

        /// <summary>Screen point in pixels (z: distance in front of the camera) from a world point.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewport(position);
            return new Vector3(viewport.x * pixelWidth, viewport.y * pixelHeight, viewport.z);
        }

        /// <summary>World point from a screen point in pixels, z being the distance in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float width = pixelWidth;
            float height = pixelHeight;
            return ViewportToWorld(new Vector3(width > 0 ? position.x / width : 0f, height > 0 ? position.y / height : 0f, position.z));
        }

        /// <summary>World point from a viewport point (0 to 1 across the view), z being the distance in front of the camera.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ViewportToWorld(position);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * pixelWidth, position.y * pixelHeight, position.z);
        }

        /// <summary>Ray from the near plane through a screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(near, (far - near).normalized);
        }

        /// <summary>Half the height of the view, in world units, at a distance in front of the camera.</summary>
        private float HalfHeightAt(float distance)
        {
            if (orthographic)
            {
                return orthographicSize;
            }
            return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
        }

        private Vector3 WorldToViewport(Vector3 position)
        {
            Quaternion rotation = transform.rotation;
            Quaternion inverse = new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
            Vector3 local = inverse * (position - transform.position);
            float halfHeight = HalfHeightAt(local.z);
            if (halfHeight == 0f)
            {
                return new Vector3(0.5f, 0.5f, local.z);
            }
            float halfWidth = halfHeight * aspect;
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        private Vector3 ViewportToWorld(Vector3 viewport)
        {
            float halfHeight = HalfHeightAt(viewport.z);
            float halfWidth = halfHeight * aspect;
            Vector3 local = new Vector3((viewport.x - 0.5f) * 2f * halfWidth, (viewport.y - 0.5f) * 2f * halfHeight, viewport.z);
            return transform.position + transform.rotation * local;
        }
    }
}
