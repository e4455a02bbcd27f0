/*
 * Holds a charge that the player releases to throw the masenko. Entry starts the throw animation
 * and the charge sound, and spawns an optional effect that is kept on the hand every frame and
 * destroyed on exit. Each fixed tick recomputes the charge level. On the authority, a release
 * after the minimum time, or reaching the maximum, hands off to FireMasenko with that level.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // Hold to build the charge (the rolled out palm glow), release to fire.
    public class ChargeMasenko : BaseSkillState
    {
        public static float minDuration = 0.15f;
        public static float maxDuration = 1.2f;

        float charge01;
        GameObject chargeEffect;
        Transform muzzle;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", maxDuration, 0.1f);
            Util.PlaySound("Play_mage_R_charge", gameObject);

            muzzle = FindModelChild("MuzzleHand");
            if (GohanAssets.masenkoChargeEffect)
            {
                Vector3 pos = muzzle ? muzzle.position : transform.position;
                chargeEffect = Object.Instantiate(GohanAssets.masenkoChargeEffect, pos, Quaternion.identity);
            }
        }

        public override void Update()
        {
            base.Update();
            if (chargeEffect && muzzle) chargeEffect.transform.position = muzzle.position;
        }

        public override void OnExit()
        {
            if (chargeEffect) Destroy(chargeEffect);
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Charge stays 0 until minDuration, then rises linearly to 1 at maxDuration; at 0.675
            // s it is (0.675 - 0.15) / 1.05 = 0.5. The 0.01 floor avoids a division by zero if the
            // two durations meet.
            charge01 = Mathf.Clamp01((fixedAge - minDuration) / Mathf.Max(0.01f, maxDuration - minDuration));

            if (!isAuthority) return;
            // Letting go of skill2 before minDuration does not fire; the state keeps waiting until
            // the minimum has passed.
            bool released  = inputBank && !inputBank.skill2.down && fixedAge >= minDuration;
            bool maxed     = fixedAge >= maxDuration;
            if (released || maxed)
            {
                // Hitting the cap always sends a full charge of 1.
                outer.SetNextState(new FireMasenko { charge01 = Mathf.Clamp01(maxed ? 1f : charge01) });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
