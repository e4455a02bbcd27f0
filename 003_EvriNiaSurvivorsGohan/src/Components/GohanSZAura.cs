/*
 * Renders an aura around a character body from pooled flipbook flame meshes, pooled electric bolt
 * meshes and a point light, all placed in world space every LateUpdate. A static loader reads
 * three textures and a binary mesh file beside the assembly, shared by every instance. Start finds
 * the HEAD bone and builds the pools, and disables the component if loading fails. Each frame, a
 * target from intro requests, flight, the tension meter or a boost timer sets a strength that
 * eases toward it. That strength drives the flame spawn rate, flame alpha and bolt bursts.
 * Per-renderer tint goes through one reused MaterialPropertyBlock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Aura: pooled flipbook flames standing around the body, drawn in world space
    // with copies of GohanKiDraw.lineMaterial, plus electric bolts and a flash light.
    public class GohanSZAura : MonoBehaviour
    {
        /// <summary>
        /// The index into this array is the card index stored in the .bin, so reordering it pairs
        /// flipbooks with other textures. A missing file leaves a null material, and Load drops
        /// every book that points at it.
        /// </summary>
        static readonly string[] TextureFiles =
        {
            "GohanAura_Aura001.png",
            "GohanAura_Aura002.png",
            "GohanAura_Aura003.png"
        };
        /// <summary>
        /// The flame pool is built once in Start. When every flame is alive, Spawn drops the new
        /// one. At 90 per second with lives of 0.32 to 0.5 seconds, about 29 to 45 flames are alive
        /// at full strength.
        /// </summary>
        const int PoolSize = 64;
        /// <summary>
        /// Multiplied by strength and delta time into spawnDebt. For example, strength 0.5 at dt
        /// 0.02 adds 0.9, so a flame spawns about every other frame.
        /// </summary>
        const float SpawnRate = 90f;      // flames/sec at full power
        /// <summary>
        /// Base size of each flame's localScale. Spawn varies it by ±20% and by the flame's height
        /// band.
        /// </summary>
        const float FlameScale = 3.1f;    // flame size vs the body
        /// <summary>
        /// Peak flame alpha, reached once the fade-in ends at strength 1.
        /// </summary>
        const float Alpha = 0.65f;
        // The tint property differs by shader: _TintColor, or _Color where that's missing.
        static int ColorId = Shader.PropertyToID("_TintColor");

        /// <summary>
        /// Set on the first Load call whether or not it succeeds, so loading is attempted once per
        /// process. Later calls only report whether flipbooks exist.
        /// </summary>
        static bool loadTried;
        /// <summary>
        /// Built in parallel: flipbooks[i] holds the frame meshes of flame card i, and materials[i]
        /// is that card's material.
        /// </summary>
        static Mesh[][] flipbooks;
        static Material[] materials;
        // Electric bolt flipbooks and their material, loaded with the flames,
        // plus a lightning sound and an aura flash light.
        static Mesh[][] boltBooks;
        /// <summary>
        /// Stays null when the .bin has no bolt section. Start then builds no bolts and no flash
        /// light.
        /// </summary>
        static Material boltMaterial;
        const int BoltPoolSize = 24;
        /// <summary>
        /// Range of the random interval between idle flickers, in timer units scaled by PulseRate.
        /// The minimum also serves as the shortest gap in seconds between zap sounds.
        /// </summary>
        const float IdlePulseMin = 2.2f;
        const float IdlePulseMax = 4.5f;
        /// <summary>
        /// Tried in order by PlayZap until one plays.
        /// </summary>
        static readonly string[] ZapSounds = { "Play_item_proc_chain_lightning", "Play_mage_m1_impact_lightning", "Play_lightningArm_impact" };
        /// <summary>
        /// Holds -1 while untried, the index of the first sound that played, or -2 once none
        /// worked. It is static, so the probe happens once for all auras.
        /// </summary>
        static int zapSound = -1;
        static readonly Color BoltColor = new Color(0.86f, 0.74f, 1f, 1f);
        /// <summary>
        /// Countdown to the next strong-aura burst, refilled with 0.08 to 0.22 seconds.
        /// </summary>
        float pulseTimer;
        /// <summary>
        /// Counts down by dt times PulseRate. Starting at 1.5, the first flicker comes after 1.5
        /// seconds at rate 1, or after about 0.43 seconds at rate 3.5.
        /// </summary>
        float idleTimer = 1.5f;
        Light flash;
        /// <summary>
        /// Falls from 1 to 0 in about 0.11 seconds (9 per second) after each burst.
        /// </summary>
        float flashLevel;
        /// <summary>
        /// Strength of the burst that last lit the flash, used to scale its intensity.
        /// </summary>
        float flashPower;
        readonly List<Bolt> bolts = new List<Bolt>();
        /// <summary>
        /// Time of the last zap sound. Starting at -99 lets the first idle pulse play its sound at
        /// once.
        /// </summary>
        float lastZap = -99f;
        CharacterBody body;
        GohanFlightController flight;
        Transform headBone;
        readonly List<Flame> pool = new List<Flame>();
        MaterialPropertyBlock block;
        System.Random random = new System.Random();
        /// <summary>
        /// Current aura level from 0 to 1, eased toward the target in LateUpdate.
        /// </summary>
        float strength;
        /// <summary>
        /// Carries fractional flame spawns between frames so the spawn rate holds at any frame
        /// rate.
        /// </summary>
        float spawnDebt;
        /// <summary>
        /// Number of SetIntro(true) calls not yet matched by SetIntro(false).
        /// </summary>
        int introRequests;
        GohanTension tension;
        /// <summary>
        /// Remembered grounded head-to-foot height. It stays 0 until the first grounded sample is
        /// captured.
        /// </summary>
        float standHeight;
        /// <summary>
        /// Time.time until which TensionAura returns 1. The value -1 means no boost.
        /// </summary>
        float boostUntil = -1f;

        /// <summary>
        /// Reuses an existing aura on the body or adds one, so repeated calls share one component.
        /// Returns null for a missing or destroyed body.
        /// </summary>
        public static GohanSZAura For(CharacterBody body)
        {
            if (!body) return null;
            GohanSZAura aura = body.GetComponent<GohanSZAura>();
            if (!aura) aura = body.gameObject.AddComponent<GohanSZAura>();
            return aura;
        }

        // A bare boost override — lets code drive the aura independently of the meter.
        public void Boost(float seconds)
        {
            // Taking the max keeps a shorter boost from cutting a longer one short. For example,
            // Boost(3) at t=10 followed by Boost(1) at t=11 still lasts until 13.
            boostUntil = Mathf.Max(boostUntil, Time.time + seconds);
        }

        /// <summary>
        /// Target strength from tension. Checks run in order, so a boost outranks Exhausted. Below
        /// tension 67 there is no tension aura, 67 to 99 gives 0.22, and 100 or more gives 0.55.
        /// </summary>
        float TensionAura()
        {
            if (Time.time < boostUntil) return 1f;   // a burst
            if (!tension) return 0f;
            if (tension.Unleashed) return 1f;        // full aura
            if (tension.Exhausted) return 0f;        // no aura
            int value = tension.Tension;
            if (value >= 100) return 0.55f;
            if (value >= 67) return 0.22f;
            return 0f;
        }

        // Electric pulses ride the build: a lazy flicker at low tension,
        // faster as tension rises.
        float PulseRate()
        {
            // Idle flicker speed. Without a tension component, or while exhausted, the rate is 0
            // and the idle timer freezes. Tension 100 or more gives 3.5, which is faster than
            // Unleashed at 3.
            if (!tension || tension.Exhausted) return 0f;
            if (tension.Unleashed) return 3f;
            int value = tension.Tension;
            if (value >= 100) return 3.5f;
            if (value >= 67) return 2.4f;
            if (value >= 34) return 1.6f;
            return 1f;
        }

        // Intro holds the aura up regardless of flight; ref-counted so a re-triggered
        // intro can't drop the aura while the previous one is still playing.
        public void SetIntro(bool on)
        {
            // Clamped at zero so extra SetIntro(false) calls cannot drive the count negative and
            // swallow a later intro.
            introRequests = Mathf.Max(0, introRequests + (on ? 1 : -1));
        }

        /// <summary>
        /// When Load fails, the component disables itself before building pools, so LateUpdate
        /// never runs on empty data.
        /// </summary>
        void Start()
        {
            body = GetComponent<CharacterBody>();
            flight = GetComponent<GohanFlightController>();
            tension = GetComponent<GohanTension>();
            block = new MaterialPropertyBlock();
            if (!Load())
            {
                enabled = false;
                return;
            }

            // The aura stands under the HEAD bone and is sized by its height.
            ModelLocator locator = GetComponent<ModelLocator>();
            if (locator && locator.modelTransform)
            {
                // Includes inactive children and takes the first case-insensitive match in
                // traversal order. With no match, headBone stays null and LateUpdate estimates
                // height from the core position.
                Transform[] all = locator.modelTransform.GetComponentsInChildren<Transform>(true);
                foreach (Transform t in all)
                {
                    if (string.Equals(t.name, "HEAD", StringComparison.OrdinalIgnoreCase))
                    {
                        headBone = t;
                        break;
                    }
                }
            }

            // One child of the body parents every flame, bolt and the light. LateUpdate sets world
            // positions each frame, so the holder's own placement does not matter.
            GameObject holder = new GameObject("GohanSZAura");
            holder.transform.SetParent(transform, false);
            for (int i = 0; i < PoolSize; i++)
            {
                GameObject go = new GameObject("Flame");
                go.transform.SetParent(holder.transform, false);
                Flame flame = new Flame
                {
                    transform = go.transform,
                    filter = go.AddComponent<MeshFilter>(),
                    renderer = go.AddComponent<MeshRenderer>()
                };
                // Never shadowed, no probes, hidden until spawned.
                flame.renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                flame.renderer.receiveShadows = false;
                flame.renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                flame.renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                flame.renderer.enabled = false;
                pool.Add(flame);
            }

            // Bolts and the flash light exist only when the bolt section loaded. UpdateBolts
            // returns early on an empty list.
            if (boltBooks != null && boltMaterial)
            {
                for (int i = 0; i < BoltPoolSize; i++)
                {
                    GameObject go = new GameObject("Bolt");
                    go.transform.SetParent(holder.transform, false);
                    Bolt b = new Bolt
                    {
                        transform = go.transform,
                        filter = go.AddComponent<MeshFilter>(),
                        renderer = go.AddComponent<MeshRenderer>()
                    };
                    b.renderer.sharedMaterial = boltMaterial;       // shared; no per-render material copies
                    b.renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    b.renderer.receiveShadows = false;
                    b.renderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
                    b.renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    b.renderer.enabled = false;
                    bolts.Add(b);
                }
                GameObject lightObj = new GameObject("AuraFlash");
                lightObj.transform.SetParent(holder.transform, false);
                flash = lightObj.AddComponent<Light>();
                flash.type = LightType.Point;
                flash.color = new Color(0.62f, 0.38f, 1f);
                flash.range = 6f;
                flash.intensity = 0f;
                flash.shadows = LightShadows.None;
            }
        }

        /// <summary>
        /// True only when both the flame cards and the bolt section loaded. It calls Load, so it
        /// can trigger the one-time load itself.
        /// </summary>
        internal static bool EnsureLoaded()
        {
            return Load() && boltBooks != null && boltMaterial;
        }

        /// <summary>
        /// Returns the shared static array itself, so callers see the same meshes the auras use.
        /// </summary>
        internal static Mesh[][] BoltBooks
        {
            get { return boltBooks; }
        }

        internal static Material BoltMaterial
        {
            get { return boltMaterial; }
        }

        internal static int TintId
        {
            get { return ColorId; }
        }

        // Shared loader: the flame flipbooks and the electric bolts from the .bin,
        // with materials copied from the base effect material.
        static bool Load()
        {
            // On later calls, success is judged only by flipbooks being non-null.
            if (loadTried) return flipbooks != null;
            loadTried = true;
            try
            {
                // Every file is looked up in the directory of this assembly.
                string dir = Path.GetDirectoryName(typeof(GohanSZAura).Assembly.Location);
                string path = Path.Combine(dir, "GohanAura.bin");
                if (!File.Exists(path)) { Log.Warning("Gohan aura: missing " + path); return false; }
                // The base material must already exist when the first load runs. If it is missing,
                // Load returns false and, since loadTried is already set, is not attempted again.
                Material baseMat = GohanKiDraw.lineMaterial;
                if (!baseMat) { Log.Warning("Gohan aura: no base effect material"); return false; }
                Log.Info("Gohan aura: using shader " + baseMat.shader.name);
                // Shaders without _TintColor tint with _Color.
                if (!baseMat.HasProperty("_TintColor") && baseMat.HasProperty("_Color"))
                    ColorId = Shader.PropertyToID("_Color");
                // Indexed like TextureFiles. A skipped file leaves a null slot.
                Material[] mats = new Material[TextureFiles.Length];
                for (int t = 0; t < TextureFiles.Length; t++)
                {
                    string tex = Path.Combine(dir, TextureFiles[t]);
                    if (!File.Exists(tex)) continue;
                    // The 2x2 size is a placeholder, since LoadImage resizes the texture to the
                    // image. The final argument requests mipmaps.
                    Texture2D tx = new Texture2D(2, 2, TextureFormat.RGBA32, true);
                    tx.LoadImage(File.ReadAllBytes(tex));
                    tx.wrapMode = TextureWrapMode.Clamp;
                    tx.name = TextureFiles[t];
                    Material m = new Material(baseMat);
                    m.name = "GohanSZAura_" + t;
                    m.mainTexture = tx;                 // renderer binds by _MainTex
                    SetupMaterial(m);
                    mats[t] = m;
                }

                // Layout: a book count, then for each book a card index, a frame count and that
                // many meshes. An optional bolt section with the same layout follows.
                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    int bookCount = reader.ReadInt32();
                    List<Mesh[]> books = new List<Mesh[]>();
                    List<Material> bookMats = new List<Material>();
                    for (int b = 0; b < bookCount; b++)
                    {
                        int cardIdx = reader.ReadInt32();
                        int frames = reader.ReadInt32();
                        Mesh[] bookFrames = new Mesh[frames];
                        for (int f = 0; f < frames; f++)
                            bookFrames[f] = ReadMesh(reader, "GohanAuraCard" + b + "_" + f);
                        // Frames are read before this check so the stream stays aligned even when
                        // a book is skipped.
                        if (cardIdx < 0 || cardIdx >= mats.Length || !mats[cardIdx]) continue;
                        books.Add(bookFrames);
                        bookMats.Add(mats[cardIdx]);
                    }
                    // A file with no usable card counts as a failure, and flipbooks stays null.
                    if (books.Count == 0) return false;
                    flipbooks = books.ToArray();
                    materials = bookMats.ToArray();

                    // The bolt section is optional and is detected by bytes left in the stream.
                    if (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        int boltBookCount = reader.ReadInt32();
                        List<Mesh[]> single = new List<Mesh[]>();
                        for (int b = 0; b < boltBookCount; b++)
                        {
                            // Read only to keep the stream aligned. Every bolt uses the single
                            // white-textured bolt material.
                            reader.ReadInt32();   // card idx
                            int frames = reader.ReadInt32();
                            Mesh[] bookFrames = new Mesh[frames];
                            for (int f = 0; f < frames; f++)
                                bookFrames[f] = ReadMesh(reader, "GohanAuraBolt" + b + "_" + f);
                            single.Add(bookFrames);
                        }
                        boltBooks = single.ToArray();
                        // A copy, never the shared original.
                        boltMaterial = new Material(baseMat);
                        boltMaterial.name = "GohanSZAuraBolt";
                        boltMaterial.mainTexture = Texture2D.whiteTexture;
                        SetupMaterial(boltMaterial);
                        // Additive and brighter than the flames.
                        Set(boltMaterial, "_DstBlend", 1f);
                        Set(boltMaterial, "_Boost", 2.5f);
                        // Higher than the flames' 3100, so bolts are drawn after them.
                        boltMaterial.renderQueue = 3110;
                    }
                }
                Log.Info("Gohan aura: loaded " + flipbooks.Length + " flame cards");
                return true;
            }
            catch (Exception e)
            {
                // Any exception, such as a truncated file, lands here. Nulling flipbooks makes
                // this and every later call report failure.
                Log.Warning("Gohan aura failed to load: " + e.Message);
                flipbooks = null;
                return false;
            }
        }

        static Mesh ReadMesh(BinaryReader reader, string name)
        {
            // Layout: vertex count, xyz floats, then uv floats for the same count, then an index
            // count and that many triangle indices. Bounds are grown by 0.2 in size so culling
            // does not clip the edges of animated frames.
            int vertexCount = reader.ReadInt32();
            Vector3[] verts = new Vector3[vertexCount];
            for (int i = 0; i < vertexCount; i++)
                verts[i] = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            Vector2[] uvs = new Vector2[vertexCount];
            for (int i = 0; i < vertexCount; i++)
                uvs[i] = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            int triCount = reader.ReadInt32();
            int[] tris = new int[triCount];
            for (int i = 0; i < triCount; i++) tris[i] = reader.ReadInt32();
            Mesh mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
            Bounds bounds = mesh.bounds;
            bounds.Expand(0.2f);
            mesh.bounds = bounds;
            return mesh;
        }

        // The flame material: alpha blend (SrcAlpha/OneMinusSrcAlpha), no depth
        // writes (it overlaps itself), no culling so both faces show.
        static void SetupMaterial(Material m)
        {
            // Each setting applies only if the shader has that keyword or property, so one routine
            // serves whichever shader the base material uses.
            m.EnableKeyword("DISABLEREMAP");
            Set(m, "_DisableRemapOn", 1f);          // skip the texture remap
            m.DisableKeyword("VERTEXOFFSET");
            m.DisableKeyword("FRESNEL");
            Set(m, "_FresnelOn", 0f);               // no Fresnel
            Set(m, "_VertexOffsetOn", 0f);          // our meshes have no color-channel bend data
            Set(m, "_SrcBlend", 5f);                // SrcAlpha
            Set(m, "_DstBlend", 10f);               // OneMinusSrcAlpha
            Set(m, "_Cull", 0f);                    // no culling: both faces show
            Set(m, "_ZWrite", 0f);
            Set(m, "_Boost", 1.15f);
            Set(m, "_AlphaBoost", 1f);
            Set(m, "_AlphaBias", 0f);
            Set(m, "_InvFade", 2f);
            // Cloud textures are cleared so only the main texture shows.
            foreach (string cloud in new[] { "_Cloud1Tex", "_Cloud2Tex" })
                if (m.HasProperty(cloud)) m.SetTexture(cloud, null);
            if (m.HasProperty("_CutoffScroll")) m.SetVector("_CutoffScroll", Vector4.zero);
            // The base tint is white, so the alpha in the per-renderer property block alone
            // decides visibility.
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", Color.white);
            if (m.HasProperty("_Color")) m.SetColor("_Color", Color.white);
            m.renderQueue = 3100;
        }

        /// <summary>
        /// Properties the shader lacks are skipped silently instead of being written.
        /// </summary>
        static void Set(Material m, string name, float value)
        {
            if (m.HasProperty(name)) m.SetFloat(name, value);
        }

        /// <summary>
        /// Uniform value from a up to, but not including, b, since NextDouble lies in [0, 1).
        /// </summary>
        float Range(float a, float b)
        {
            return a + (float)random.NextDouble() * (b - a);
        }

        // The body's own camera (the CameraRigController targeting this body) —
        // Camera.main is just the first *MainCamera*-flagged camera found, which
        // can be a stray one; fall back to any rig's camera, then to Camera.main.
        Camera ViewCamera()
        {
            // First pass looks for the rig whose target is this body, and the second pass takes
            // any rig with a camera.
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.sceneCam && rig.target == gameObject)
                    return rig.sceneCam;
            foreach (CameraRigController rig in CameraRigController.readOnlyInstancesList)
                if (rig && rig.sceneCam)
                    return rig.sceneCam;
            return Camera.main;
        }

        /// <summary>
        /// Runs in LateUpdate, after animation, so the HEAD bone position is this frame's pose.
        /// </summary>
        void LateUpdate()
        {
            if (!body) return;
            float dt = Time.deltaTime;
            // The intro and flight hold the aura up; tension can raise it too.
            float target = (introRequests > 0 || (flight && flight.isFlying)) ? 1f : 0f;
            target = Mathf.Max(target, TensionAura());
            // Rises at 3 per second and falls at 2, so going from 0 to 1 takes about 0.33 seconds
            // and from 1 to 0 about 0.5 seconds.
            strength = Mathf.MoveTowards(strength, target, dt * (target > strength ? 3f : 2f));
            Vector3 footPos = body.footPosition;
            bool flying = flight && flight.isFlying;
            // Rides the model's HEAD->FOOT distance — tracks custom skins and
            // other models; estimated from the core without a head bone.
            float bodyHeight = headBone ? headBone.position.y - footPos.y
                                        : (body.corePosition.y - footPos.y) * 1.8f;
            // A flame swirl is as tall as the character's full stance: capture the
            // head-to-foot height while grounded and ride that — the live instant can
            // be a crouch squash, which would shrink the aura sharply over a single step.
            bool grounded = flight ? flight.netGrounded
                                   : (!body.characterMotor || body.characterMotor.isGrounded);
            // Updated only when grounded, not flying and taller than 0.8. The first sample is
            // taken directly, and later ones ease in at dt×2 per frame.
            if (!flying && bodyHeight > 0.8f && grounded)
                standHeight = standHeight <= 0f ? bodyHeight : Mathf.Lerp(standHeight, bodyHeight, Mathf.Clamp01(dt * 2f));
            // Before any grounded sample, the live height is used, floored at 0.8.
            float height = standHeight > 0f ? standHeight : Mathf.Max(0.8f, bodyHeight);
            // The center sits at foot level under the head while grounded, and under the core
            // while flying.
            Vector3 center = (headBone && !flying)
                ? new Vector3(headBone.position.x, footPos.y, headBone.position.z)
                : new Vector3(body.corePosition.x, footPos.y, body.corePosition.z);
            Camera cam = ViewCamera();
            // Horizontal direction from the center toward the camera. A camera straight overhead
            // falls back to world forward.
            Vector3 viewDir = cam ? cam.transform.position - center : -transform.forward;
            viewDir.y = 0f;
            if (viewDir.sqrMagnitude < 0.0001f) viewDir = Vector3.forward;
            viewDir.Normalize();
            // Yaw in degrees, chosen so Quaternion.Euler(0, viewAngle, 0) * forward points at the
            // camera. Offsets of ±90 therefore place flames at the sides of the view.
            float viewAngle = Mathf.Atan2(viewDir.x, viewDir.z) * Mathf.Rad2Deg;

            if (strength > 0f)
            {
                spawnDebt += SpawnRate * strength * dt;
                // Several flames can spawn in one long frame. For example, a debt of 2.3 spawns
                // two and keeps 0.3.
                while (spawnDebt >= 1f)
                {
                    spawnDebt -= 1f;
                    Spawn(viewAngle);
                }
            }
            else
            {
                // Cleared so a leftover fraction does not pop a flame the moment the aura returns.
                spawnDebt = 0f;
            }

            // Converts height to a unit scale for radius, rise and size. For example, height 1.54
            // gives scale 1 and height 3.08 gives scale 2.
            float scale = height / 1.54f;
            for (int i = 0; i < pool.Count; i++)
            {
                Flame flame = pool[i];
                if (!flame.alive) continue;
                flame.age += dt;
                // Normalized age from 0 to 1. A flame is hidden and freed once it reaches 1.
                float t = flame.age / flame.life;
                if (t >= 1f)
                {
                    flame.alive = false;
                    flame.renderer.enabled = false;
                    continue;
                }
                Mesh[] frames = flipbooks[flame.card];
                // For example, with 8 frames and t=0.5 the index is 4. The Min call guards against
                // rounding up to the frame count.
                flame.filter.sharedMesh = frames[Mathf.Min(frames.Length - 1, (int)(t * frames.Length))];
                // Placed around the center, rising over its life.
                Vector3 flat = Quaternion.Euler(0f, flame.angle, 0f) * Vector3.forward;
                // Radius and rise scale with the body, and the base height is a fraction of the
                // full height stretched by 1.2. A flame with height 1 therefore starts at 1.2
                // times body height.
                Vector3 position = center + flat * (flame.radius * scale) + Vector3.up * (flame.height * height * 1.2f + flame.rise * t * (scale));
                // Follow the camera, so the flame keeps facing it whichever way the
                // orbit has swung.
                Vector3 toCam = cam ? cam.transform.position - position : viewDir;
                toCam.y = 0f;
                if (toCam.sqrMagnitude < 0.0001f) toCam = viewDir;
                // Tilted along the outward direction by the flame's own tilt.
                Vector3 up = (Vector3.up + flat * flame.tilt).normalized;
                flame.transform.SetPositionAndRotation(position, Quaternion.LookRotation(toCam.normalized, up));
                flame.transform.localScale = Vector3.one * flame.scale * scale * (0.85f + 0.3f * t);
                // Fades in over the first 12% of life and has no fade-out. For example, t=0.06 at
                // strength 1 gives 0.325.
                float alpha = Mathf.Clamp01(t / 0.12f) * strength * Alpha;
                if (cam)   // faded out up close, where the aura gets in the way of everything
                    alpha *= Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(0.7f * scale, 1.8f * scale, Vector3.Distance(cam.transform.position, position)));
                // One block is reused: each renderer takes a copy of its values at
                // SetPropertyBlock, so the block can be rewritten for the next flame.
                block.SetColor(ColorId, new Color(1f, 1f, 1f, alpha));
                flame.renderer.SetPropertyBlock(block);
            }

            UpdateBolts(dt, center, height, scale, viewAngle);
        }

        void UpdateBolts(float dt, Vector3 center, float height, float bodyScale, float viewAngle)
        {
            // With no bolts there is no flash light either, so the whole electric layer is
            // skipped.
            if (bolts.Count == 0) return;

            // Quick bursts while the aura is strong...
            if (strength > 0.3f)
            {
                pulseTimer -= dt;
                if (pulseTimer <= 0f)
                {
                    pulseTimer = Range(0.08f, 0.22f);
                    int burst = 3 + random.Next(3);
                    for (int i = 0; i < burst; i++) SpawnBolt(viewAngle, strength);
                    flashLevel = 1f;
                    flashPower = strength;
                }
            }

            // ...plus an idle flicker driven by tension.
            float rate = PulseRate();
            // Counts down only while the rate is positive, so exhaustion pauses the timer instead
            // of resetting it.
            idleTimer -= dt * rate;
            if (rate > 0f && idleTimer <= 0f)
            {
                idleTimer = Range(IdlePulseMin, IdlePulseMax);
                // No flicker on a dead body.
                if (body.healthComponent == null || body.healthComponent.alive)
                {
                    int burst = 4 + random.Next(3);
                    for (int i = 0; i < burst; i++) SpawnBolt(viewAngle, 1f);
                    flashLevel = 1f;
                    flashPower = 1f;
                    // The flicker sound is skipped (not merely delayed) during the
                    // intro or too soon after the last one.
                    if (introRequests == 0 && Time.time - lastZap >= IdlePulseMin)
                    {
                        lastZap = Time.time;
                        PlayZap();
                    }
                }
            }

            flashLevel = Mathf.MoveTowards(flashLevel, 0f, dt * 9f);
            if (flash)
            {
                // The flash sits at 60% of body height above the center.
                flash.transform.position = center + Vector3.up * (height * 0.6f);
                flash.intensity = 4f * flashLevel * flashPower;
            }

            foreach (Bolt bolt in bolts)
            {
                if (!bolt.alive) continue;
                bolt.age += dt;
                float t = bolt.age / bolt.life;
                if (t >= 1f)
                {
                    bolt.alive = false;
                    bolt.renderer.enabled = false;
                    continue;
                }
                Mesh[] frames = boltBooks[bolt.book];
                bolt.filter.sharedMesh = frames[Mathf.Min(frames.Length - 1, (int)(t * frames.Length))];
                Vector3 flat = Quaternion.Euler(0f, bolt.angle, 0f) * Vector3.forward;
                Vector3 position = center + flat * (bolt.radius * bodyScale) + Vector3.up * (bolt.height * height);
                bolt.transform.SetPositionAndRotation(position, bolt.spin);
                bolt.transform.localScale = Vector3.one * (bolt.size * bodyScale);
                Color c = BoltColor;
                // Full alpha for the first 70% of life, then a linear fade to 0. For example,
                // t=0.85 gives half power.
                c.a = bolt.power * (t < 0.7f ? 1f : (1f - t) / 0.3f);
                block.SetColor(ColorId, c);
                bolt.renderer.SetPropertyBlock(block);
            }
        }

        /// <summary>
        /// The first call tries each name and caches the first one whose play id is nonzero. If
        /// none plays, or playing throws, -2 disables sound for every aura.
        /// </summary>
        void PlayZap()
        {
            if (zapSound == -2) return;
            try
            {
                if (zapSound >= 0)
                {
                    Util.PlaySound(ZapSounds[zapSound], gameObject);
                    return;
                }
                for (int i = 0; i < ZapSounds.Length; i++)
                {
                    if (Util.PlaySound(ZapSounds[i], gameObject) != 0u)
                    {
                        zapSound = i;
                        UnityEngine.Debug.Log("[GohanAura] electric pulse sound: " + ZapSounds[i]);
                        return;
                    }
                }
                UnityEngine.Debug.LogWarning("[GohanAura] no electric pulse sound found");
                zapSound = -2;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogWarning("[GohanAura] pulse sound failed: " + e.Message);
                zapSound = -2;
            }
        }

        /// <summary>
        /// Takes the first free bolt. When all are alive, the bolt is dropped.
        /// </summary>
        void SpawnBolt(float viewAngle, float power)
        {
            Bolt bolt = null;
            foreach (Bolt candidate in bolts)
                if (!candidate.alive) { bolt = candidate; break; }
            if (bolt == null) return;
            bolt.book = random.Next(boltBooks.Length);
            bolt.power = power;
            bolt.alive = true;
            bolt.renderer.enabled = true;
            bolt.age = 0f;
            bolt.life = Range(0.16f, 0.3f);
            // Mostly to the sides as seen from the camera; some behind.
            float side = random.NextDouble() < 0.5 ? 1f : -1f;
            // 70% of bolts land at a side ±40° around ±90°, and the rest land behind the body
            // ±70°.
            bolt.angle = random.NextDouble() < 0.7
                ? viewAngle + side * 90f + Range(-40f, 40f)
                : viewAngle + 180f + Range(-70f, 70f);
            bolt.height = Range(0.05f, 1.15f);
            bolt.radius = Range(0.15f, 0.4f);
            bolt.size = Range(0.45f, 0.9f);
            // Random orientation per bolt: the strips are on random planes.
            bolt.spin = Quaternion.Euler(Range(0f, 360f), Range(0f, 360f), Range(0f, 360f));
        }

        /// <summary>
        /// Takes the first free flame. When all are alive, the spawn is dropped, though the debt
        /// was already paid.
        /// </summary>
        void Spawn(float viewAngle)
        {
            Flame flame = null;
            foreach (Flame f in pool)
            {
                if (!f.alive) { flame = f; break; }
            }
            if (flame == null) return;

            flame.card = random.Next(flipbooks.Length);
            // The material must follow the card, since flipbooks and materials share indices.
            flame.renderer.sharedMaterial = materials[flame.card];
            flame.alive = true;
            flame.renderer.enabled = true;
            flame.age = 0f;
            flame.life = Range(0.32f, 0.5f);
            // Mostly to the sides as seen from the camera; some behind.
            float side = random.NextDouble() < 0.5 ? 1f : -1f;
            flame.angle = random.NextDouble() < 0.75
                ? viewAngle + side * 90f + Range(-35f, 35f)
                : viewAngle + 180f + Range(-60f, 60f);
            // The exponent skews heights slightly upward. For example, a draw of 0.5 becomes about
            // 0.555.
            float t = Mathf.Pow((float)random.NextDouble(), 0.85f);
            flame.height = t - 0.08f;                       // a little below the feet too
            // The sine argument reaches 0.5 at t≈0.44, where the radius peaks at 0.36. At t=0 the
            // sine is about 0.31, giving a radius of about 0.263 before the random factor.
            flame.radius = Mathf.Lerp(0.22f, 0.36f, Mathf.Sin(Mathf.PI * Mathf.Clamp01(t * 0.9f + 0.1f)))
                         * Range(0.85f, 1.15f);             // widest around mid-height
            // Low flames are bigger: the height factor runs from 1.15 at t=0 down to 0.8 at t=1.
            flame.scale = FlameScale * Range(0.8f, 1.2f) * Mathf.Lerp(1.15f, 0.8f, t);
            flame.rise = Range(0.35f, 0.7f);
            // Leaning outward; the highest flames lean back inward.
            flame.tilt = Range(0.1f, 0.4f) * (t > 0.85f ? -0.6f : 1f);
        }

        /// <summary>
        /// Destroys each pooled flame and bolt object along with the component.
        /// </summary>
        void OnDestroy()
        {
            foreach (Flame flame in pool)
                if (flame.transform) Destroy(flame.transform.gameObject);
            foreach (Bolt bolt in bolts)
                if (bolt.transform) Destroy(bolt.transform.gameObject);
        }

        /// <summary>
        /// One pooled flame. Angle is yaw in degrees, height is a fraction of body height, and
        /// radius and rise are in body-scale units.
        /// </summary>
        class Flame
        {
            public Transform transform;
            public MeshFilter filter;
            public MeshRenderer renderer;
            public int card;
            public bool alive;
            public float age, life, angle, height, radius, scale, rise, tilt;
        }

        /// <summary>
        /// One pooled bolt. Its rotation is fixed at spawn, and power scales its alpha.
        /// </summary>
        class Bolt
        {
            public Transform transform;
            public MeshFilter filter;
            public MeshRenderer renderer;
            public int book;
            public bool alive;
            public float age, life, angle, height, radius, size, power;
            public Quaternion spin;
        }
    }
}
