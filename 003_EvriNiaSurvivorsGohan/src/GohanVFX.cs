using UnityEngine;
using UnityEngine.Networking;
using EvriNia.Modules;
using R2API;
using RoR2;

namespace EvriNia.Survivors.Gohan
{
    // every ki effect on gohan is a recoloured copy of a vanilla effect. a recolored effect is a
    // deep copy of the source's material, so the vanilla assets are never touched
    public static class GohanVFX
    {
        // the ki palette: a violet band from deep through mid to a pale violet core
        public static readonly Color deep = new Color(0.22f, 0.06f, 0.5f);
        public static readonly Color mid = new Color(0.62f, 0.38f, 1f);
        public static readonly Color bright = new Color(0.95f, 0.92f, 1f);

        private static Texture2D remapTexture;

        // copies a vanilla effect prefab under a new name, remapping its brightness ladder
        // into the ki palette. registerEffect also gets it into the effect catalog
        public static GameObject Recolor(GameObject source, string newName, bool registerEffect, float lightIntensity = 1f)
        {
            if (!source)
            {
                Log.Error("Can't make " + newName + ": the source effect didn't load.");
                return null;
            }

            // false keeps the clone out of network registration.
            GameObject clone = PrefabAPI.InstantiateClone(source, newName, false);

            foreach (Renderer renderer in clone.GetComponentsInChildren<Renderer>(true))
            {
                // sharedMaterials hands back a copy of the array, so the edited array must be
                // written back below or nothing changes.
                Material[] materials = renderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    // empty slots stay empty.
                    if (!materials[i])
                    {
                        continue;
                    }
                    // each call copies every material, so two recolours of the same source never
                    // share materials and the vanilla one is left as it was.
                    Material recolored = new Material(materials[i]);
                    recolored.name = materials[i].name + "_GohanKi";
                    RecolorMaterial(recolored);
                    materials[i] = recolored;
                }
                renderer.sharedMaterials = materials;

                // trail and line vertex colours are separate from the material, so their gradients
                // get the same remap.
                if (renderer is TrailRenderer trail)
                {
                    trail.colorGradient = Map(trail.colorGradient);
                }
                if (renderer is LineRenderer line)
                {
                    line.colorGradient = Map(line.colorGradient);
                }
            }

            foreach (ParticleSystem particles in clone.GetComponentsInChildren<ParticleSystem>(true))
            {
                // particle modules are handles onto the system, so setting their fields writes
                // straight through without reassigning.
                ParticleSystem.MainModule main = particles.main;
                main.startColor = Map(main.startColor);
                ParticleSystem.ColorOverLifetimeModule overLifetime = particles.colorOverLifetime;
                // disabled modules are skipped, so turning one on later would show its vanilla
                // colours.
                if (overLifetime.enabled)
                {
                    overLifetime.color = Map(overLifetime.color);
                }
                ParticleSystem.TrailModule trails = particles.trails;
                if (trails.enabled)
                {
                    trails.colorOverLifetime = Map(trails.colorOverLifetime);
                }
            }

            foreach (Light light in clone.GetComponentsInChildren<Light>(true))
            {
                // lights take the palette's mid colour outright instead of a remap, and the
                // default multiplier of 1 keeps the source intensity.
                light.color = mid;
                light.intensity *= lightIntensity;
            }

            if (registerEffect)
            {
                // the effect def is built from the clone, which gets an EffectComponent first if
                // the source had none.
                if (!clone.GetComponent<EffectComponent>())
                {
                    clone.AddComponent<EffectComponent>();
                }
                Modules.Content.CreateAndAddEffectDef(clone);
            }

            return clone;
        }

        private static void RecolorMaterial(Material material)
        {
            // materials that sample a remap texture get the ki ramp
            if (material.HasProperty("_RemapTex"))
            {
                // every remapped material shares the one cached ramp texture.
                material.SetTexture("_RemapTex", RemapTexture());
            }
            // the flat colors go the same way, so materials without the remap still move
            foreach (string property in new string[] { "_TintColor", "_Color", "_EmissionColor", "_EmColor" })
            {
                if (material.HasProperty(property))
                {
                    material.SetColor(property, Map(material.GetColor(property)));
                }
            }
        }

        /// <summary>
        /// only brightness survives and hue is dropped. Pure red (1, 0, 0) has luminance 0.3, which
        /// lands 0.6 of the way from deep to mid.
        /// </summary>
        public static Color Map(Color color)
        {
            // HDR intensity rides on max channel;
            // the ramp below stops at 1, so strip it out and put it back after
            float intensity = Mathf.Max(color.r, Mathf.Max(color.g, color.b));
            float luminance = 0.3f * color.r + 0.59f * color.g + 0.11f * color.b;
            if (intensity > 1f)
            {
                // e.g. (2, 1, 0) has intensity 2 and luminance 1.19 / 2 = 0.595. That maps 0.19 of
                // the way from mid to bright, then gets scaled back up by 2.
                luminance /= intensity;
            }
            luminance = Mathf.Clamp01(luminance);

            // two-stop ramp: deep to mid, then mid to bright
            Color mapped = luminance < 0.5f
                ? Color.Lerp(deep, mid, luminance * 2f)
                : Color.Lerp(mid, bright, (luminance - 0.5f) * 2f);

            if (intensity > 1f)
            {
                mapped *= intensity;
            }
            // scaling by intensity also scaled alpha, so the source alpha is put back.
            mapped.a = color.a;
            return mapped;
        }

        private static Gradient Map(Gradient gradient)
        {
            if (gradient == null)
            {
                return null;
            }
            // colorKeys returns a copy, so a new gradient is built. Alpha keys carry over
            // untouched, and a null gradient passes through.
            GradientColorKey[] keys = gradient.colorKeys;
            for (int i = 0; i < keys.Length; i++)
            {
                keys[i].color = Map(keys[i].color);
            }
            Gradient recolored = new Gradient { mode = gradient.mode };
            recolored.SetKeys(keys, gradient.alphaKeys);
            return recolored;
        }

        private static ParticleSystem.MinMaxGradient Map(ParticleSystem.MinMaxGradient value)
        {
            switch (value.mode)
            {
                case ParticleSystemGradientMode.Color:
                    return new ParticleSystem.MinMaxGradient(Map(value.color));
                case ParticleSystemGradientMode.TwoColors:
                    return new ParticleSystem.MinMaxGradient(Map(value.colorMin), Map(value.colorMax));
                case ParticleSystemGradientMode.Gradient:
                    return new ParticleSystem.MinMaxGradient(Map(value.gradient));
                case ParticleSystemGradientMode.TwoGradients:
                    return new ParticleSystem.MinMaxGradient(Map(value.gradientMin), Map(value.gradientMax));
                case ParticleSystemGradientMode.RandomColor:
                {
                    // this constructor sets the mode to Gradient, so it's set back to RandomColor,
                    // which picks colours from that gradient.
                    ParticleSystem.MinMaxGradient random = new ParticleSystem.MinMaxGradient(Map(value.gradient));
                    random.mode = ParticleSystemGradientMode.RandomColor;
                    return random;
                }
                // any other mode is returned unchanged.
                default:
                    return value;
            }
        }

        // a 256x8 strip with a two-stop ramp split at 0.55, with an alpha ramp across it,
        // for the vanilla materials that sample a remap texture at grayscale positions
        private static Texture2D RemapTexture()
        {
            // built once on first use and kept from then on.
            if (remapTexture)
            {
                return remapTexture;
            }
            remapTexture = new Texture2D(256, 8, TextureFormat.RGBA32, false)
            {
                name = "texGohanKiRemap",
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };
            Color[] pixels = new Color[256 * 8];
            for (int x = 0; x < 256; x++)
            {
                // x = 255 gives t = 1 exactly, so the last column is bright.
                float t = x / 255f;
                Color c = t < 0.55f
                    ? Color.Lerp(deep, mid, t / 0.55f)
                    : Color.Lerp(mid, bright, (t - 0.55f) / 0.45f);
                // alpha climbs from 0 at x = 0 to 1 at t = 0.3 (about x = 77) and stays 1 after.
                c.a = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(t / 0.3f));
                for (int y = 0; y < 8; y++)
                {
                    // all 8 rows are the same, so the strip only varies along x.
                    pixels[y * 256 + x] = c;
                }
            }
            remapTexture.SetPixels(pixels);
            // false skips mipmaps. true drops the CPU copy, so the texture can't be read or
            // rewritten after this.
            remapTexture.Apply(false, true);
            return remapTexture;
        }
    }
}
