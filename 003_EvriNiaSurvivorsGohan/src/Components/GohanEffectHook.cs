using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// Rides a spawned effect and plays the custom visual for its kind, reading
    /// the effect's data on the first frame it is available.
    /// </summary>
    public class GohanEffectHook : MonoBehaviour
    {
        /// <summary>
        /// Each value maps to one branch of the switch in Update.
        /// </summary>
        public enum Kind
        {
            /// <summary>
            /// Spiral beam from the effect's start to its origin.
            /// </summary>
            SpiralBeam,
            /// <summary>Shockwave at the effect's origin, its radius taken from the effect scale.</summary>
            Shockwave,
            /// <summary>Bolt burst at the effect's origin, facing along its rotation.</summary>
            LightningImpact,
            /// <summary>Lightning arc from the effect's start to its origin.</summary>
            LightningArc,
            /// <summary>Beam line — fires a chain of <see cref="GohanSZBoltBurst"/>s.</summary>
            BoltLine,
            /// <summary>Jet Kick's launch burst.</summary>
            KickLaunch,
            /// <summary>Jet Kick detonation at the struck point.</summary>
            KickImpact,
            /// <summary>Beam Cannon / Super Kamehameha beam, chosen by the effect scale.</summary>
            BeamFire,
            /// <summary>Dragon Fist's hit.</summary>
            PunchImpact,
            /// <summary>Dragon Fist's finisher hit.</summary>
            PunchFinisher,
            /// <summary>Masenko — the beam line.</summary>
            RayFire,
            /// <summary>Masenko — the blast at the end of the beam.</summary>
            RayBlast,
        }

        public Kind kind;

        // The effect data is not available yet in OnEnable; it is read on the
        // first frame the component is live.
        private bool pending;

        /// <summary>
        /// Re-armed on every enable, so the visual plays once per enable rather than once per
        /// component lifetime.
        /// </summary>
        private void OnEnable()
        {
            this.pending = true;
        }

        private void Update()
        {
            if (!this.pending)
                return;
            var effect = this.GetComponent<EffectComponent>();
            // Until the EffectComponent and its data exist, this stays pending and retries next
            // frame. If they never appear, nothing plays.
            if (!effect || effect.effectData == null)
                return;
            // Cleared before dispatch, so later frames that still see the data do not play the
            // visual again.
            this.pending = false;
            var data = effect.effectData;
            switch (this.kind)
            {
                case Kind.SpiralBeam:
                    GohanSpiralBeam.Create(data.start, data.origin);
                    break;
                case Kind.Shockwave:
                {
                    // The scale carries the wave's radius.
                    float radius = data.scale > 0.1f ? data.scale : 6f;
                    if (GohanSZAura.EnsureLoaded())
                    {
                        // The shockwave is drawn 1.4 times wider than the radius: a scale of 5
                        // gives 7.
                        GohanSZShockwave.Create(data.origin + Vector3.up * 0.2f, radius * 1.4f);
                    }
                    else
                    {
                        // Used when the aura assets fail to load. The flash is 0.32 of the radius,
                        // clamped to 1.5–3.5, so a 6 m radius gives 1.92.
                        GohanLightningImpact.Create(
                            data.origin + Vector3.up * 0.5f,
                            Mathf.Clamp(radius * 0.32f, 1.5f, 3.5f),
                            Vector3.zero);
                        const int boltCount = 6;
                        for (int i = 0; i < boltCount; i++)
                        {
                            var dir = Random.onUnitSphere;
                            // Downward directions are folded up and flattened, so bolts spread
                            // along the ground instead of into it.
                            dir.y = Mathf.Abs(dir.y) * 0.4f;
                            var from = data.origin + Vector3.up * 0.3f;
                            GohanLightning.Spawn(
                                from,
                                from + dir.normalized * radius * Random.Range(0.6f, 1f),
                                width: 0.06f,
                                lifetime: Random.Range(0.2f, 0.32f),
                                forks: 2,
                                jitter: 0.18f,
                                white: i % 2 == 0);
                        }
                    }
                    break;
                }
                case Kind.LightningImpact:
                {
                    // The burst scales with the effect's scale.
                    float scale = data.scale > 0.1f ? Mathf.Clamp(data.scale, 0.6f, 3f) : 1f;
                    var forward = data.rotation * Vector3.forward;
                    GohanSZBoltBurst.Create(data.origin, forward, scale, count: 6);
                    break;
                }
                case Kind.LightningArc:
                    GohanLightningArc.Create(data.start, data.origin, width: 0.06f);
                    break;
                case Kind.BoltLine:
                {
                    // Scatter bursts along the line from start to origin.
                    var delta = data.origin - data.start;
                    float length = delta.magnitude;
                    // Lines of 0.5 m or shorter draw nothing, which also keeps the division by
                    // length nonzero.
                    if (length > 0.5f)
                    {
                        var forward = delta / length;
                        // The scale carries the charge here, clamped to 0–1.
                        float charge = Mathf.Clamp01(data.scale);
                        // About one burst per 2.2 m, clamped to 3–22. An 11 m line gives 5 bursts.
                        int boltCount = Mathf.Clamp(Mathf.RoundToInt(length / 2.2f), 3, 22);
                        for (int i = 0; i < boltCount; i++)
                        {
                            // Each burst lands at a random point inside its own 1/boltCount slice,
                            // so the bursts cover the whole line without bunching.
                            float along = (i + Random.value) / boltCount * length;
                            // Burst size runs from 0.9 to 1.8 with charge. A charge above 0.5 adds
                            // a third bolt per burst.
                            GohanSZBoltBurst.Create(
                                data.start + forward * along + Random.insideUnitSphere * 0.4f,
                                Random.onUnitSphere,
                                0.9f + 0.9f * charge,
                                count: 2 + (charge > 0.5f ? 1 : 0));
                        }
                    }
                    break;
                }
                case Kind.KickLaunch:
                    GohanKickFX.Launch(data.origin, data.rotation * Vector3.forward, data.rootObject);
                    break;
                case Kind.PunchImpact:
                case Kind.PunchFinisher:
                    GohanKickFX.PunchHit(
                        data.origin,
                        data.rotation * Vector3.forward,
                        this.kind == Kind.PunchFinisher);
                    break;
                case Kind.RayFire:
                    GohanBeamFX.FireRay(data.start, data.origin, data.rootObject, data.scale);
                    break;
                case Kind.RayBlast:
                    // A scale of 0.1 or less gives a 12 m blast.
                    GohanBeamFX.RayExplosion(data.origin, data.scale > 0.1f ? data.scale : 12f);
                    break;
                case Kind.KickImpact:
                    GohanKickFX.Impact(
                        data.origin,
                        data.rotation * Vector3.forward,
                        data.scale > 0.1f ? data.scale : 1f);
                    break;
                case Kind.BeamFire:
                {
                    // The scale encodes both the beam kind and its charge. At 8.5 and up it
                    // selects FireSuper, with the boolean argument set from 10.5 up.
                    if (data.scale >= 8.5f)
                    {
                        GohanBeamFX.FireSuper(
                            data.start,
                            data.origin,
                            data.scale >= 10.5f,
                            data.rootObject,
                            3.35f,
                            0.6f);
                    }
                    else
                    {
                        // Below 8.5, a scale of 1.5 or more marks the extended beam, whose charge
                        // is scale − 2. So 2.6 gives charge 0.6, any scale from 1.5 to 2 gives 0,
                        // and 0.4 gives a plain beam at 0.4.
                        bool extended = data.scale >= 1.5f;
                        float charge = Mathf.Clamp01(extended ? data.scale - 2f : data.scale);
                        GohanBeamFX.Fire(data.start, data.origin, charge, extended, data.rootObject);
                    }
                    break;
                }
            }
        }
    }
}
