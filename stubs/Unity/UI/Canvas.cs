// Stand-in for the Unity engine (Canvas, CanvasGroup, CanvasRenderer, UIVertex): written for this project, not Unity's code.
// Also ICanvasRaycastFilter.
// A root ScreenSpaceOverlay canvas keeps its RectTransform the size of the screen (Screen.width/height divided by
// scaleFactor), pivot 0.5, anchors 0, at (width/2, height/2) in world space, so world units are screen pixels.
// A root ScreenSpaceCamera canvas with a camera is sized to the camera's pixel size the same way and placed
// planeDistance in front of the camera, scaled so a screen pixel covers (2*orthographicSize/pixelHeight) world
// units (its frustum height at that distance for a perspective camera); without a camera it acts as overlay.
// WorldSpace canvases are left where they are. This is refreshed when the canvas is enabled or its mode changes,
// at the start of every frame (so Screen.SetResolution reaches the layout) and by Canvas.ForceUpdateCanvases(),
// which (like the start of a frame) also rebuilds the meshes of graphics marked dirty (Graphic.OnPopulateMesh
// and the mesh effects). An enabled CanvasScaler on a root canvas sets its scaleFactor.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    [RequireComponent(typeof(RectTransform))]
    [DisallowMultipleComponent]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases preWillRenderCanvases;
        public static event WillRenderCanvases willRenderCanvases;

        static readonly List<Canvas> s_Canvases = new List<Canvas>();

        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_PlaneDistance = 100f;
        [SerializeField] bool m_OverrideSorting;
        [SerializeField] int m_SortingOrder;
        [SerializeField] int m_SortingLayerID;
        [SerializeField] float m_ScaleFactor = 1f;
        [SerializeField] float m_ReferencePixelsPerUnit = 100f;

        static Canvas() { Engine.beforeScripts += OnFrame; }

        internal override string DumpInfo() => m_OverrideSorting && !isRootCanvas ? "Canvas sortingOrder=" + m_SortingOrder : null;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; Refresh(); } }
        public Camera worldCamera { get => m_Camera; set { m_Camera = value; Refresh(); } }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public float referencePixelsPerUnit { get => m_ReferencePixelsPerUnit; set => m_ReferencePixelsPerUnit = value; }
        public float scaleFactor
        {
            get => isRootCanvas ? m_ScaleFactor : rootCanvas.scaleFactor;
            set { if (value > 0f && m_ScaleFactor != value) { m_ScaleFactor = value; Refresh(); } }
        }
        public bool isRootCanvas => ParentCanvas() == null;
        public Canvas rootCanvas
        {
            get
            {
                var c = this;
                for (var p = ParentCanvas(); p != null; p = p.ParentCanvas()) c = p;
                return c;
            }
        }

        /// <summary>Lays out the root canvases and rebuilds the dirty graphics now.</summary>
        public static void ForceUpdateCanvases() => OnFrame();

        Canvas ParentCanvas()
        {
            for (var t = transform.parent; t != null; t = t.parent)
                foreach (var c in t.gameObject.components)
                    if (c is Canvas canvas && !canvas.destroyed && canvas.enabled) return canvas;
            return null;
        }

        /// <summary>The camera a screen point goes through (null: screen pixels are world units).</summary>
        internal Camera EventCamera()
        {
            var root = rootCanvas;
            if (root.m_RenderMode == RenderMode.ScreenSpaceOverlay) return null;
            if (root.m_RenderMode == RenderMode.ScreenSpaceCamera) return root.m_Camera != null ? root.m_Camera : null;
            return root.m_Camera != null ? root.m_Camera : Camera.main;
        }

        void OnEnable()
        {
            if (!s_Canvases.Contains(this)) s_Canvases.Add(this);
            Refresh();
        }

        void OnDisable() => s_Canvases.Remove(this);

        static void OnFrame()
        {
            Raise(preWillRenderCanvases);
            s_Canvases.RemoveAll(c => c.destroyed);
            foreach (var c in s_Canvases.ToArray()) c.Refresh();
            UI.Graphic.RebuildDirty();
            Raise(willRenderCanvases);
        }

        static void Raise(WillRenderCanvases handlers)
        {
            if (handlers == null) return;
            foreach (WillRenderCanvases h in handlers.GetInvocationList())
            {
                try { h(); }
                catch (System.Exception ex) { Engine.Report(ex); }
            }
        }

        internal void Refresh()
        {
            if (destroyed || go == null || !isActiveAndEnabled || !isRootCanvas) return;
            var rt = transform as RectTransform;
            if (rt == null) { gameObject.AddComponent<RectTransform>(); rt = transform as RectTransform; }
            if (m_RenderMode == RenderMode.WorldSpace) return;
            Camera cam = EventCamera();
            float w = cam != null ? cam.pixelWidth : Screen.width;
            float h = cam != null ? cam.pixelHeight : Screen.height;
            var scaler = GetComponent<UI.CanvasScaler>();
            if (scaler != null && scaler.isActiveAndEnabled) { float f = scaler.ComputeScaleFactor(w, h); if (f > 0f) m_ScaleFactor = f; }
            float s = m_ScaleFactor > 0f ? m_ScaleFactor : 1f;
            if (w <= 0f || h <= 0f) return;
            Set(rt, new Vector2(w / s, h / s));
            if (cam == null)
            {
                SetScale(rt, new Vector3(s, s, s));
                if (rt.localRotation != Quaternion.identity) rt.localRotation = Quaternion.identity;
                SetPosition(rt, new Vector3(w / 2f, h / 2f, 0f));
            }
            else
            {
                float unit = cam.orthographic ? 2f * cam.orthographicSize / h
                                              : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad) / h;
                float k = unit * s;
                SetScale(rt, new Vector3(k, k, k));
                if (rt.rotation != cam.transform.rotation) rt.rotation = cam.transform.rotation;
                Rect pr = cam.pixelRect;
                SetPosition(rt, cam.ScreenToWorldPoint(new Vector3(pr.x + pr.width / 2f, pr.y + pr.height / 2f, m_PlaneDistance)));
            }
        }

        static void Set(RectTransform rt, Vector2 size)
        {
            if (rt.anchorMin != Vector2.zero) rt.anchorMin = Vector2.zero;
            if (rt.anchorMax != Vector2.zero) rt.anchorMax = Vector2.zero;
            if (rt.pivot != new Vector2(0.5f, 0.5f)) rt.pivot = new Vector2(0.5f, 0.5f);
            if (rt.sizeDelta != size) rt.sizeDelta = size;
        }
        static void SetScale(RectTransform rt, Vector3 scale) { if (rt.localScale != scale) rt.localScale = scale; }
        static void SetPosition(RectTransform rt, Vector3 p) { if ((rt.position - p).sqrMagnitude > 1e-8f) rt.position = p; }
    }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] bool m_BlocksRaycasts = true;
        [SerializeField] bool m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => m_BlocksRaycasts;

        internal override string DumpInfo() =>
            m_Alpha < 1f || !m_Interactable || !m_BlocksRaycasts
                ? "CanvasGroup" + (m_Alpha < 1f ? System.FormattableString.Invariant($" alpha={m_Alpha:0.##}") : "") +
                  (!m_Interactable ? " interactable=false" : "") + (!m_BlocksRaycasts ? " blocksRaycasts=false" : "")
                : null;
    }

    [DisallowMultipleComponent]
    public sealed class CanvasRenderer : Component
    {
        Color m_Color = Color.white;
        bool m_Cull;

        public bool cull { get => m_Cull; set => m_Cull = value; }

        public void SetColor(Color color) => m_Color = color;
        public Color GetColor() => m_Color;
        public void SetMesh(Mesh mesh) { }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Vector3 normal;
        public Vector4 tangent;
        public Color32 color;
        public Vector4 uv0;
        public Vector4 uv1;
        public Vector4 uv2;
        public Vector4 uv3;

        public static UIVertex simpleVert = new UIVertex
        {
            position = Vector3.zero,
            normal = Vector3.back,
            tangent = new Vector4(1f, 0f, 0f, -1f),
            color = new Color32(255, 255, 255, 255),
            uv0 = Vector4.zero, uv1 = Vector4.zero, uv2 = Vector4.zero, uv3 = Vector4.zero,
        };
    }
}
