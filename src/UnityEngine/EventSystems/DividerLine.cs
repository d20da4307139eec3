/*
 * Draws solid line quads along the chosen edges of a graphic's mesh. The edges come from the mesh
 * vertices, not from the RectTransform. Each line can be shortened around the edge's centre,
 * pushed outward and thickened. The quads are appended after the existing geometry, so they draw
 * over it. Each property setter clamps where needed and marks the vertices dirty.
 */
using System.Collections.Generic;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    [AddComponentMenu("UI/Effects/Divider Line", 83)]
    [RequireComponent(typeof(Graphic))]
    public class DividerLine : BaseMeshEffect
    {
        [SerializeField] private bool lineTop = true;
        [SerializeField] private bool lineBottom = true;
        [SerializeField] private bool lineLeft = true;
        [SerializeField] private bool lineRight = true;
        [SerializeField, Range(0f, 1f)] private float xCoverage = 1f;
        [SerializeField, Range(0f, 1f)] private float yCoverage = 1f;
        [SerializeField] private float thickness = 2f;
        [SerializeField] private float offsetX = 0f;
        [SerializeField] private float offsetY = 0f;
        [SerializeField] private Color lineColor = Color.white;

        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
                return;

            List<UIVertex> verts = CollectionPool<List<UIVertex>, UIVertex>.Get();
            vh.GetUIVertexStream(verts);

            // Compute actual content bounds from vertices
            Rect bounds = GetVertexBounds(verts);
            // The list is needed only to measure bounds. The lines are added straight to vh, which
            // still holds the original mesh because it is never cleared.
            CollectionPool<List<UIVertex>, UIVertex>.Release(verts);

            float xMin = bounds.xMin;
            float xMax = bounds.xMax;
            float yMin = bounds.yMin;
            float yMax = bounds.yMax;
            // Coverage shrinks each line around the edge's midpoint. For x from 0 to 100 with
            // xCoverage 0.5, width is 50 and the top and bottom lines run from 25 to 75.
            float centerX = (xMin + xMax) * 0.5f;
            float centerY = (yMin + yMax) * 0.5f;
            float width = (xMax - xMin) * xCoverage;
            float height = (yMax - yMin) * yCoverage;
            float startX = centerX - width * 0.5f;
            float endX = centerX + width * 0.5f;
            float startY = centerY - height * 0.5f;
            float endY = centerY + height * 0.5f;

            // Top and bottom lines span only from startX to endX and do not extend into the
            // corners. For yMax 40, offsetY 0 and thickness 2, the top line covers y 40–42 and the
            // bottom line covers y -2–0.
            if (lineTop) AddQuad(new Vector3(startX, yMax + offsetY), new Vector3(startX, yMax + offsetY + thickness), new Vector3(endX, yMax + offsetY + thickness), new Vector3(endX, yMax + offsetY));
            if (lineBottom) AddQuad(new Vector3(startX, yMin - offsetY - thickness), new Vector3(startX, yMin - offsetY), new Vector3(endX, yMin - offsetY), new Vector3(endX, yMin - offsetY - thickness));
            // Positive offsets move the left and right lines outward by the same amount on each
            // side.
            if (lineLeft) AddQuad(new Vector3(xMin - offsetX - thickness, startY), new Vector3(xMin - offsetX - thickness, endY), new Vector3(xMin - offsetX, endY), new Vector3(xMin - offsetX, startY));
            if (lineRight) AddQuad(new Vector3(xMax + offsetX, startY), new Vector3(xMax + offsetX, endY), new Vector3(xMax + offsetX + thickness, endY), new Vector3(xMax + offsetX + thickness, startY));

            // Stops here so that the local function below is not reached as ordinary code.
            return;

            // The vertices are passed in the order bottom-left, top-left, top-right, bottom-right.
            // AddQuad takes the next free index from vh before appending, so the triangle indices
            // point at these four new vertices.
            void AddQuad(Vector3 bl, Vector3 tl, Vector3 tr, Vector3 br)
            {
                int startVertexIndex = vh.currentVertCount;

                UIVertex v = UIVertex.simpleVert;
                v.color = lineColor;

                v.position = bl; vh.AddVert(v);
                v.position = tl; vh.AddVert(v);
                v.position = tr; vh.AddVert(v);
                v.position = br; vh.AddVert(v);

                // Two triangles share the tl–br diagonal and keep the same winding as each other.
                vh.AddTriangle(startVertexIndex, startVertexIndex + 1, startVertexIndex + 2);
                vh.AddTriangle(startVertexIndex + 2, startVertexIndex + 3, startVertexIndex);
            }
        }

        private Rect GetVertexBounds(List<UIVertex> verts)
        {
            // The values start at the float extremes so that the first vertex sets all four; with
            // no vertices they stay at those extremes.
            float xMin = float.MaxValue, xMax = float.MinValue;
            float yMin = float.MaxValue, yMax = float.MinValue;

            foreach (var v in verts)
            {
                Vector3 pos = v.position;
                xMin = Mathf.Min(xMin, pos.x);
                xMax = Mathf.Max(xMax, pos.x);
                yMin = Mathf.Min(yMin, pos.y);
                yMax = Mathf.Max(yMax, pos.y);
            }

            return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
        }

        private void MarkGraphicDirty()
        {
            var graphic = GetComponent<Graphic>();
            if (graphic != null) graphic.SetVerticesDirty();
        }

        public bool LineTop {
            get => lineTop;
            set { lineTop = value; MarkGraphicDirty(); }
        }

        public bool LineBottom {
            get => lineBottom;
            set { lineBottom = value; MarkGraphicDirty(); }
        }

        public bool LineLeft {
            get => lineLeft;
            set { lineLeft = value; MarkGraphicDirty(); }
        }

        public bool LineRight {
            get => lineRight;
            set { lineRight = value; MarkGraphicDirty(); }
        }

        public float XCoverage {
            get => xCoverage;
            // Only the property clamps coverage. Inspector edits are kept in range by the Range
            // attribute.
            set { xCoverage = Mathf.Clamp01(value); MarkGraphicDirty(); }
        }

        public float YCoverage {
            get => yCoverage;
            set { yCoverage = Mathf.Clamp01(value); MarkGraphicDirty(); }
        }

        public float Thickness {
            get => thickness;
            // Negative thickness is raised to 0, which makes the quads zero-width.
            set { thickness = Mathf.Max(0f, value); MarkGraphicDirty(); }
        }

        public float OffsetX {
            get => offsetX;
            set { offsetX = value; MarkGraphicDirty(); }
        }

        public float OffsetY {
            get => offsetY;
            set { offsetY = value; MarkGraphicDirty(); }
        }

        public Color LineColor {
            get => lineColor;
            set { lineColor = value; MarkGraphicDirty(); }
        }

        /// <summary>
        /// Each setter marks the vertices dirty on its own, so this triggers two dirty marks, and
        /// both are merged into the next rebuild.
        /// </summary>
        public void SetCoverage(float x, float y) {
            XCoverage = x;
            YCoverage = y;
        }
    }
}
