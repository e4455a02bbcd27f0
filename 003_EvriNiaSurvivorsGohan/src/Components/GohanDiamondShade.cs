/*
 * Draws a rectangular frame from four quads, one per side, with the graphic's colour at the outer
 * edge and zero alpha at the inner edge. The middle of the rectangle gets no triangles and stays
 * empty.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Gohan.Components
{
    // Border shade: the graphic's colour at the outer edge fades to transparency
    // over the given width towards an inner rectangle.
    public class GohanDiamondShade : MaskableGraphic
    {
        public float width = 4f;

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            // The border is clamped to half the shorter side so the inner corners never cross
            // over. For example, a 6x20 rect with width 4 gives w = min(4, 3) = 3.
            float w = Mathf.Min(width, Mathf.Min(r.width, r.height) * 0.5f);
            Color solid = this.color;
            Color transparent = this.color;
            transparent.a = 0f;

            // Outer corners are solid, the inset inner corners transparent.
            Vector2[] outer =
            {
                new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax),
                new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin),
            };
            Vector2[] inner =
            {
                new Vector2(r.xMin + w, r.yMin + w), new Vector2(r.xMin + w, r.yMax - w),
                new Vector2(r.xMax - w, r.yMax - w), new Vector2(r.xMax - w, r.yMin + w),
            };
            // Vertices are interleaved, so corner i has its outer vertex at index 2i and its inner
            // vertex at 2i+1.
            for (int i = 0; i < 4; i++)
            {
                UIVertex v = UIVertex.simpleVert;
                v.color = solid;
                v.position = outer[i];
                vh.AddVert(v);
                v.color = transparent;
                v.position = inner[i];
                vh.AddVert(v);
            }
            // Each side joins corner i to the next corner, wrapping from 3 back to 0, and is split
            // into two triangles: outer-outer-inner and outer-inner-inner.
            for (int i = 0; i < 4; i++)
            {
                int a = i * 2;
                int b = ((i + 1) % 4) * 2;
                vh.AddTriangle(a, b, b + 1);
                vh.AddTriangle(a, b + 1, a + 1);
            }
        }
    }
}
