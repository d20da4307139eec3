/*
 * A Shadow-based UI outline that draws offset copies of the graphic's mesh in effectColor, one per
 * enabled side and one per diagonal between two enabled sides. Each copy is shifted by
 * effectDistance. The bool properties rebuild the mesh when set.
 */
using System.Collections.Generic;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    [AddComponentMenu("UI/Effects/Custom Outline", 82)]
    public class CustomOutline : Shadow
    {
        [SerializeField]
        private bool outlineTop = true;

        [SerializeField]
        private bool outlineBottom = true;

        [SerializeField]
        private bool outlineLeft = true;

        [SerializeField]
        private bool outlineRight = true;

        protected CustomOutline() { }

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            // A pooled list avoids allocating on every mesh rebuild. It goes back to the pool only
            // after the helper has been rebuilt from it.
            List<UIVertex> verts = CollectionPool<List<UIVertex>, UIVertex>.Get();
            vh.GetUIVertexStream(verts);

            // Room is reserved up front because each pass below appends one mesh's worth of
            // vertices.
            var neededCapacity = verts.Count * 7;
            if (verts.Capacity < neededCapacity)
                verts.Capacity = neededCapacity;

            int start = 0;
            int end = verts.Count;

            // Each pass processes from start to the current end of the list, which adds N
            // vertices. The start and end values then move to the block just written. For a
            // 6-vertex quad with every flag on, eight passes grow the list to 54 vertices.
            if (outlineTop)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0f, effectDistance.y);
                start = end; end = verts.Count;
            }

            if (outlineBottom)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, 0f, -effectDistance.y);
                start = end; end = verts.Count;
            }

            if (outlineLeft)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, 0f);
                start = end; end = verts.Count;
            }

            if (outlineRight)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, 0f);
                start = end; end = verts.Count;
            }

            // Diagonal corners
            if (outlineTop && outlineLeft)
            {
                // A corner is drawn only when both of its sides are on, so it fills the gap where
                // two edge copies meet.
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, effectDistance.y);
                start = end; end = verts.Count;
            }

            if (outlineTop && outlineRight)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, effectDistance.y);
                start = end; end = verts.Count;
            }

            if (outlineBottom && outlineLeft)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, -effectDistance.x, -effectDistance.y);
                start = end; end = verts.Count;
            }

            if (outlineBottom && outlineRight)
            {
                ApplyShadowZeroAlloc(verts, effectColor, start, verts.Count, effectDistance.x, -effectDistance.y);
                start = end; end = verts.Count;
            }

            // The graphic is rebuilt entirely from the expanded stream, with the outline copies
            // included.
            vh.Clear();
            vh.AddUIVertexTriangleStream(verts);
            CollectionPool<List<UIVertex>, UIVertex>.Release(verts);
        }

        public bool OutlineTop
        {
            get => outlineTop;
            set { outlineTop = value; MarkGraphicDirty(); }
        }

        public bool OutlineBottom
        {
            get => outlineBottom;
            set { outlineBottom = value; MarkGraphicDirty(); }
        }

        public bool OutlineLeft
        {
            get => outlineLeft;
            set { outlineLeft = value; MarkGraphicDirty(); }
        }

        public bool OutlineRight
        {
            get => outlineRight;
            set { outlineRight = value; MarkGraphicDirty(); }
        }

        /// <summary>
        /// Vertices are marked dirty here so a changed flag takes effect on the next canvas rebuild
        /// and does not wait for some other change.
        /// </summary>
        private void MarkGraphicDirty()
        {
            var graphic = GetComponent<Graphic>();
            if (graphic != null)
                graphic.SetVerticesDirty();
        }
    }
}
