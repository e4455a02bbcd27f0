using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Gohan.Components {
    //the charged frame drawn as a UI element. everything in it is CPU-animated: the vertices are rebuilt
    //from a seed that is re-rolled on a short timer, so the border flickers without any runtime material.
    public class GohanElectricBorder : MaskableGraphic {
        public float level = 1f;        //charge, 0..1
        public float inset = 4f;        //distance of the closed loop from the rect's edges

        private const float Reseed = 0.055f;

        private int seed = 1;           //redrawn from the random stream on every reseed
        private float reseedTimer;
        private float time;

        private readonly List<Vector2> path = new List<Vector2>();

        public void Tick(float dt) {
            time += dt;
            reseedTimer -= dt;
            if (reseedTimer <= 0f) {
                // the next reseed lands 0.0385 to 0.0715 seconds later, so the re-rolls don't tick
                // at a visibly fixed rate.
                reseedTimer = Reseed * Random.Range(0.7f, 1.3f);
                seed = Random.Range(1, int.MaxValue);
            }
            // marked dirty every tick, not only on reseed, because the flutter follows time and
            // has to move between reseeds too.
            SetVerticesDirty();
        }

        protected override void OnPopulateMesh(VertexHelper vh) {
            vh.Clear();
            Rect r = GetPixelAdjustedRect();
            float size = Mathf.Min(r.width, r.height);
            // vh was cleared above, so a tiny rect or zero charge leaves an empty mesh instead of
            // the last frame's geometry.
            if (size < 4f || level <= 0f) {
                return;
            }
            // seeding from the stored seed makes every rebuild between reseeds produce the same
            // shape; the outer state is put back at the end so other users of the global stream
            // are left as they were.
            Random.State outer = Random.state;
            Random.InitState(seed);

            //one flutter, everything shares it, so the border shudders as a whole instead of nervously
            float flutter = 0.75f + 0.25f * Mathf.Sin(time * 9f) + 0.1f * Mathf.Sin(time * 23f);
            // flutter swings between about 0.4 and 1.1, so alpha can go above level; Fade clamps
            // it back to 0..1.
            float alpha = level * flutter;
            // e.g. a 200 px rect gives width 7 and amp 12; tiny rects still keep at least a 1.6 px
            // line.
            float width = Mathf.Max(1.6f, size * 0.035f);
            float amp = size * 0.06f;
            var frame = new Rect(r.xMin + inset, r.yMin + inset, r.width - 2f * inset, r.height - 2f * inset);

            //a wide faint halo underneath, and the steady border itself
            Frame(vh, frame, width * 6f, Fade(HaloColor, level * flutter));
            Frame(vh, frame, width * 1.1f, Fade(FrameColor, level));

            //the body: the frame once tightly and once loose, so it reads as several fast arcs
            //stitched together, not one that sits still. two passes each (glow, then core).
            for (int layer = 0; layer < 2; layer++) {
                BuildPath(frame, size * 0.07f, amp * (layer == 0 ? 1f : 0.7f));
                Polyline(vh, path, width * 3.2f, Fade(GlowColor, alpha), closed: true);
                Polyline(vh, path, width * (layer == 0 ? 1f : 0.7f), Fade(CoreColor, alpha * (layer == 0 ? 1f : 0.7f)), closed: true);
            }

            //arc jumps: short forks off the border, pointing outward
            int jumps = Random.Range(2, 5);
            for (int i = 0; i < jumps; i++) {
                Vector2 edge;
                Vector2 outward;
                PointOnFrame(frame, Random.value, out edge, out outward);
                float reach = size * Random.Range(0.08f, 0.2f);
                path.Clear();
                path.Add(edge);
                Vector2 side = new Vector2(-outward.y, outward.x);
                int kinks = 3;
                for (int k = 1; k <= kinks; k++) {
                    // t is 1/3, 2/3, 1; the first point sits exactly on the edge so the fork stays
                    // attached.
                    float t = k / (float)kinks;
                    path.Add(edge + outward * reach * t + side * Random.Range(-1f, 1f) * reach * 0.35f);
                }
                Polyline(vh, path, width * 2.4f, Fade(GlowColor, alpha * 0.8f));
                Polyline(vh, path, width * 0.7f, Fade(CoreColor, alpha * 0.9f));
            }
            Random.state = outer;
        }

        private static Color Fade(Color c, float alpha) {
            c.a *= Mathf.Clamp01(alpha);
            return c;
        }

        private void BuildPath(Rect r, float spacing, float amp) {
            path.Clear();
            //clockwise from the bottom-left: (right, up) are +X,+Y, so this travel order is clockwise
            Vector2[] corners = { new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin) };
            for (int c = 0; c < 4; c++) {
                Vector2 a = corners[c];
                Vector2 d = corners[(c + 1) % 4] - a;
                float len = d.magnitude;
                // the floor keeps a zero-length side from dividing by zero.
                d /= Mathf.Max(len, 0.001f);
                // the sign of this normal doesn't matter, the offset below is symmetric.
                Vector2 normal = new Vector2(d.y, -d.x);
                // at least 3 kinks per side, spacing floored at 1; e.g. a 200 px side at 14 px
                // spacing gets 14.
                int kinks = Mathf.Max(3, Mathf.RoundToInt(len / Mathf.Max(spacing, 1f)));
                // each side adds its start corner but not its end, which is the next side's start;
                // the closed polyline returns to the first corner.
                path.Add(a);
                for (int k = 1; k < kinks; k++) {
                    float t = k / (float)kinks;
                    // about 18% of kinks reach 1.8 times further, giving occasional spikes.
                    float stray = Random.value < 0.18f ? 1.8f : 1f;
                    path.Add(a + d * len * t + normal * Random.Range(-amp, amp) * stray);
                }
            }
        }

        /// <summary>
        /// t runs clockwise from the top-left: top, right, bottom, left. e.g. a 100x50 frame with t
        /// 0.5 gives d 150, which lands on the bottom-right corner.
        /// </summary>
        private static void PointOnFrame(Rect r, float t, out Vector2 point, out Vector2 outward) {
            float len0 = r.width, len1 = r.height;
            float total = 2f * (len0 + len1);
            float d = t * total;
            if (d < len0) { point = new Vector2(r.xMin + d, r.yMax); outward = Vector2.up; return; }
            d -= len0;
            if (d < len1) { point = new Vector2(r.xMax, r.yMax - d); outward = Vector2.right; return; }
            d -= len1;
            if (d < len0) { point = new Vector2(r.xMax - d, r.yMin); outward = Vector2.down; return; }
            d -= len0;
            point = new Vector2(r.xMin, r.yMin + d);
            outward = Vector2.left;
        }

        private static void Frame(VertexHelper vh, Rect r, float width, Color color) {
            Segment(vh, new Vector2(r.xMin, r.yMin), new Vector2(r.xMin, r.yMax), width, color);
            Segment(vh, new Vector2(r.xMin, r.yMax), new Vector2(r.xMax, r.yMax), width, color);
            Segment(vh, new Vector2(r.xMax, r.yMax), new Vector2(r.xMax, r.yMin), width, color);
            Segment(vh, new Vector2(r.xMax, r.yMin), new Vector2(r.xMin, r.yMin), width, color);
        }

        private static void Polyline(VertexHelper vh, List<Vector2> points, float width, Color color, bool closed = false) {
            int count = points.Count;
            for (int i = 0; i < count - 1; i++) {
                Segment(vh, points[i], points[i + 1], width, color);
            }
            if (closed && count > 2) {
                Segment(vh, points[count - 1], points[0], width, color);
            }
        }

        private static void Segment(VertexHelper vh, Vector2 a, Vector2 b, float width, Color color) {
            Vector2 d = b - a;
            float len = d.magnitude;
            // too short for a stable direction, so it's dropped.
            if (len < 0.01f) {
                return;
            }
            d /= len;
            Vector2 normal = new Vector2(-d.y, d.x) * (width * 0.5f);
            // both ends are pushed out by 0.35 width so neighbouring segments overlap and bends
            // show no notch.
            Vector2 over = d * (width * 0.35f);
            a -= over;
            b += over;
            int baseIndex = vh.currentVertCount;
            var v = UIVertex.simpleVert;
            v.color = color;
            v.position = a - normal; vh.AddVert(v);
            v.position = a + normal; vh.AddVert(v);
            v.position = b + normal; vh.AddVert(v);
            v.position = b - normal; vh.AddVert(v);
            vh.AddTriangle(baseIndex, baseIndex + 1, baseIndex + 2);
            vh.AddTriangle(baseIndex, baseIndex + 2, baseIndex + 3);
        }

        //electric-purple palette: deep violet glow, a near-white core, so the border reads as
        //a live arc instead of a flat violet stroke.
        private static readonly Color GlowColor = new Color(0.58f, 0.16f, 1.0f, 0.65f);
        private static readonly Color HaloColor = new Color(0.50f, 0.12f, 0.95f, 0.22f);
        private static readonly Color CoreColor = new Color(0.93f, 0.78f, 1.0f, 1.0f);
        private static readonly Color FrameColor = new Color(0.70f, 0.35f, 1.0f, 0.9f);
    }
}
