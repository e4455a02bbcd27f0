/*
 * Plays short kick and punch hit effects by spawning mesh objects that destroy themselves. On
 * first use, Load reads a binary file of named mesh frame sequences from beside the assembly. It
 * also clones seven materials from GohanKiDraw.lineMaterial with PNG textures and builds three
 * quad frame sets for sprite-sheet textures. Every public effect method calls Load first and does
 * nothing if loading failed. Each effect spawns several Piece objects, each with a lifetime, start
 * and end scale, tint and alpha. Each Piece then advances its own age every frame, picks a mesh
 * frame, eases its scale and fades its tint until it is destroyed.
 */
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Rendering;

namespace EvriNia.Survivors.Gohan.Components
{
    // Kick and punch effects built from meshes and textures shipped beside the assembly.
    // All renderers share a copy of the line material set up as additive with a depth fade.
    public static class GohanKickFX
    {
        /// <summary>
        /// Tints handed to pieces; their alpha is 1 and is replaced in Piece.Draw by the spawn's
        /// alpha times the fade envelope.
        /// </summary>
        private static readonly Color White = new Color(1f, 0.98f, 1f);
        private static readonly Color Bright = new Color(0.95f, 0.9f, 1f);
        private static readonly Color Lavender = new Color(0.78f, 0.62f, 1f);
        private static readonly Color Violet = new Color(0.55f, 0.3f, 1f);

        /// <summary>
        /// Set on the first Load call and never cleared, so a failed load is not retried and later
        /// calls only report whether books is non-null.
        /// </summary>
        private static bool tried;
        // mesh pieces by name, each a frame book
        private static Dictionary<string, Mesh[]> books;
        /// <summary>
        /// One material per effect texture, plus flat, which uses the plain white texture; all are
        /// assigned only inside Load.
        /// </summary>
        private static Material sonicBoom, sonic, rays, hitShock, core, spikes, flat;
        /// <summary>
        /// Quad frame sets for the sprite-sheet textures; they are built by Atlas, not read from
        /// the mesh file.
        /// </summary>
        private static Mesh[] hitShockFrames, coreFrames, spikeFrames;
        /// <summary>
        /// Reading Ready runs the one-time load if it has not happened yet.
        /// </summary>
        public static bool Ready { get { return Load(); } }

        /* ---------------- loading ---------------- */

        private static bool Load()
        {
            // books is assigned only at the end of a successful load and is set to null in the
            // catch, so it alone records success.
            if (tried) return books != null;
            tried = true;
            try
            {
                // All asset files are looked up in the folder that holds this assembly.
                string folder = Path.GetDirectoryName(typeof(GohanKickFX).Assembly.Location);
                string meshFile = Path.Combine(folder, "GohanKick.bin");
                if (!File.Exists(meshFile)) { Log.Warning("Gohan kick FX: missing " + meshFile); return false; }
                // If the shared line material is not set yet, the load fails, and because tried is
                // already latched it stays failed.
                Material baseMaterial = GohanKiDraw.lineMaterial;
                if (!baseMaterial) { Log.Warning("Gohan kick FX: no base effect material"); return false; }
                var loaded = new Dictionary<string, Mesh[]>();
                using (var reader = new BinaryReader(File.OpenRead(meshFile)))
                {
                    // File layout: an int32 piece count, then for each piece an int32 byte length
                    // and that many UTF-8 name bytes, an int32 frame count, and that many meshes
                    // in ReadMesh's layout.
                    int pieces = reader.ReadInt32();
                    for (int p = 0; p < pieces; p++)
                    {
                        string name = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                        int frames = reader.ReadInt32();
                        Mesh[] book = new Mesh[frames];
                        // Mesh names take the form GohanKick_<piece>_<frame>, for example
                        // GohanKick_swoosh_0.
                        for (int f = 0; f < frames; f++) book[f] = ReadMesh(reader, "GohanKick_" + name + "_" + f);
                        // If a name repeats in the file, the later piece replaces the earlier one.
                        loaded[name] = book;
                    }
                }
                sonicBoom = MakeMaterial(baseMaterial, folder, "GohanKick_SonicBoom.png");
                sonic = MakeMaterial(baseMaterial, folder, "GohanKick_Sonic.png");
                rays = MakeMaterial(baseMaterial, folder, "GohanKick_Rays.png");
                hitShock = MakeMaterial(baseMaterial, folder, "GohanKick_HitShock.png");
                core = MakeMaterial(baseMaterial, folder, "GohanKick_Core.png");
                spikes = MakeMaterial(baseMaterial, folder, "GohanKick_Spikes.png");
                flat = MakeMaterial(baseMaterial, folder, null);
                hitShockFrames = Atlas(4, 2, 8);
                coreFrames = Atlas(8, 8, 64);
                spikeFrames = Atlas(2, 2, 4);
                // Assigned last, so an exception anywhere above leaves books null and every effect
                // method returns early.
                books = loaded;
                Log.Info("Gohan kick FX: loaded " + loaded.Count + " effect pieces");
                return true;
            }
            catch (Exception ex) { Log.Warning("Gohan kick FX failed to load: " + ex.Message); books = null; return false; }
        }

        /// <summary>
        /// Reads one mesh: an int32 vertex count, that many xyz float triples, then the same number
        /// of uv float pairs, an int32 index count and that many int32 triangle indices. No normals
        /// or colors are stored.
        /// </summary>
        private static Mesh ReadMesh(BinaryReader reader, string name)
        {
            int vertCount = reader.ReadInt32();
            var verts = new Vector3[vertCount];
            for (int v = 0; v < vertCount; v++) verts[v] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            var uvs = new Vector2[vertCount];
            for (int v = 0; v < vertCount; v++) uvs[v] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            int triCount = reader.ReadInt32();
            var tris = new int[triCount];
            for (int i = 0; i < triCount; i++) tris[i] = reader.ReadInt32();
            var mesh = new Mesh { name = name };
            // 16-bit index buffers can address only 65535 vertices, so larger meshes switch to
            // 32-bit indices before the triangles are assigned.
            if (vertCount > 65000) mesh.indexFormat = IndexFormat.UInt32;
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
            var bounds = mesh.bounds;
            // Expand adds 0.5 to the box's total size on each axis, which is 0.25 beyond the exact
            // vertex bounds on every side.
            bounds.Expand(0.5f);
            mesh.bounds = bounds;
            return mesh;
        }

        /// <summary>
        /// Builds one unit quad per cell of a cols by rows grid, counted row by row from the top
        /// left. For example, with cols 4 and rows 2, frame 5 gives x 1 and y 1, so u runs 0.25 to
        /// 0.5 and v runs 0.5 to 0. V is flipped because texture v 0 is the bottom of the image.
        /// </summary>
        private static Mesh[] Atlas(int cols, int rows, int frames)
        {
            var book = new Mesh[frames];
            for (int i = 0; i < frames; i++)
            {
                int x = i % cols, y = i / cols;
                float u0 = (float)x / cols, u1 = (x + 1f) / cols;
                float v0 = 1f - (float)y / rows, v1 = 1f - (y + 1f) / rows;
                var mesh = new Mesh { name = "GohanKickQuad" + i };
                mesh.vertices = new Vector3[] {
                    new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(0.5f, 0.5f, 0), new Vector3(-0.5f, 0.5f, 0)
                };
                mesh.uv = new Vector2[] { new Vector2(u0, v1), new Vector2(u1, v1), new Vector2(u1, v0), new Vector2(u0, v0) };
                // Face winding matters little here because the materials set culling off.
                mesh.triangles = new int[] { 0, 2, 1, 0, 3, 2 };
                mesh.RecalculateBounds();
                book[i] = mesh;
            }
            return book;
        }

        /// <summary>
        /// Clones the template, gives it the named PNG or the white texture, then sets shader
        /// options. Set and HasProperty skip any property the shader does not declare.
        /// </summary>
        private static Material MakeMaterial(Material template, string folder, string file)
        {
            var mat = new Material(template) { name = "GohanKick_" + (file ?? "Flat") };
            if (file != null)
            {
                string path = Path.Combine(folder, file);
                if (File.Exists(path))
                {
                    // The 2x2 size is only a placeholder; LoadImage resizes the texture to the
                    // PNG's dimensions.
                    var texture = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    texture.LoadImage(File.ReadAllBytes(path));
                    texture.wrapMode = TextureWrapMode.Clamp;
                    texture.name = file;
                    mat.mainTexture = texture;
                }
                else { Log.Warning("Gohan kick FX: missing " + path); mat.mainTexture = Texture2D.whiteTexture; }
            }
            else mat.mainTexture = Texture2D.whiteTexture;
            // Each feature toggle is set both as a keyword and, where the shader has it, as its
            // float property.
            mat.EnableKeyword("DISABLEREMAP");
            Set(mat, "_DisableRemapOn", 1);
            mat.DisableKeyword("VERTEXOFFSET");
            mat.DisableKeyword("FRESNEL");
            Set(mat, "_FresnelOn", 0);
            Set(mat, "_VertexOffsetOn", 0);
            // With source alpha and One blending, the result is src times alpha plus dst, so alpha
            // scales the added brightness and a piece never darkens what lies behind it.
            Set(mat, "_SrcBlend", (float)BlendMode.SrcAlpha);
            Set(mat, "_DstBlend", (float)BlendMode.One); // additive
            Set(mat, "_Cull", (float)CullMode.Off);
            // Depth writes are off, so overlapping pieces do not hide each other.
            Set(mat, "_ZWrite", 0);
            Set(mat, "_Boost", 1.6f);
            Set(mat, "_AlphaBoost", 1f);
            Set(mat, "_AlphaBias", 0f);
            Set(mat, "_InvFade", 1.5f); // depth-faded: soft edges
            // Clears the secondary cloud texture slots when the shader has them.
            foreach (string texProp in new[] { "_Cloud1Tex", "_Cloud2Tex" })
                if (mat.HasProperty(texProp)) mat.SetTexture(texProp, null);
            if (mat.HasProperty("_CutoffScroll")) mat.SetVector("_CutoffScroll", Vector4.zero);
            if (mat.HasProperty("_TintColor")) mat.SetColor("_TintColor", Color.white);
            if (mat.HasProperty("_Color")) mat.SetColor("_Color", Color.white);
            // 3120 lies in the transparent range above 3000, so these pieces draw after opaque
            // geometry.
            mat.renderQueue = 3120;
            return mat;
        }

        /// <summary>
        /// Sets a float only when the shader declares it, so one setup works across shader
        /// variants.
        /// </summary>
        private static void Set(Material m, string name, float value) { if (m.HasProperty(name)) m.SetFloat(name, value); }

        /* ---------------- effects ---------------- */

        // release at the moment the kick fires
        public static void Launch(Vector3 position, Vector3 direction, GameObject owner)
        {
            // Like every effect method, it returns silently when assets did not load.
            if (!Load()) return;
            // A near-zero direction cannot be normalized usefully, so it falls back to the owner's
            // forward or world forward.
            if (direction.sqrMagnitude < 0.0001f) direction = owner ? owner.transform.forward : Vector3.forward;
            direction.Normalize();
            // The books lookups here and below assume the mesh file contains pieces named
            // sonicboom, cone, swoosh and rays. Spawn arguments are frames, material, position,
            // rotation, life, start scale, end scale, tint and alpha.
            var rot = Quaternion.LookRotation(direction);
            // sonic boom just ahead of the kick
            Piece.Spawn(books["sonicboom"], sonicBoom, position + direction * 0.3f, rot, 0.3f, 5.5f, 13f, Bright, 0.6f);
            // spiral flying along the kick, pointy tip forward
            Piece.Spawn(books["cone"], sonic, position + direction * 0.6f, Quaternion.LookRotation(-direction), 0.2f,
                new Vector3(0.3f, 0.3f, 1.2f), new Vector3(0.6f, 0.6f, 2.2f), Lavender, 0.35f).spinZ = 220f;
            // swooshes at the feet in travel direction, following the owner
            var body = owner ? owner.GetComponent<CharacterBody>() : null;
            // Uses the body's foot position when the owner has a CharacterBody, otherwise 0.9
            // below the kick position.
            Vector3 feet = body ? body.footPosition : (position - Vector3.up * 0.9f);
            // Follow records the offset from the owner now, so the swoosh moves with the owner for
            // its lifetime.
            Piece.Spawn(books["swoosh"], flat, feet, rot, 0.32f, 1.35f, 1.5f, White, 0.75f).Follow(owner ? owner.transform : null);
            // A second swoosh, rolled 180 degrees about its forward axis, is smaller,
            // shorter-lived and violet.
            Piece.Spawn(books["swoosh"], flat, feet, rot * Quaternion.Euler(0f, 0f, 180f), 0.28f, 1.15f, 1.3f, Violet, 0.55f).Follow(owner ? owner.transform : null);
        }

        // hit burst for each thing the kick strikes
        public static void Impact(Vector3 position, Vector3 direction, float scale)
        {
            if (!Load()) return;
            if (direction.sqrMagnitude < 0.0001f) direction = Vector3.forward;
            direction.Normalize();
            // Keeps sizes in range; for example scale 4 becomes 3, so the shock grows from 7.2 to
            // 18.
            scale = Mathf.Clamp(scale, 0.5f, 3f);
            var rot = Quaternion.LookRotation(direction);
            // Billboarded pieces spawn with identity rotation because Draw replaces their rotation
            // each frame with a camera-facing one plus roll.
            var shock = Piece.Spawn(hitShockFrames, hitShock, position, Quaternion.identity, 0.26f, 2.4f * scale, 6f * scale, White, 1f);
            shock.billboard = true;
            shock.roll = UnityEngine.Random.Range(0f, 360f);
            // The 64 core frames play across 0.45 s, about 7 ms per frame.
            var coreFlash = Piece.Spawn(coreFrames, core, position, Quaternion.identity, 0.45f, 3.2f * scale, 4.2f * scale, Lavender, 0.95f);
            coreFlash.billboard = true;
            coreFlash.roll = UnityEngine.Random.Range(0f, 360f);
            // Rays start at a random orientation and turn 90 degrees per second about their own z
            // axis.
            Piece.Spawn(books["rays"], rays, position, UnityEngine.Random.rotationUniform, 0.3f, 1.6f * scale, 4.8f * scale, Bright, 0.85f).spinZ = 90f;
            Piece.Spawn(books["sonicboom"], sonicBoom, position, rot, 0.42f, 11f * scale, 27f * scale, Lavender, 0.9f);
            Piece.Spawn(books["sonicboom"], sonicBoom, position + direction * 0.6f, rot * Quaternion.Euler(0f, 0f, 90f), 0.36f, 6f * scale, 18f * scale, Violet, 0.8f);
            // a few spikes popping out the core
            for (int i = 0; i < 3; i++)
            {
                // Each spike gets a one-frame book picked at random. Its delay staggers the three
                // spikes at 0, 0.03 and 0.06 s.
                var spike = Piece.Spawn(new[] { spikeFrames[UnityEngine.Random.Range(0, spikeFrames.Length)] }, spikes,
                    position + UnityEngine.Random.insideUnitSphere * 0.5f * scale, Quaternion.identity,
                    UnityEngine.Random.Range(0.12f, 0.2f), UnityEngine.Random.Range(2.2f, 3.4f) * scale, UnityEngine.Random.Range(3.6f, 5f) * scale,
                    i == 0 ? White : Bright, 1f);
                spike.billboard = true;
                spike.roll = UnityEngine.Random.Range(0f, 360f);
                spike.delay = i * 0.03f;
            }
            // A plain point light that is removed after 0.18 s without fading.
            var flash = new GameObject("GohanKickFlash").AddComponent<Light>();
            flash.transform.position = position;
            flash.type = LightType.Point;
            flash.color = Lavender;
            flash.range = 9f * scale;
            flash.intensity = 8f;
            UnityEngine.Object.Destroy(flash.gameObject, 0.18f);
        }

        /* ---------------- fist FX ---------------- */

        // whooshing swipe for a punch -- bigger on the finisher, reusing the kick's swoosh
        public static void PunchSwing(Vector3 position, Vector3 forward, bool finisher, Transform follow)
        {
            if (!Load()) return;
            if (forward.sqrMagnitude < 0.0001f) forward = Vector3.forward;
            // A random roll of up to 35 degrees either way varies each swing.
            var rot = Quaternion.LookRotation(forward.normalized) * Quaternion.Euler(0f, 0f, UnityEngine.Random.Range(-35f, 35f));
            // Normal punches use 0.6 of the finisher size, so the swoosh grows from 0.54 to 0.66.
            float size = finisher ? 1f : 0.6f;
            Piece.Spawn(books["swoosh"], flat, position, rot, finisher ? 0.26f : 0.18f, 0.9f * size, 1.1f * size, White, finisher ? 0.7f : 0.5f).Follow(follow);
            if (finisher)
                Piece.Spawn(books["swoosh"], flat, position, rot * Quaternion.Euler(0f, 0f, 180f), 0.24f, 0.8f, 1f, Violet, 0.5f).Follow(follow);
        }

        // impact burst at the fist when a punch lands
        public static void PunchHit(Vector3 position, Vector3 direction, bool finisher)
        {
            if (!Load()) return;
            if (direction.sqrMagnitude < 0.0001f) direction = Vector3.forward;
            direction.Normalize();
            // Non-finisher bursts use 0.55 size; for example the shock grows from 0.88 to 1.98.
            float size = finisher ? 1f : 0.55f;
            var shock = Piece.Spawn(hitShockFrames, hitShock, position, Quaternion.identity, 0.2f, 1.6f * size, 3.6f * size, White, 0.95f);
            shock.billboard = true;
            shock.roll = UnityEngine.Random.Range(0f, 360f);
            var coreFlash = Piece.Spawn(coreFrames, core, position, Quaternion.identity, finisher ? 0.36f : 0.26f, 1.6f * size, 2.6f * size, Lavender, 0.85f);
            coreFlash.billboard = true;
            coreFlash.roll = UnityEngine.Random.Range(0f, 360f);
            var spike = Piece.Spawn(new[] { spikeFrames[UnityEngine.Random.Range(0, spikeFrames.Length)] }, spikes, position, Quaternion.identity,
                0.12f, 1.6f * size, 2.8f * size, Bright, 0.9f);
            spike.billboard = true;
            spike.roll = UnityEngine.Random.Range(0f, 360f);
            // The finisher's extra rays and sonic boom use fixed sizes that size does not scale.
            if (finisher)
            {
                Piece.Spawn(books["rays"], rays, position, UnityEngine.Random.rotationUniform, 0.24f, 1.2f, 3.4f, Bright, 0.7f).spinZ = 90f;
                Piece.Spawn(books["sonicboom"], sonicBoom, position, Quaternion.LookRotation(direction), 0.3f, 4f, 11f, Lavender, 0.6f);
            }
        }

        /* ---------------- pieces ---------------- */

        // one Piece = a mesh GameObject: plays through its frames once while scaling and fading
        private class Piece : MonoBehaviour
        {
            /// <summary>
            /// Frames played in order across the piece's life.
            /// </summary>
            private Mesh[] book;
            private MeshFilter filter;
            private MeshRenderer meshRenderer;
            private MaterialPropertyBlock block;
            private float age;
            private float life;
            private Vector3 startScale, endScale;
            private Color color;
            private float alpha;
            /// <summary>
            /// These public fields are set by callers right after Spawn returns, before Start runs,
            /// so the first Draw and the destroy timer already see them.
            /// </summary>
            public bool billboard;
            public float roll;
            public float spinZ;
            public float delay;
            private Transform follow;
            private Vector3 followOffset;

            /// <summary>
            /// Uniform-scale overload that expands both scales to equal xyz vectors.
            /// </summary>
            public static Piece Spawn(Mesh[] book, Material material, Vector3 position, Quaternion rotation,
                float life, float startScale, float endScale, Color color, float alpha)
            {
                return Spawn(book, material, position, rotation, life, Vector3.one * startScale, Vector3.one * endScale, color, alpha);
            }

            public static Piece Spawn(Mesh[] book, Material material, Vector3 position, Quaternion rotation,
                float life, Vector3 startScale, Vector3 endScale, Color color, float alpha)
            {
                var go = new GameObject("GohanKickFX");
                go.transform.SetPositionAndRotation(position, rotation);
                var piece = go.AddComponent<Piece>();
                piece.book = book;
                piece.filter = go.AddComponent<MeshFilter>();
                piece.meshRenderer = go.AddComponent<MeshRenderer>();
                piece.meshRenderer.sharedMaterial = material;
                piece.meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
                piece.meshRenderer.receiveShadows = false;
                piece.meshRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                piece.meshRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                piece.block = new MaterialPropertyBlock();
                // The 0.05 s floor keeps the division by life in Draw away from zero.
                piece.life = Mathf.Max(0.05f, life);
                piece.startScale = startScale;
                piece.endScale = endScale;
                piece.color = color;
                piece.alpha = alpha;
                // The renderer stays hidden until Draw finds the piece inside its active window.
                piece.filter.sharedMesh = book[0];
                piece.meshRenderer.enabled = false;
                return piece;
            }

            /// <summary>
            /// The offset is captured at call time. A null target turns following off.
            /// </summary>
            public void Follow(Transform target)
            {
                follow = target;
                if (target) followOffset = transform.position - target.position;
            }

            /// <summary>
            /// The object is destroyed 0.05 s after the end of its delayed life, by which point
            /// Draw has already hidden it.
            /// </summary>
            private void Start() { Draw(); Destroy(gameObject, delay + life + 0.05f); }

            /// <summary>
            /// LateUpdate runs after all Update calls in the frame, so a followed transform has
            /// already moved this frame.
            /// </summary>
            private void LateUpdate() { age += Time.deltaTime; Draw(); }

            private void Draw()
            {
                // Normalized progress shadows the field. For example, delay 0.03, life 0.15 and
                // field age 0.09 give 0.4.
                float age = (this.age - delay) / life;
                if (age < 0f || age >= 1f) { meshRenderer.enabled = false; return; }
                meshRenderer.enabled = true;
                // Picks a frame in proportion to progress; 0.4 through an 8-frame book shows frame
                // 3.
                filter.sharedMesh = book[Mathf.Min(book.Length - 1, (int)(age * book.Length))];
                if (follow) transform.position = follow.position + followOffset;
                // Cubic ease-out: halfway through its life a piece has covered 0.875 of its scale
                // change.
                float eased = 1f - (1f - age) * (1f - age) * (1f - age);
                transform.localScale = Vector3.LerpUnclamped(startScale, endScale, eased);
                // Billboarding overwrites the rotation each frame, so spinZ only affects pieces
                // that are not billboarded. Those turn spinZ degrees per second.
                if (billboard)
                {
                    var cam = GohanKickFX.ViewCamera();
                    if (cam) transform.rotation = Quaternion.LookRotation(cam.transform.forward, cam.transform.up) * Quaternion.Euler(0f, 0f, roll);
                }
                else if (spinZ != 0f) transform.rotation *= Quaternion.Euler(0f, 0f, spinZ * Time.deltaTime);
                // Fade envelope: alpha ramps up over the first 8 percent, holds at full until 45
                // percent, then falls linearly to 0. At 0.725 it is 0.275 divided by 0.55, which
                // is 0.5.
                float a = age < 0.08f ? age / 0.08f : age > 0.45f ? Mathf.Clamp01((1f - age) / 0.55f) : 1f;
                var tint = color; tint.a = alpha * a;
                meshRenderer.GetPropertyBlock(block);
                // The tint is written under both GohanSZAura.TintId and _Color through a
                // per-renderer property block, so the shared material is left unchanged.
                block.SetColor(GohanSZAura.TintId, tint);
                block.SetColor("_Color", tint);
                meshRenderer.SetPropertyBlock(block);
            }
        }

        // camera the kick FX should billboard/face: the first camera rig's scene camera, else the main camera
        internal static Camera ViewCamera()
        {
            // Returns the first live rig's scene camera, else Camera.main, which may be null; Draw
            // checks for that before billboarding.
            foreach (var rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.sceneCam) return rig.sceneCam;
            return Camera.main;
        }
    }
}
