using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Gohan.Components
{
    // Ki gauge shapes. Each layer is drawn as one mesh of slanted segments: the back with its shadow and rim,
    // the fill, the glow around the gauge, and a shine sweeping over the filled part.
    public class GohanGaugeShape : MaskableGraphic
    {
        public enum Kind { Back, Fill, Glow, Shine }

        public Kind kind = Kind.Fill;
        // segment boundaries along the bar
        public static readonly float[] Stops = { 0f, 0.34f, 0.67f, 1f };
        public float fill;                 // 0..1 | this whole layer shows the first `fill` of the bar
        public float flash;                // 0..1 | how far the fill is whitened
        public float skew = 8f;            // the parallelogram slant, in pixels of the enlarged gauge
        public float gap = 3f;             // the space between two segments
        public float shinePos = -1f;       // -1 off | 0..1 where on the bar the sweep sits
        public float shineWidth = 0.1f;
        public float shineAlpha = 0.6f;
        public float glowSize = 6f;        // the light this gauge casts, in pixels of the enlarged gauge
        public float rim = 1.2f;
        public Color well = new Color(0.05f, 0.02f, 0.09f, 0.88f);
        public Color rimColor = new Color(0.55f, 0.35f, 0.85f, 0.9f);
        /// <summary>
        /// Alpha starts at 0, so the glow layer draws nothing until it is raised.
        /// </summary>
        public Color glowColor = new Color(0.7f, 0.4f, 1f, 0f);
        public Color[] fillLeft = { Color.gray, Color.gray, Color.gray };
        public Color[] fillRight = { Color.white, Color.white, Color.white };

        Rect area;
        float width;

        /// <summary>
        /// Changing the public fields does not rebuild the mesh by itself, so call this afterwards.
        /// </summary>
        public void Refresh() => SetVerticesDirty();

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            area = GetPixelAdjustedRect();
            // The slant is taken off the length so the top edge, shifted by skew, still ends at
            // the rect's right side. A 200 px rect with skew 8 gives width 192.
            width = Mathf.Max(1f, area.width - skew);
            switch (kind)
            {
                case Kind.Back: DrawBack(vh); break;
                case Kind.Fill: DrawFill(vh); break;
                case Kind.Glow: DrawGlow(vh); break;
                case Kind.Shine: DrawShine(vh); break;
            }
        }

        Vector2 P(float x, float y)
        {
            // the slant grows with height, so every segment is a parallelogram
            return new Vector2(area.xMin + x + skew * (y / Mathf.Max(1f, area.height)), area.yMin + y);
        }

        static void Quad(VertexHelper vh, Vector2 a, Vector2 b, Vector2 c, Vector2 d, Color ca, Color cb, Color cc, Color cd)
        {
            // a / b / c / d form one quad, split into two triangles
            int i = vh.currentVertCount;
            vh.AddVert(a, ca, Vector2.zero);
            vh.AddVert(b, cb, Vector2.zero);
            vh.AddVert(c, cc, Vector2.zero);
            vh.AddVert(d, cd, Vector2.zero);
            vh.AddTriangle(i, i + 1, i + 2);
            vh.AddTriangle(i, i + 2, i + 3);
        }

        void Strip(VertexHelper vh, float x0, float x1, float y0, float y1, Color bl, Color tl, Color tr, Color br)
        {
            // Empty or inverted spans are skipped, as happens when the rim insets exceed a narrow
            // segment.
            if (x1 <= x0) return;
            Quad(vh, P(x0, y0), P(x0, y1), P(x1, y1), P(x1, y0), bl, tl, tr, br);
        }

        // the span of segment s, leaving half a `gap` at each inner edge
        void Segment(int s, out float x0, out float x1)
        {
            // With width 192 and gap 3 the segments span 0–63.78, 66.78–127.14 and 130.14–192.
            x0 = Stops[s] * width + (s == 0 ? 0f : gap * 0.5f);
            x1 = Stops[s + 1] * width - (s == Stops.Length - 2 ? 0f : gap * 0.5f);
        }

        void DrawBack(VertexHelper vh)
        {
            float h = area.height;
            // At least 1.5 px, so a 20 px tall gauge gets 2.4.
            float pad = Mathf.Max(1.5f, h * 0.12f);
            // the drop shadow: dark and slightly larger than the gauge above it
            for (int s = 0; s < Stops.Length - 1; s++)
            {
                float x0, x1;
                Segment(s, out x0, out x1);
                Color dark = new Color(0f, 0f, 0f, 0.6f);
                Quad(vh,
                    P(x0, 0f) + new Vector2(-pad, -pad), P(x0, h) + new Vector2(-pad, pad),
                    P(x1, h) + new Vector2(pad, pad), P(x1, 0f) + new Vector2(pad, -pad),
                    dark, dark, dark, dark);
            }
            // the gauges themselves: a rim around a darker well
            for (int s = 0; s < Stops.Length - 1; s++)
            {
                float x0, x1;
                Segment(s, out x0, out x1);
                Strip(vh, x0, x1, 0f, h, rimColor, rimColor, rimColor, rimColor);
                Color inner = well;
                // This lighter tint goes to the two top vertices, and the plain well colour to the
                // bottom ones.
                Color innerBottom = Color.Lerp(well, new Color(0.18f, 0.1f, 0.28f, well.a), 0.6f);
                Strip(vh, x0 + rim, x1 - rim, rim, h - rim, inner, innerBottom, innerBottom, inner);
            }
        }

        void DrawFill(VertexHelper vh)
        {
            float h = area.height;
            float inset = rim + 0.5f;
            for (int s = 0; s < Stops.Length - 1; s++)
            {
                float lo = Stops[s];
                float hi = Stops[s + 1];
                // The fraction of this segment that is filled. At fill 0.5, segment 0 is full,
                // segment 1 is (0.5 − 0.34) / 0.33 ≈ 0.48 and segment 2 is skipped.
                float f = Mathf.Clamp01((fill - lo) / (hi - lo));
                if (f <= 0) continue;

                float x0, x1;
                Segment(s, out x0, out x1);
                x0 += inset; x1 -= inset;
                float fx = Mathf.Lerp(x0, x1, f);
                Color leftC = Color.Lerp(fillLeft[s], Color.white, flash);
                // The right edge's colour moves toward fillRight only as far as the segment is
                // filled, so a partial segment shows the matching part of the gradient.
                Color rightC = Color.Lerp(Color.Lerp(fillLeft[s], fillRight[s], f), Color.white, flash);
                // shaded from a darker bottom edge to a lighter top edge
                Color c0 = Shade(leftC, 0.72f);
                Color c1 = Shade(rightC, 0.72f);
                Color c2 = Color.Lerp(leftC, Color.white, 0.22f);
                Color c3 = Color.Lerp(rightC, Color.white, 0.22f);
                Strip(vh, x0, fx, inset, h - inset, c0, c2, c3, c1);
                // the glossy highlight across the upper part of the bar
                Color gl = new Color(1f, 1f, 1f, 0.22f);
                Color gt = new Color(1f, 1f, 1f, 0f);
                // Covers only the band from 62% of the height upward.
                Strip(vh, x0, fx, h * 0.62f, h - inset, gt, gl, gl, gt);
                // a part-filled segment gets a bright fade toward its leading edge
                if (f < 1)
                {
                    // Capped at 0.6 of the height (12 px on a 20 px gauge) and at the filled
                    // length, so it never starts left of the segment.
                    float taper = Mathf.Min(h * 0.6f, fx - x0);
                    Color solid = new Color(1f, 1f, 1f, 0.85f);
                    Color clear = new Color(1f, 1f, 1f, 0f);
                    Strip(vh, fx - taper, fx, inset, h - inset, clear, clear, solid, solid);
                }
            }
        }

        static Color Shade(Color c, float k) => new Color(c.r * k, c.g * k, c.b * k, c.a);

        void DrawGlow(VertexHelper vh)
        {
            if (glowColor.a <= 0.001f) return;
            float h = area.height;
            float r = glowSize;
            Color c = glowColor;
            Color o = new Color(glowColor.r, glowColor.g, glowColor.b, 0f);
            Vector2 bl = P(0, 0), tl = P(0, h), tr = P(width, h), br = P(width, 0);
            // Each outer corner is pushed r out diagonally, so the ring is r wide on every side.
            Vector2 oBl = bl + new Vector2(-r, -r), oTl = tl + new Vector2(-r, r), oTr = tr + new Vector2(r, r), oBr = br + new Vector2(r, -r);
            // the glow rings: transparent outside, full at the gauge's own edge, plus a soft fill inside
            Quad(vh, oBl, bl, br, oBr, o, c, c, o);       // bottom
            Quad(vh, tl, oTl, oTr, tr, c, o, o, c);       // top
            Quad(vh, oBl, oTl, tl, bl, o, o, c, c);       // left
            Quad(vh, br, tr, oTr, oBr, c, c, o, o);       // right
            Color soft = new Color(glowColor.r, glowColor.g, glowColor.b, glowColor.a * 0.35f);
            // Spans the whole slanted outline, including the gaps between segments.
            Quad(vh, bl, tl, tr, br, soft, soft, soft, soft);
        }

        void DrawShine(VertexHelper vh)
        {
            // full opacity in the middle, feathered out to nothing at both edges, and clipped to the filled part
            // of each segment
            if (shinePos < 0 || fill <= 0f) return;
            float h = area.height;
            float inset = rim + 0.5f;
            // The centre and band are measured along the whole bar. Each half is shineWidth ×
            // width, so 0.1 on a 192 bar gives halves of 19.2 and a 38.4 px band.
            float center = shinePos * width;
            float half = Mathf.Max(2f, shineWidth * width);
            for (int s = 0; s < Stops.Length - 1; s++)
            {
                float lo = Stops[s];
                float hi = Stops[s + 1];
                float f = Mathf.Clamp01((fill - lo) / (hi - lo));
                if (f <= 0) continue;
                float x0, x1;
                Segment(s, out x0, out x1);
                x0 += inset; x1 -= inset;
                // Ends at the same fill edge DrawFill uses, keeping the shine on the filled part.
                float xf = Mathf.Lerp(x0, x1, f);
                ShineHalf(vh, center - half, center, 0f, shineAlpha, x0, xf, inset, h - inset);
                ShineHalf(vh, center, center + half, shineAlpha, 0f, x0, xf, inset, h - inset);
            }
        }

        // one half of the band: alpha `a0` at b0 up to `a1` at b1, clipped to `lo`/`hi`, over the gauge's height
        void ShineHalf(VertexHelper vh, float b0, float b1, float a0, float a1, float lo, float hi, float y0, float y1)
        {
            float x0 = Mathf.Max(b0, lo);
            float x1 = Mathf.Min(b1, hi);
            if (x1 <= x0) return;
            // b1 − b0 is the half width, which is at least 2, so these never divide by zero.
            float t0 = (x0 - b0) / (b1 - b0);
            float t1 = (x1 - b0) / (b1 - b0);
            Color c0 = new Color(1f, 1f, 1f, Mathf.Lerp(a0, a1, t0));
            Color c1 = new Color(1f, 1f, 1f, Mathf.Lerp(a0, a1, t1));
            Strip(vh, x0, x1, y0, y1, c0, c0, c1, c1);
        }
    }
}
