/*
 * Plays a one-shot burst on entry: a lightning impact at the body core, ten randomized bolts
 * fanning out from it, a shockwave, an aura boost and a camera shake, then returns to the main
 * state after 0.6 seconds. The effects run on every machine that enters the state, but only the
 * server starts the unleash on the tension component and only the authority ends the state.
 */
using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // A burst of lightning off him, a shockwave and an aura boost.
    public class BeastUnleash : BaseState
    {
        const float duration = 0.6f;

        public override void OnEnter()
        {
            base.OnEnter();
            var at = characterBody.corePosition;
            GohanLightningImpact.Create(at, 3.2f, Vector3.zero);
            for (int i = 0; i < 10; i++)
            {
                Vector3 dir = Random.onUnitSphere;
                // Folding y to its absolute value keeps every bolt direction in the upper
                // hemisphere.
                dir.y = Mathf.Abs(dir.y);
                // Each bolt ends 4 to 8 units from the core, and the last argument alternates
                // between true and false by index parity.
                GohanLightning.Spawn(at, at + dir * Random.Range(4f, 8f), 0.07f, Random.Range(0.25f, 0.4f),
                    2, 0.2f, i % 2 == 0);
            }
            GohanSZShockwave.Create(at, 9f);
            var aura = GohanSZAura.For(characterBody);
            if (aura) aura.Boost(1.2f);
            SZUnleash();

            var wave = new Wave { amplitude = 6f, frequency = 24f, cycleOffset = 0f };
            ShakeEmitter.CreateSimpleShakeEmitter(at, wave, duration, 35f, true);

            if (NetworkServer.active)
            {
                var tension = characterBody.GetComponent<GohanTension>();
                if (tension) tension.BeginUnleash();
            }
        }

        // SZMod coupling point
        [MethodImpl(MethodImplOptions.NoInlining)]
        void SZUnleash()
        {
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // At Death priority, only a death-level interrupt can cut the burst short.
            return InterruptPriority.Death;
        }
    }
}
