/*
 * Builds and spawns the Gohan beam visual effects. On first use it reads a mesh bundle from
 * GohanBeam.bin beside the assembly, makes textured copies of GohanKiDraw's line material and a
 * procedural smoke texture, and caches them all in static fields. Each public spawner (charge, Ray
 * Gun shot and blast, Beam Cannon, FINAL FLASH, guard, blink, impact) calls Load first and does
 * nothing when it fails. It then layers BeamPiece instances whose sizes, colors and timings come
 * from its inputs, usually adding a short-lived point light. FINAL FLASH hands its timed pulses to
 * a SuperBeamPulses component that ticks once per frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using R2API;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    public static class GohanBeamFX
    {
        /// <summary>
        /// Shared palette: White, Hot, Electric and Deep tint the Beam Cannon, FINAL FLASH, guard,
        /// blink and impact pieces; Cream, Gold, Orange, Ember and Soot tint the Ray Gun shot,
        /// blast and warm charge.
        /// </summary>
        internal static readonly Color White = new Color(1.0f, 1.0f, 1.0f);
        internal static readonly Color Hot = new Color(0.82f, 0.92f, 1.0f);
        internal static readonly Color Electric = new Color(0.35f, 0.62f, 1.0f);
        internal static readonly Color Deep = new Color(0.16f, 0.32f, 1.0f);
        internal static readonly Color Cream = new Color(1.0f, 0.97f, 0.82f);
        internal static readonly Color Gold = new Color(1.0f, 0.8f, 0.28f);
        internal static readonly Color Orange = new Color(1.0f, 0.5f, 0.12f);
        internal static readonly Color Ember = new Color(1.0f, 0.28f, 0.05f);
        internal static readonly Color Soot = new Color(0.11f, 0.085f, 0.075f);
        /// <summary>
        /// Set on the first Load call, before any check can fail, so a failed load is never retried
        /// and every later call returns false.
        /// </summary>
        private static bool tried;
        /// <summary>
        /// Mesh sets read from the bin file, keyed by the name stored there. It stays null until a
        /// load fully succeeds, and it is the flag that Load reports on later calls.
        /// </summary>
        private static Dictionary<string, Mesh[]> books;
        internal static Material trail;      // GohanBeam_Trail.png
        internal static Material orb;        // GohanBeam_Orb.png
        internal static Material impact;     // 8x4 finish burst atlas
        internal static Material star;       // GohanBeam_Star.png
        internal static Material streak;     // GohanBeam_Streak.png
        internal static Material flat;       // untextured, for the solid beam column
        internal static Material smoke;      // grey smoke puffs
        /// <summary>
        /// Single full-texture quad, 1x1 units and centred on the origin, used for every flat card.
        /// </summary>
        internal static Mesh quad;
        /// <summary>
        /// The 32 quads of an 8x4 flipbook, passed together to BeamPiece for the impact burst
        /// cards.
        /// </summary>
        private static Mesh[] impactFrames;

        /// <summary>
        /// Reading this property triggers the one-time load.
        /// </summary>
        public static bool Ready
        {
            get { return Load(); }
        }

        /// <summary>
        /// Loads everything at once and reports success. GohanKiDraw.lineMaterial must already
        /// exist on the first call, otherwise the failure sticks for the session.
        /// </summary>
        private static bool Load()
        {
            if (tried) { return books != null; }
            tried = true;
            try
            {
                string folder = Path.GetDirectoryName(typeof(GohanBeamFX).Assembly.Location);
                string binPath = Path.Combine(folder, "GohanBeam.bin");
                if (!File.Exists(binPath)) { Log.Warning("Gohan beam FX: missing " + binPath); return false; }
                // Every material here is a copy of this one, so each effect inherits its shader
                // and then has its properties overridden in MakeMaterial.
                Material template = GohanKiDraw.lineMaterial;
                if (!template) { Log.Warning("Gohan beam FX: no base effect material"); return false; }

                Dictionary<string, Mesh[]> loaded = new Dictionary<string, Mesh[]>();
                // File layout, read through BinaryReader: an int32 book count; then, per book, an
                // int32 byte length, that many UTF-8 name bytes, an int32 mesh count and that many
                // meshes in the ReadMesh layout. A truncated file throws, and the catch below
                // turns that into a failed load.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(binPath)))
                {
                    int bookCount = reader.ReadInt32();
                    for (int b = 0; b < bookCount; b++)
                    {
                        int size = reader.ReadInt32();
                        string name = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(size));
                        int count = reader.ReadInt32();
                        Mesh[] meshes = new Mesh[count];
                        for (int k = 0; k < count; k++)
                        {
                            // Meshes are named like GohanBeam_core_0, which makes them easier to
                            // tell apart in the profiler.
                            meshes[k] = ReadMesh(reader, "GohanBeam_" + name + "_" + k);
                        }
                        // A repeated name in the file overwrites the earlier set. Later code
                        // indexes the keys "core", "spiralA", "spiralB" and "shard", so the file
                        // must define all four.
                        loaded[name] = meshes;
                    }
                }

                // The trail texture repeats because the spiral bands scroll and tile it along
                // their length; the single-image cards clamp so their edges do not bleed.
                trail = MakeMaterial(template, folder, "GohanBeam_Trail.png", TextureWrapMode.Repeat);
                orb = MakeMaterial(template, folder, "GohanBeam_Orb.png", TextureWrapMode.Clamp);
                impact = MakeMaterial(template, folder, "GohanBeam_Impact.png", TextureWrapMode.Clamp);
                star = MakeMaterial(template, folder, "GohanBeam_Star.png", TextureWrapMode.Clamp);
                streak = MakeMaterial(template, folder, "GohanBeam_Streak.png", TextureWrapMode.Clamp);
                // Both calls get the built-in white texture and the name GohanBeam_Flat. The smoke
                // copy is then renamed and given its own texture and blending.
                flat = MakeMaterial(template, folder, null, TextureWrapMode.Clamp);
                smoke = MakeMaterial(template, folder, null, TextureWrapMode.Clamp);
                smoke.name = "GohanRay_Smoke";
                smoke.mainTexture = SmokePuff();
                Set(smoke, "_DstBlend", 10f);   // alpha lerp over what's behind
                Set(smoke, "_Boost", 1f);
                // A lower queue than the 3130 set in MakeMaterial, so the smoke draws before the
                // glowing pieces.
                smoke.renderQueue = 3100;
                // Atlas(1, 1, 1) gives a single quad covering UVs 0 to 1; Atlas(8, 4, 32) splits
                // the texture into the 32 flipbook cells.
                quad = Atlas(1, 1, 1)[0];
                impactFrames = Atlas(8, 4, 32);

                // Assigned only after every step has succeeded, so a throw anywhere above leaves
                // books null.
                books = loaded;
                Log.Info("Gohan beam FX: loaded " + loaded.Count + " effect pieces");
                return true;
            }
            catch (Exception e)
            {
                Log.Warning("Gohan beam FX failed to load: " + e.Message);
                books = null;
                return false;
            }
        }

        /// <summary>
        /// Reads one mesh: an int32 vertex count, that many xyz float positions, then that many uv
        /// float pairs, then an int32 index count and that many int32 triangle indices.
        /// </summary>
        private static Mesh ReadMesh(BinaryReader reader, string name)
        {
            int vCount = reader.ReadInt32();
            Vector3[] vertices = new Vector3[vCount];
            for (int k = 0; k < vCount; k++)
            {
                vertices[k] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            }
            Vector2[] uv = new Vector2[vCount];
            for (int k = 0; k < vCount; k++)
            {
                uv[k] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            }
            int tCount = reader.ReadInt32();
            int[] triangles = new int[tCount];
            for (int k = 0; k < tCount; k++) { triangles[k] = reader.ReadInt32(); }
            Mesh mesh = new Mesh { name = name };
            // Unity's default 16-bit index buffer cannot address this many vertices, so larger
            // meshes switch to 32-bit indices.
            if (vCount > 65000) { mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32; }
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles;
            mesh.RecalculateBounds();
            // Bounds.Expand grows the total size by 1 unit, half a unit on each side, on top of
            // the computed bounds.
            Bounds bounds = mesh.bounds; bounds.Expand(1.0f); mesh.bounds = bounds;
            return mesh;
        }

        /// <summary>
        /// Builds one quad per frame, with UVs set to cell f of a cols x rows grid. Frames fill the
        /// grid left to right and top to bottom.
        /// </summary>
        private static Mesh[] Atlas(int cols, int rows, int frames)
        {
            Mesh[] meshes = new Mesh[frames];
            for (int f = 0; f < frames; f++)
            {
                int x = f % cols, y = f / cols;
                float u0 = (float)x / cols, u1 = (float)(x + 1) / cols;
                // V is flipped so row 0 is the top of the image. For example, in the 8x4 grid,
                // frame 10 has x=2 and y=1, giving u from 0.25 to 0.375 and v from 0.5 to 0.75.
                float v0 = 1.0f - (float)y / rows, v1 = 1.0f - (float)(y + 1) / rows;
                Mesh mesh = new Mesh { name = "GohanBeamQuad" + f };
                mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0.0f), new Vector3(0.5f, -0.5f, 0.0f), new Vector3(0.5f, 0.5f, 0.0f), new Vector3(-0.5f, 0.5f, 0.0f) };
                mesh.uv = new[] { new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0), new Vector2(u0, v0) };
                // The winding 0,2,1 / 0,3,2 follows the vertex order above; _Cull is set to 0 in
                // MakeMaterial.
                mesh.triangles = new[] { 0, 2, 1, 0, 3, 2 };
                mesh.RecalculateBounds();
                meshes[f] = mesh;
            }
            return meshes;
        }

        /// <summary>
        /// Copies the template and loads the PNG from the assembly folder. When file is null or the
        /// PNG is missing, the built-in white texture is used; a missing file only logs a warning
        /// and the material is still returned.
        /// </summary>
        private static Material MakeMaterial(Material template, string folder, string file, TextureWrapMode wrap)
        {
            Material mat = new Material(template) { name = "GohanBeam_" + (file ?? "Flat") };
            Texture2D tex = Texture2D.whiteTexture;
            if (file != null)
            {
                string path = Path.Combine(folder, file);
                if (File.Exists(path))
                {
                    // LoadImage replaces the 2x2 placeholder with the PNG's real size. The final
                    // true asks for a mip chain.
                    tex = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    ImageConversion.LoadImage(tex, File.ReadAllBytes(path));
                    tex.wrapMode = wrap;
                    tex.name = file;
                }
                else
                {
                    Log.Warning("Gohan beam FX: missing " + path);
                }
            }
            mat.mainTexture = tex;
            mat.EnableKeyword("DISABLEREMAP");   // the pieces are plain PNGs, not remap sheets — keep the colors
            // Set writes a float only if the shader has that property, so a template that lacks
            // one simply keeps its own behaviour.
            Set(mat, "_DisableRemapOn", 1.0f);
            mat.DisableKeyword("VERTEXOFFSET");
            mat.DisableKeyword("FRESNEL");
            Set(mat, "_FresnelOn", 0f);
            Set(mat, "_VertexOffsetOn", 0f);
            Set(mat, "_SrcBlend", 5f);
            Set(mat, "_DstBlend", 1f);
            Set(mat, "_Cull", 0f);
            Set(mat, "_ZWrite", 0f);
            Set(mat, "_Boost", 1.8f);
            Set(mat, "_AlphaBoost", 1.0f);
            Set(mat, "_AlphaBias", 0.0f);
            Set(mat, "_InvFade", 1.5f);
            // The cloud textures are cleared and the cutoff scroll zeroed, so the main texture,
            // tint and vertex colors alone shape each piece.
            foreach (string slot in new[] { "_Cloud1Tex", "_Cloud2Tex" })
            {
                if (mat.HasProperty(slot)) { mat.SetTexture(slot, null); }
            }
            if (mat.HasProperty("_CutoffScroll")) { mat.SetVector("_CutoffScroll", Vector4.zero); }
            if (mat.HasProperty("_TintColor")) { mat.SetColor("_TintColor", Color.white); }
            if (mat.HasProperty("_Color")) { mat.SetColor("_Color", Color.white); }
            mat.renderQueue = 3130;
            return mat;
        }

        /// <summary>
        /// Draws a 128x128 cloud from five overlapping discs, with x and y as the centre and z as
        /// the radius in UV space. Each pixel takes its highest 1 - distance/radius over the discs,
        /// plus a little Perlin noise.
        /// </summary>
        private static Texture2D SmokePuff()
        {
            Texture2D tex = new Texture2D(128, 128, TextureFormat.RGBA32, true) { name = "GohanRay_SmokePuff" };
            tex.wrapMode = TextureWrapMode.Clamp;
            Vector3[] lobes = { new Vector3(0.50f, 0.52f, 0.30f), new Vector3(0.34f, 0.45f, 0.20f), new Vector3(0.66f, 0.44f, 0.21f), new Vector3(0.45f, 0.67f, 0.19f), new Vector3(0.60f, 0.64f, 0.17f) };
            Color32[] pixels = new Color32[128 * 128];
            for (int y = 0; y < 128; y++)
            {
                for (int x = 0; x < 128; x++)
                {
                    float u = (x + 0.5f) / 128f, v = (y + 0.5f) / 128f;
                    float fill = -1f;
                    foreach (Vector3 lobe in lobes)
                    {
                        fill = Mathf.Max(fill, 1f - new Vector2(u - lobe.x, v - lobe.y).magnitude / lobe.z);
                    }
                    fill += (Mathf.PerlinNoise(u * 9f, v * 9f) - 0.5f) * 0.25f;
                    // Fill reaches full opacity at 0.12, so the edge is a narrow fade. At a disc
                    // centre fill is 1, giving alpha 1 and grey 1. At fill 0.06, alpha is 0.5 and
                    // grey is lerp(0.75, 1, 0.09), about 0.77.
                    float alpha = Mathf.Clamp01(fill / 0.12f);
                    float grey = Mathf.Lerp(0.75f, 1f, Mathf.Clamp01(fill * 1.5f));
                    byte g = (byte)(255 * grey);
                    pixels[y * 128 + x] = new Color32(g, g, g, (byte)(255 * alpha));
                }
            }
            tex.SetPixels32(pixels);
            // Apply(true) rebuilds the mip levels from the new pixels.
            tex.Apply(true);
            return tex;
        }

        private static void Set(Material m, string name, float value)
        {
            if (m.HasProperty(name)) { m.SetFloat(name, value); }
        }

        // ------------------------------------------------------------------

        public static BeamCharge BeginCharge(Transform hand, Vector3 fallback)
        {
            // The blue charge, with the BeamCharge default colors and size.
            return BeginCharge(hand, fallback, false);
        }

        /// <summary>warm=true is the Ray Gun charge up: a golden gather instead of the blue one.</summary>
        public static BeamCharge BeginCharge(Transform hand, Vector3 fallback, bool warm)
        {
            // Returns null when the effects failed to load, so callers must check the result. The
            // object starts at the hand, or at fallback when there is no hand.
            if (!Load()) { return null; }
            GameObject obj = new GameObject(warm ? "GohanRayCharge" : "GohanBeamCharge") { transform = { position = hand ? hand.position : fallback } };
            BeamCharge charge = obj.AddComponent<BeamCharge>();
            charge.hand = hand;
            if (warm)
            {
                charge.glowColor = Gold;
                charge.coreColor = Cream;
                charge.hotColor = Orange;
                charge.size = 0.9f;
            }
            return charge;
        }

        /// <summary>Ray Gun shot: a golden column from the hand to the impact, with a warm flash at the hand.</summary>
        public static void FireRay(Vector3 start, Vector3 end, GameObject owner, float travel)
        {
            // Skips rays shorter than 0.5 units. The three columns share one length and widen
            // outward: cream 0.84, gold about 2.02 and orange about 3.19 in scale, with falling
            // strength.
            if (!Load()) { return; }
            Vector3 offset = end - start;
            float length = offset.magnitude;
            if (length < 0.5f) { return; }
            Quaternion rotation = Quaternion.LookRotation(offset / length);
            // Timing example: travel 0.2 gives sustain 0.28 and life 0.68. The light is destroyed
            // at 0.38. Travel is floored at 0.04.
            travel = Mathf.Max(0.04f, travel);
            float sustain = travel + 0.08f;
            float life = sustain + 0.4f;
            float diameter = 0.42f;
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter / 0.5f, length / 3.0f, Cream, 1.0f).Beam(0.03f, travel).Sustain(sustain, 0.3f);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter * 2.4f / 0.5f, length / 3.0f, Gold, 0.6f).Beam(0.04f, travel).Sustain(sustain, 0.36f);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter * 3.8f / 0.5f, length / 3.0f, Orange, 0.2f).Beam(0.05f, travel).Sustain(sustain, 0.4f);
            Transform handFX = FindHand(owner);
            WarmFlash(handFX ? handFX.position : start, 0.6f, handFX);
            Light hit = new GameObject("GohanRayLight").AddComponent<Light>();
            // The light sits 5 units along the ray, or at the end for shorter rays.
            hit.transform.position = start + offset / length * Mathf.Min(length, 5.0f);
            hit.type = LightType.Point;
            hit.color = Gold;
            hit.range = 18.0f;
            hit.intensity = 9.0f;
            UnityEngine.Object.Destroy(hit.gameObject, sustain + 0.1f);
        }

        /// <summary>The warm muzzle flash; s scales it.</summary>
        private static void WarmFlash(Vector3 position, float s, Transform follow)
        {
            // Three billboarded cards, bloom, slash and heart, all follow the muzzle hand when one
            // was found, otherwise stay at position.
            BeamPiece flashBloom = BeamPiece.Spawn(new[] { quad }, star, position, Quaternion.identity, 0.24f, 0.9f * s, 2.2f * s, Cream, 0.95f);
            flashBloom.billboard = true;
            flashBloom.Follow(follow);
            BeamPiece flashSlash = BeamPiece.Spawn(new[] { quad }, streak, position, Quaternion.identity, 0.22f, new Vector3(2.4f * s, 0.9f * s, 1), new Vector3(4.2f * s, 0.7f * s, 1), Gold, 0.75f);
            flashSlash.billboard = true;
            flashSlash.roll = UnityEngine.Random.Range(-12f, 12f);
            flashSlash.Follow(follow);
            BeamPiece flashHeart = BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.30f, 0.6f * s, 1.8f * s, Orange, 0.5f);
            flashHeart.billboard = true;
            flashHeart.Follow(follow);
        }

        /// <summary>Ray Gun hit: a warm blast of burst cards where the ray lands, followed by rising smoke.</summary>
        public static void RayExplosion(Vector3 position, float radius)
        {
            if (!Load()) { return; }
            // Size is at least 2. Nine burst groups follow, each with a flipbook card, an orb core
            // and an ember body card.
            float size = Mathf.Max(2.0f, radius);
            BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.28f, size * 0.25f, size * 0.8f, Cream, 0.6f).billboard = true;
            BeamPiece blastStar = BeamPiece.Spawn(new[] { quad }, star, position, Quaternion.identity, 0.24f, size * 0.35f, size * 0.85f, Gold, 0.7f);
            blastStar.billboard = true;
            blastStar.roll = UnityEngine.Random.Range(0.0f, 360.0f);
            for (int burst = 0; burst < 9; burst++)
            {
                Vector3 offset = UnityEngine.Random.insideUnitSphere * size * 0.7f;
                offset.y = Mathf.Abs(offset.y) * 0.7f;  // a blast reads mostly out, not into the ground
                if (burst == 0) { offset = Vector3.zero; }
                // Bursts are staggered about 0.05 s apart with up to 0.08 s of jitter, so the last
                // starts between 0.4 and 0.48 s. Each body card starts 0.08 s after its group.
                float delay = burst * 0.05f + UnityEngine.Random.Range(0.0f, 0.08f);
                float burstSize = size * UnityEngine.Random.Range(0.95f, 1.4f) * (burst == 0 ? 1.25f : 1f);  // the close core reads bigger
                // Flipbook cards alternate Orange on even bursts and Gold on odd ones. The cores
                // are Cream on bursts 0, 3 and 6.
                BeamPiece burstCard = BeamPiece.Spawn(impactFrames, impact, position + offset, Quaternion.identity, UnityEngine.Random.Range(0.55f, 0.75f), burstSize * 0.45f, burstSize, burst % 2 == 0 ? Orange : Gold, 1f);
                burstCard.billboard = true;
                burstCard.roll = UnityEngine.Random.Range(0.0f, 360.0f);
                burstCard.delay = delay;
                BeamPiece burstCore = BeamPiece.Spawn(new[] { quad }, orb, position + offset, Quaternion.identity, 0.35f, burstSize * 0.25f, burstSize * 0.7f, burst % 3 == 0 ? Cream : Gold, 0.8f);
                burstCore.billboard = true;
                burstCore.delay = delay;
                BeamPiece burstBody = BeamPiece.Spawn(impactFrames, impact, position + offset * 1.1f, Quaternion.identity, 0.5f, burstSize * 0.3f, burstSize * 0.75f, Ember, 0.75f);
                burstBody.billboard = true;
                burstBody.roll = UnityEngine.Random.Range(0.0f, 360.0f);
                burstBody.delay = delay + 0.08f;
            }
            for (int d = 0; d < 10; d++)
            {
                // Puffs are lifted at least size*0.12 above the hit and start 0.25 to 0.55 s late,
                // after the bursts have begun. Each drifts outward from the centre and upward at 4
                // to 8 units per second.
                Vector3 at = UnityEngine.Random.insideUnitSphere * size * 0.65f;
                at.y = Mathf.Abs(at.y) * 0.6f + size * 0.12f;
                BeamPiece puff = BeamPiece.Spawn(new[] { quad }, smoke, position + at, Quaternion.identity, UnityEngine.Random.Range(1.2f, 1.8f), size * 0.35f, size * UnityEngine.Random.Range(0.7f, 0.95f), Soot, 0.7f);
                puff.billboard = true;
                puff.roll = UnityEngine.Random.Range(0.0f, 360.0f);
                puff.delay = 0.25f + UnityEngine.Random.Range(0.0f, 0.3f);
                puff.velocity = (at.normalized + Vector3.up) * UnityEngine.Random.Range(4f, 8f);
            }
            Light burstLight = new GameObject("GohanRayBlastLight").AddComponent<Light>();
            burstLight.transform.position = position + Vector3.up;
            burstLight.type = LightType.Point;
            burstLight.color = Orange;
            burstLight.range = size * 3f;
            burstLight.intensity = 14f;
            // The light range scales with the blast, for example 6 at the minimum size of 2, and
            // the light lasts 0.45 s.
            UnityEngine.Object.Destroy(burstLight.gameObject, 0.45f);
        }

        /// <summary>A Beam Cannon shot: the column, both spiral bands, the muzzle burst and, on a wall hit, the impact.</summary>
        public static void Fire(Vector3 start, Vector3 end, float charge, bool hitWall, GameObject owner)
        {
            if (!Load()) { return; }
            Vector3 offset = end - start;
            float length = offset.magnitude;
            if (length < 0.5f) { return; }
            Vector3 dir = offset / length;
            // Charge is clamped to 0..1. At charge 1, life is 0.85 and diameter 0.56, so the inner
            // white column scale is 1.12 and the outer Deep layer 3.584, living 0.7225 s.
            charge = Mathf.Clamp01(charge);

            Quaternion rotation = Quaternion.LookRotation(dir);
            float life = 0.5f + 0.35f * charge;
            float diameter = 0.26f + 0.30f * charge;
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter / 0.5f, length / 3.0f, White, 1.0f).Beam(0.05f, 0.07f);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter * 2.3f / 0.5f, length / 3.0f, Electric, 0.45f).Beam(0.06f, 0.09f);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life * 0.85f, diameter * 3.2f / 0.5f, length / 3.0f, Deep, 0.10f).Beam(0.08f, 0.1f);

            float trailWidth = 0.85f + 0.55f * charge;
            // One trail repeat per 14 units of beam, at least 1. A 42-unit beam tiles the texture
            // 3 times on band A and 3.9 times on band B.
            float repeats = Mathf.Max(1.0f, length / 14.0f);
            BeamPiece a = BeamPiece.Spawn(books["spiralA"], trail, start, rotation, life, trailWidth / 1.5f, length / 40.2f, Hot, 0.95f);
            a.Beam(0.05f, 0.1f);
            a.spinZ = -1440.0f;
            a.Scroll(repeats, 3.0f);
            // Band B is turned 90 degrees about the beam axis and spins the opposite way from band
            // A, so the two spirals cross instead of overlapping.
            BeamPiece b = BeamPiece.Spawn(books["spiralB"], trail, start, rotation * Quaternion.Euler(0.0f, 0.0f, 90.0f), life, trailWidth * 0.82f / 1.5f, length / 40.2f, Electric, 0.8f);
            b.Beam(0.06f, 0.1f);
            b.spinZ = 1440.0f;
            b.Scroll(repeats * 1.3f, 5.0f);
            Transform hand = FindHand(owner);

            Muzzle(start, dir, charge, hand);
            // The impact faces back along the beam, toward the shooter.
            if (hitWall) { Impact(end, -dir, charge); }

            Light flash = new GameObject("GohanBeamLight").AddComponent<Light>();
            flash.transform.position = start + dir * Mathf.Min(length, 6.0f);
            flash.type = LightType.Point;
            flash.color = Electric;
            flash.range = 12.0f + 8.0f * charge;
            flash.intensity = 6.0f + 6.0f * charge;
            // The light grows with charge, from range 12 and intensity 6 up to 20 and 12, and is
            // removed at 80% of the column life.
            UnityEngine.Object.Destroy(flash.gameObject, life * 0.8f);
        }

        // FINAL FLASH: the cannon's column held for `hold` seconds and then fading over `fade`; muzzle and impact
        // pulses run through the hold and a string of bolt bursts along the beam closes it.
        public static void FireSuper(Vector3 start, Vector3 end, bool hitWall, GameObject owner, float hold, float fade)
        {
            if (!Load()) { return; }
            Vector3 offset = end - start;
            float length = offset.magnitude;
            if (length < 0.5f) { return; }
            Vector3 dir = offset / length;

            Quaternion rotation = Quaternion.LookRotation(dir);
            // Fade example: hold 2 and fade 0.5 give life 2.5. The outer layers fade faster
            // (Electric 0.425, Deep 0.35, spirals 0.375), so the white core is the last to go.
            fade = Mathf.Max(0.1f, fade);   // zero lifetime would make the pieces invalid
            float life = hold + fade;
            float diameter = 0.896f;
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter / 0.5f, length / 3.0f, White, 1.0f).Beam(0.05f, 0.07f).Sustain(hold, fade);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter * 2.3f / 0.5f, length / 3.0f, Electric, 0.5f).Beam(0.06f, 0.09f).Sustain(hold, fade * 0.85f);
            BeamPiece.Spawn(books["core"], flat, start, rotation, life, diameter * 3.4f / 0.5f, length / 3.0f, Deep, 0.14f).Beam(0.08f, 0.1f).Sustain(hold, fade * 0.7f);

            float trailWidth = 2.24f;
            float repeats = Mathf.Max(1.0f, length / 14.0f);
            BeamPiece a = BeamPiece.Spawn(books["spiralA"], trail, start, rotation, life, trailWidth / 1.5f, length / 40.2f, Hot, 0.95f);
            a.Beam(0.05f, 0.1f).Sustain(hold, fade * 0.75f);
            a.spinZ = -1440.0f;
            a.Scroll(repeats, 3.0f);
            BeamPiece b = BeamPiece.Spawn(books["spiralB"], trail, start, rotation * Quaternion.Euler(0.0f, 0.0f, 90.0f), life, trailWidth * 0.82f / 1.5f, length / 40.2f, Electric, 0.8f);
            b.Beam(0.06f, 0.1f).Sustain(hold, fade * 0.75f);
            b.spinZ = 1440.0f;
            b.Scroll(repeats * 1.3f, 5.0f);

            Transform hand = FindHand(owner);
            // The pulses component keeps the beam data and spawns the repeated muzzle and impact
            // pulses until hold runs out.
            GameObject releaseFX = new GameObject("GohanSuperBeamPulses");
            SuperBeamPulses pulses = releaseFX.AddComponent<SuperBeamPulses>();
            pulses.start = start;
            pulses.end = end;
            pulses.dir = dir;
            pulses.hand = hand;
            pulses.hitWall = hitWall;
            pulses.hold = hold;

            Light flash = new GameObject("GohanSuperBeamLight").AddComponent<Light>();
            flash.transform.position = start + dir * Mathf.Min(length, 6.0f);
            flash.type = LightType.Point;
            flash.color = Electric;
            flash.range = 30.0f;
            flash.intensity = 14.0f;
            // With hold 2 and fade 0.5, the light goes at 2.2 s, early in the fade.
            UnityEngine.Object.Destroy(flash.gameObject, hold + fade * 0.4f);
        }

        /// <summary>
        /// Returns null when the owner, its model, or a ChildLocator child named MuzzleHand is
        /// missing. The effects then stay at their world position.
        /// </summary>
        private static Transform FindHand(GameObject owner)
        {
            if (!owner) { return null; }
            ModelLocator locator = owner.GetComponent<ModelLocator>();
            ChildLocator childs = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            return childs ? childs.FindChild("MuzzleHand") : null;
        }

        private static void Muzzle(Vector3 position, Vector3 dir, float charge, Transform hand)
        {
            // Charge is not clamped here, so the FINAL FLASH pulses' 1.6 gives size 1.64, larger
            // than any Beam Cannon muzzle (at most 1.4).
            float size = 1.0f + 0.4f * charge;
            BeamPiece starCard = BeamPiece.Spawn(new[] { quad }, star, position, Quaternion.identity, 0.22f, 0.9f * size, 1.8f * size, White, 0.9f);
            starCard.billboard = true;
            starCard.Follow(hand);
            BeamPiece slash = BeamPiece.Spawn(new[] { quad }, streak, position, Quaternion.identity, 0.2f, new Vector3(2.2f * size, 0.9f * size, 1f), new Vector3(3.6f * size, 0.7f * size, 1f), Hot, 0.7f);
            slash.billboard = true;
            slash.roll = UnityEngine.Random.Range(-12.0f, 12.0f);
            slash.Follow(hand);
            BeamPiece heart = BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.24f, 0.5f * size, 1.3f * size, Electric, 0.4f);
            heart.billboard = true;
            heart.Follow(hand);
        }

        /// <summary>Final Guard block FX: a white flash, an electric glow and a streak at the block position.</summary>
        public static void GuardFlash(Vector3 position)
        {
            if (!Load()) { return; }
            BeamPiece starCard = BeamPiece.Spawn(new[] { quad }, star, position, Quaternion.identity, 0.28f, 1.4f, 3.0f, White, 0.8f);
            starCard.billboard = true;
            BeamPiece ring = BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.35f, 1.4f, 4.2f, Electric, 0.4f);
            ring.billboard = true;
            BeamPiece slash = BeamPiece.Spawn(new[] { quad }, streak, position, Quaternion.identity, 0.24f, new Vector3(2.6f, 0.9f, 1), new Vector3(5.0f, 0.7f, 1), Hot, 0.65f);
            slash.billboard = true;
            slash.roll = UnityEngine.Random.Range(-10.0f, 10.0f);
        }

        // Blink flash: the departure shrinks away from a large star, the arrival grows out of a small one.
        public static void Blink(Vector3 position, bool appear)
        {
            if (!Load()) { return; }
            // The star, streak and orb each run their sizes in opposite directions depending on
            // appear. The departure also lives slightly shorter, 0.16 s against 0.2 s for the
            // star.
            BeamPiece flash = BeamPiece.Spawn(new[] { quad }, star,
                position, Quaternion.identity,
                appear ? 0.2f : 0.16f,
                appear ? 0.6f : 2.6f, appear ? 2.6f : 0.3f,
                White, 0.95f);
            flash.billboard = true;
            BeamPiece slash = BeamPiece.Spawn(new[] { quad }, streak, position, Quaternion.identity, appear ? 0.18f : 0.14f, appear ? new Vector3(1.4f, 0.6f, 1) : new Vector3(4.2f, 0.8f, 1), appear ? new Vector3(4.2f, 0.4f, 1) : new Vector3(0.6f, 0.2f, 1), Hot, 0.8f);
            slash.billboard = true;
            slash.roll = UnityEngine.Random.Range(-20.0f, 20.0f);
            BeamPiece core = BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.22f, appear ? 0.8f : 2.4f, appear ? 2.6f : 0.6f, Electric, 0.45f);
            core.billboard = true;
        }

        /// <summary>A column hit: the 8x4 burst flipbook twice, a white glow, a star and a cluster of flying shards.</summary>
        public static void Impact(Vector3 position, Vector3 normal, float charge)
        {
            if (!Load()) { return; }
            // Size ranges from 1 to 1.8 with charge. The FINAL FLASH pulses pass 1, so they always
            // hit the maximum.
            float size = 1.0f + 0.8f * Mathf.Clamp01(charge);
            BeamPiece burst = BeamPiece.Spawn(impactFrames, impact, position, Quaternion.identity, 0.42f, 4.0f * size, 7.5f * size, Hot, 1.0f);
            burst.billboard = true;
            burst.roll = UnityEngine.Random.Range(0.0f, 360.0f);
            // second, larger card just behind it
            BeamPiece pop = BeamPiece.Spawn(impactFrames, impact, position, Quaternion.identity, 0.5f, 3.0f * size, 9.0f * size, Electric, 0.7f);
            pop.billboard = true;
            pop.roll = UnityEngine.Random.Range(0.0f, 360.0f);
            pop.delay = 0.04f;
            BeamPiece crossA = BeamPiece.Spawn(new[] { quad }, orb, position, Quaternion.identity, 0.3f, 3.0f * size, 10.0f * size, White, 0.9f);
            crossA.billboard = true;
            BeamPiece crossB = BeamPiece.Spawn(new[] { quad }, star, position, Quaternion.identity, 0.26f, 5.0f * size, 9.0f * size, Hot, 0.85f);
            crossB.billboard = true;
            Mesh[] chunks = books["shard"];
            for (int chunk = 0; chunk < 8; chunk++)
            {
                // Shards spray outward on a random direction pulled toward the surface normal,
                // then fly at 8 to 16 units per second times size. They alternate White and
                // Electric.
                Vector3 dir = (UnityEngine.Random.onUnitSphere + normal * 0.8f).normalized;
                BeamPiece shard = BeamPiece.Spawn(chunks, flat, position, Quaternion.LookRotation(dir),
                    UnityEngine.Random.Range(0.25f, 0.4f),
                    UnityEngine.Random.Range(3.0f, 5.0f) * size, UnityEngine.Random.Range(6.0f, 9.0f) * size,
                    chunk % 2 == 0 ? White : Electric, 0.9f);
                shard.velocity = dir * UnityEngine.Random.Range(8f, 16f) * size;
            }
            Light flash = new GameObject("GohanBeamImpactLight").AddComponent<Light>();
            flash.transform.position = position + normal * 0.5f;
            flash.type = LightType.Point;
            flash.color = Electric;
            flash.range = 14.0f * size;
            flash.intensity = 10.0f;
            // The light sits half a unit off the surface so it does not start inside the wall.
            UnityEngine.Object.Destroy(flash.gameObject, 0.25f);
        }

        // Runs the FINAL FLASH hold: a muzzle pulse every 0.18 s, an impact pulse every 0.3 s on a wall hit,
        // and on release a string of bolt bursts along the first 60 m of the beam.
        private class SuperBeamPulses : MonoBehaviour
        {
            /// <summary>
            /// Filled in by FireSuper right after AddComponent, before the first Update runs.
            /// </summary>
            public Vector3 start;
            public Vector3 end;
            public Vector3 dir;
            public Transform hand;
            public bool hitWall;
            public float hold;
            private float age;
            /// <summary>
            /// Both timers start at zero, so the first frame spawns a muzzle pulse and, on a wall
            /// hit, an impact pulse straight away.
            /// </summary>
            private float nextMuzzle;
            private float nextImpact;

            private void Update()
            {
                age += Time.deltaTime;
                // Once age reaches hold, the bolt string fires and the object destroys itself in
                // the same frame. With hold 0 or less, no pulses run at all.
                if (age >= hold)
                {
                    float length = Vector3.Distance(start, end);
                    float reach = Mathf.Min(length, 60f);
                    // One bolt per 4 units of the first 60, clamped to 4..14. A 30-unit beam gives
                    // RoundToInt(7.5) = 8, and a 100-unit beam gives 15, clamped to 14.
                    int count = Mathf.Clamp(Mathf.RoundToInt(reach / 4f), 4, 14);
                    for (int k = 0; k < count; k++)
                    {
                        // Each bolt lands at a random point inside its own equal slice of the
                        // reach, so bolts spread along the beam without bunching.
                        float along = (k + UnityEngine.Random.value) / count * reach;
                        GohanSZBoltBurst.Create(start + dir * along + UnityEngine.Random.insideUnitSphere * 0.8f, UnityEngine.Random.onUnitSphere, 1.4f, 3);
                    }
                    UnityEngine.Object.Destroy(gameObject);
                    return;
                }
                if (age >= nextMuzzle)
                {
                    nextMuzzle = age + 0.18f;
                    // The pulse tracks the hand's current position, so it stays on the hand if the
                    // character moves during the hold.
                    Muzzle(hand ? hand.position : start, dir, 1.6f, hand);
                }
                if (hitWall && age >= nextImpact)
                {
                    nextImpact = age + 0.3f;
                    Impact(end, -dir, 1f);
                }
            }
        }
    }
}
