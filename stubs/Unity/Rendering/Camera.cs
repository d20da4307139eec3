// Stand-in for the Unity engine (Camera): written for this project, not Unity's code.
// Screen, viewport and world conversions use the camera's transform position and rotation (its scale is
// ignored, as in Unity) and its pixel rect: the normalized rect times the screen (Screen.width/height) or,
// with a targetTexture, the texture's size. Orthographic and perspective projections are both computed.
// No renderer is rebuilt: Render() draws nothing; a SolidColor camera only leaves its background colour in
// the target RenderTexture, which ReadPixels then returns.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> cameras = new List<Camera>();
        static Camera rendering;

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] float m_Depth;
        [SerializeField] Color m_BackgroundColor = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        [SerializeField] CameraClearFlags m_ClearFlags = CameraClearFlags.Skybox;
        [SerializeField] int m_CullingMask = -1;
        [SerializeField] Rect m_Rect = new Rect(0f, 0f, 1f, 1f);
        [SerializeField] RenderTexture m_TargetTexture;
        [SerializeField] int m_TargetDisplay;
        float aspectOverride = -1f;

        public Camera() { cameras.Add(this); }

        static List<Camera> Live()
        {
            cameras.RemoveAll(c => c.destroyed);
            return cameras;
        }

        /// <summary>The first enabled Camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var c in Live())
                    if (c.isActiveAndEnabled && c.go.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = Mathf.Clamp(value, 0.00001f, 179f); }
        /// <summary>
        /// Unity exposes nearClipPlane and depth as properties, but this stub has no such
        /// accessors. Within this class, m_NearClipPlane is read by ScreenRay, and m_NearClipPlane
        /// and m_Depth are written by CopyFrom.
        /// </summary>
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }
        public CameraClearFlags clearFlags { get => m_ClearFlags; set => m_ClearFlags = value; }
        public int cullingMask { get => m_CullingMask; set => m_CullingMask = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        public float aspect
        {
            get
            {
                if (aspectOverride > 0f) return aspectOverride;
                Rect pr = pixelRect;
                return pr.height > 0f ? pr.width / pr.height : 1f;
            }
            // Unity has ResetAspect() to go back to the computed ratio, and this stub lacks it.
            // Here, assigning zero or a negative value has that effect, because the getter ignores
            // any override that is not above zero.
            set => aspectOverride = value;
        }

        Vector2 TargetSize()
        {
            var rt = m_TargetTexture;
            if (rt != null) return new Vector2(rt.width, rt.height);
            return new Vector2(Screen.width, Screen.height);
        }

        public Rect pixelRect
        {
            get
            {
                Vector2 s = TargetSize();
                float x0 = Mathf.Clamp01(m_Rect.xMin), x1 = Mathf.Clamp01(m_Rect.xMax);
                float y0 = Mathf.Clamp01(m_Rect.yMin), y1 = Mathf.Clamp01(m_Rect.yMax);
                return new Rect(x0 * s.x, y0 * s.y, Mathf.Max(0f, x1 - x0) * s.x, Mathf.Max(0f, y1 - y0) * s.y);
            }
            set
            {
                Vector2 s = TargetSize();
                m_Rect = new Rect(s.x > 0 ? value.x / s.x : 0f, s.y > 0 ? value.y / s.y : 0f,
                                  s.x > 0 ? value.width / s.x : 0f, s.y > 0 ? value.height / s.y : 0f);
            }
        }
        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);
        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);

        // ---- conversions ----
        Vector2 HalfExtents(float distance)
        {
            float h = m_Orthographic ? m_OrthographicSize : Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * distance;
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            Vector2 half = HalfExtents(local.z);
            float vx = half.x == 0f ? 0.5f : local.x / (2f * half.x) + 0.5f;
            float vy = half.y == 0f ? 0.5f : local.y / (2f * half.y) + 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            Vector2 half = HalfExtents(position.z);
            var local = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return t.position + t.rotation * local;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.x + position.x * pr.width, pr.y + position.y * pr.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect pr = pixelRect;
            return new Vector3(pr.width == 0f ? 0f : (position.x - pr.x) / pr.width,
                               pr.height == 0f ? 0f : (position.y - pr.y) / pr.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        /// <summary>The ray through a screen point: its origin on the near plane and its direction.</summary>
        internal void ScreenRay(Vector2 screenPoint, out Vector3 origin, out Vector3 direction)
        {
            origin = ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, m_NearClipPlane));
            direction = m_Orthographic ? transform.forward : (origin - transform.position).normalized;
        }

        // ---- rendering (nothing is drawn) ----
        public void Render()
        {
            var previous = rendering;
            rendering = this;
            try
            {
                var rt = m_TargetTexture;
                if (rt != null)
                {
                    if (!rt.IsCreated()) rt.Create();
                    if (m_ClearFlags == CameraClearFlags.SolidColor) rt.contents = m_BackgroundColor;
                }
            }
            finally { rendering = previous; }
        }

        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            m_Orthographic = other.m_Orthographic;
            m_OrthographicSize = other.m_OrthographicSize;
            m_FieldOfView = other.m_FieldOfView;
            m_NearClipPlane = other.m_NearClipPlane;
            m_FarClipPlane = other.m_FarClipPlane;
            m_Depth = other.m_Depth;
            m_BackgroundColor = other.m_BackgroundColor;
            m_ClearFlags = other.m_ClearFlags;
            m_CullingMask = other.m_CullingMask;
            m_Rect = other.m_Rect;
            m_TargetTexture = other.m_TargetTexture;
            m_TargetDisplay = other.m_TargetDisplay;
            aspectOverride = other.aspectOverride;
            if (go != null && other.go != null)
            {
                transform.SetPositionAndRotation(other.transform.position, other.transform.rotation);
                go.layer = other.go.layer;
            }
        }

        internal override string DumpInfo()
        {
            string s = System.FormattableString.Invariant($"Camera size={m_OrthographicSize:0.##}");
            return m_Orthographic ? s : s + System.FormattableString.Invariant($" perspective fov={m_FieldOfView:0.#}");
        }
    }
}
