/*
 * builds every ki effect prefab at load and keeps each one in a static field for the skill states
 * to spawn. most come one of two ways: GohanVFX.Recolor copies a vanilla effect into the ki
 * palette, and MakeHookEffect builds an effect with nothing visible whose only job is to carry a
 * GohanEffectHook of a given kind. Init needs VanillaAssets to have loaded its sources first,
 * since a missing source leaves the matching field null. the line material search runs last
 * because it reads from effects built earlier in Init.
 */
using EvriNia.Modules;
using EvriNia.Survivors.Gohan.Components;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan
{
    // the ki effects. vanilla effects are copied and recoloured into the ki palette, and
    // hook effects relay their viz event into GohanEffectHook on every client
    public static class GohanAssets
    {
        /// <summary>
        /// these stay null until Init runs, and a recoloured one stays null for good if its vanilla
        /// source failed to load.
        /// </summary>
        public static GameObject swingEffect;
        public static GameObject hitEffect;
        public static GameObject kiMuzzleEffect;
        public static GameObject beamTracer;
        public static GameObject beamSpiralTracer;
        public static GameObject beamHitEffect;
        public static GameObject beamChargeEffect;
        public static GameObject rushBurstEffect;
        public static GameObject guardEffect;
        public static GameObject lightningArcEffect;
        public static GameObject boltLineEffect;
        public static GameObject kickLaunchEffect;
        public static GameObject kickImpactEffect;
        public static GameObject beamFireEffect;
        public static GameObject punchHitEffect;
        public static GameObject punchFinisherEffect;
        public static GameObject rayFireEffect;
        public static GameObject rayBlastEffect;

        public static GameObject masenkoProjectile;
        public static GameObject masenkoChargeEffect;
        public static GameObject masenkoMuzzleEffect;

        public static void Init(AssetBundle assetBundle)
        {
            // swingEffect and beamChargeEffect pass false, so they are not put in the effect
            // catalog. the last argument scales each light's intensity, so 2f doubles the charge's
            // lights.
            swingEffect = GohanVFX.Recolor(VanillaAssets.punchSwing, "GohanPunchSwing", false);
            // the lifetime is the DestroyOnTimer duration in seconds, so this 0.6f hit effect
            // removes itself 0.6 s after it spawns.
            hitEffect = MakeHookEffect("GohanLightningHit", GohanEffectHook.Kind.LightningImpact, 0.6f);
            beamTracer = GohanVFX.Recolor(VanillaAssets.beamTracer, "GohanBeamTracer", true, 1.5f);
            beamSpiralTracer = GohanVFX.Recolor(VanillaAssets.tracer, "GohanBeamSpiralTracer", true);
            beamHitEffect = GohanVFX.Recolor(VanillaAssets.beamImpact, "GohanBeamImpact", true);
            beamChargeEffect = GohanVFX.Recolor(VanillaAssets.beamCharge, "GohanBeamCharge", false, 2f);
            kiMuzzleEffect = GohanVFX.Recolor(VanillaAssets.masenkoMuzzle, "GohanKiMuzzle", true);
            rushBurstEffect = MakeHookEffect("GohanKiBurst", GohanEffectHook.Kind.Shockwave, 1f);
            lightningArcEffect = MakeHookEffect("GohanLightningArc", GohanEffectHook.Kind.LightningArc, 0.8f);
            boltLineEffect = MakeHookEffect("GohanSZBoltLine", GohanEffectHook.Kind.BoltLine, 0.8f);
            kickLaunchEffect = MakeHookEffect("GohanKickLaunch", GohanEffectHook.Kind.KickLaunch, 0.6f);
            kickImpactEffect = MakeHookEffect("GohanKickImpact", GohanEffectHook.Kind.KickImpact, 0.6f);
            beamFireEffect = MakeHookEffect("GohanBeamFire", GohanEffectHook.Kind.BeamFire, 1.5f);
            punchHitEffect = MakeHookEffect("GohanPunchHit", GohanEffectHook.Kind.PunchImpact, 0.5f);
            punchFinisherEffect = MakeHookEffect("GohanPunchFinisher", GohanEffectHook.Kind.PunchFinisher, 0.6f);
            rayFireEffect = MakeHookEffect("GohanRayFire", GohanEffectHook.Kind.RayFire, 1f);
            rayBlastEffect = MakeHookEffect("GohanRayBlast", GohanEffectHook.Kind.RayBlast, 1f);
            // the guard flash falls back to the vanilla punch impact when no guard flash asset was
            // loaded.
            guardEffect = GohanVFX.Recolor(VanillaAssets.guardFlash != null
                ? VanillaAssets.guardFlash : VanillaAssets.punchImpact, "GohanGuardFlash", true, 1.5f);
            // this has to come after the assignments above, since FindLineMaterial reads
            // beamSpiralTracer, beamTracer, swingEffect, hitEffect and rushBurstEffect.
            GohanKiDraw.lineMaterial = FindLineMaterial();

            // Recolor returns null when its source didn't load, so the hook is only added when the
            // tracer exists. it goes on the prefab itself, so every tracer spawned from it carries
            // a SpiralBeam hook.
            if (beamTracer)
            {
                beamTracer.AddComponent<GohanEffectHook>().kind = GohanEffectHook.Kind.SpiralBeam;
            }

            // the masenko fields point at the same prefabs as the ki muzzle and beam charge, not
            // at copies.
            masenkoMuzzleEffect = kiMuzzleEffect;
            masenkoChargeEffect = beamChargeEffect;
        }

        // a ki effect that does nothing visible, just relays its viz event into code on every client
        private static GameObject MakeHookEffect(string name, GohanEffectHook.Kind kind, float lifetime)
        {
            // the bare object is only a template: it is cloned into a prefab and then destroyed,
            // so only the clone is kept and registered.
            GameObject effect = new GameObject(name);
            effect.AddComponent<EffectComponent>();
            VFXAttributes attributes = effect.AddComponent<VFXAttributes>();
            attributes.vfxPriority = VFXAttributes.VFXPriority.Always;
            attributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
            DestroyOnTimer timer = effect.AddComponent<DestroyOnTimer>();
            timer.duration = lifetime;
            effect.AddComponent<GohanEffectHook>().kind = kind;

            GameObject clone = PrefabAPI.InstantiateClone(effect, name, false);
            Object.Destroy(effect);
            Modules.Content.CreateAndAddEffectDef(clone);
            return clone;
        }

        private static Material FindLineMaterial()
        {
            // the recoloured effects carry the ki line or particle material, so drawn segments
            // match the other effects
            foreach (GameObject candidate in new GameObject[] { beamSpiralTracer, beamTracer, swingEffect })
            {
                if (!candidate)
                {
                    continue;
                }
                // line renderers are searched before particle renderers, and the first non-null
                // sharedMaterial wins. it is the recoloured copy Recolor made, so GohanKiDraw
                // shares one material object with that effect.
                LineRenderer line = candidate.GetComponentInChildren<LineRenderer>(true);
                if (line && line.sharedMaterial)
                {
                    return line.sharedMaterial;
                }
            }
            foreach (GameObject candidate in new GameObject[] { hitEffect, rushBurstEffect })
            {
                if (!candidate)
                {
                    continue;
                }
                ParticleSystemRenderer particles = candidate.GetComponentInChildren<ParticleSystemRenderer>(true);
                if (particles && particles.sharedMaterial)
                {
                    return particles.sharedMaterial;
                }
            }
            Shader fallback = Shader.Find("Sprites/Default");
            Log.Warning("No ki line material found; using " + (fallback ? fallback.name : "none"));
            return fallback ? new Material(fallback) : null;
        }
    }
}
