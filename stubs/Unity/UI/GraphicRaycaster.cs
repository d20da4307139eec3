// Stand-in for the Unity UI package (GraphicRaycaster and the UI raycast): written for this project, not Unity's code.
// The stand-in EventSystem raycasts every canvas, whether or not it has a GraphicRaycaster. A hit is an active,
// enabled Graphic with raycastTarget, on an active, enabled Canvas, whose rect (plus raycastPadding) holds the
// screen point and whose Graphic.Raycast accepts it (ICanvasRaycastFilter on it and its parents: CanvasGroup,
// Image alpha test, project filters). The screen point reaches the graphic's plane directly
// (world = screen pixels) on a screen space overlay canvas, else through the canvas's worldCamera (Camera.main for
// a world space canvas without one). Order, topmost first: overlay canvases above camera and world ones, then the
// higher sortingOrder (of the nearest canvas with overrideSorting, else the root canvas), then the later in
// hierarchy order (a later sibling or deeper child is drawn on top).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    [DisallowMultipleComponent]
    public class GraphicRaycaster : BaseRaycaster
    {
        protected GraphicRaycaster() { }

        struct Hit
        {
            public Graphic graphic;
            public bool overlay;
            public int order;
            public int index;
            public Camera cam;
            public Vector3 world;
            public float distance;
        }

        // the canvas a graphic belongs to, with what the raycast needs from it and its root
        sealed class CanvasInfo
        {
            public Canvas sorting;
            public Camera cam;
            public bool overlay, usable;
        }

        /// <summary>Appends the hits at a screen point, topmost first (within one canvas tree if given).</summary>
        internal static void RaycastAllGraphics(Vector2 screenPoint, Canvas within, List<RaycastResult> results)
        {
            var hits = new List<Hit>();
            int index = 0;
            foreach (var root in Engine.Roots()) Walk(root.transform, null, within == null, within, screenPoint, hits, ref index);
            hits.Sort((a, b) =>
            {
                if (a.overlay != b.overlay) return a.overlay ? -1 : 1;
                if (a.order != b.order) return b.order.CompareTo(a.order);
                return b.index.CompareTo(a.index);
            });
            foreach (var h in hits)
            {
                var c = h.graphic.canvas;
                results.Add(new RaycastResult
                {
                    gameObject = h.graphic.gameObject,
                    module = c.rootCanvas.GetComponent<GraphicRaycaster>(),
                    distance = h.distance,
                    index = results.Count,
                    depth = h.index,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = h.order,
                    worldPosition = h.world,
                    worldNormal = -h.graphic.transform.forward,
                    screenPosition = screenPoint,
                    eventCamera = h.cam,
                });
            }
        }

        static void Walk(Transform t, CanvasInfo info, bool inside, Canvas within, Vector2 screenPoint, List<Hit> hits, ref int index)
        {
            var go = t.gameObject;
            if (go.destroyed) return;
            index++;
            if (!go.activeSelf) { index += CountBelow(t); return; }
            foreach (var comp in go.components)
            {
                if (comp is Canvas cv && !cv.destroyed && cv.enabled)
                {
                    Camera cam = cv.EventCamera();
                    var root = cv.rootCanvas;
                    bool overlay = root.renderMode == RenderMode.ScreenSpaceOverlay || (root.renderMode == RenderMode.ScreenSpaceCamera && cam == null);
                    info = new CanvasInfo
                    {
                        sorting = cv.overrideSorting || info == null ? cv : info.sorting,
                        cam = cam,
                        overlay = overlay,
                        usable = overlay || cam != null,
                    };
                    if (within != null && cv == within) inside = true;
                    break;
                }
            }
            if (info != null && info.usable && inside)
            {
                foreach (var comp in go.components)
                {
                    if (!(comp is Graphic g) || g.destroyed || !g.enabled || !g.raycastTarget) continue;
                    var cr = go.GetComponent<CanvasRenderer>();
                    if (cr != null && cr.cull) continue;
                    var rt = g.rectTransform;
                    Camera cam = info.cam;
                    if (!RectTransformUtility.RectangleContainsScreenPoint(rt, screenPoint, cam, -g.raycastPadding)) continue;
                    if (!g.Raycast(screenPoint, cam)) continue;
                    RectTransformUtility.ScreenPointToWorldPointInRectangle(rt, screenPoint, cam, out Vector3 world);
                    float distance = cam != null ? Vector3.Dot(world - cam.transform.position, cam.transform.forward) : 0f;
                    if (cam != null && (distance < 0f || distance > cam.farClipPlane)) continue;
                    hits.Add(new Hit { graphic = g, overlay = info.overlay, order = info.sorting.sortingOrder, index = index, cam = cam, world = world, distance = distance });
                }
            }
            foreach (var child in t.children.ToArray()) Walk(child, info, inside, within, screenPoint, hits, ref index);
        }

        static int CountBelow(Transform t)
        {
            int n = 0;
            foreach (var c in t.children) if (!c.destroyed) n += 1 + CountBelow(c);
            return n;
        }
    }
}
