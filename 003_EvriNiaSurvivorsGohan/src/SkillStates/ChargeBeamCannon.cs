using EntityStates;
using EvriNia.Survivors.Gohan.Components;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // Plant, charge for the full duration, then release into the beam.
    public class ChargeBeamCannon : BaseSkillState
    {
        /// <summary>
        /// This is static, so a change applies to every later charge. OnEnter copies it into
        /// duration, so a charge already running keeps its length.
        /// </summary>
        public static float chargeDuration = 2.3f;

        // how long the pose takes to settle before the charge really starts building
        const float PoseTime = 1f;

        float duration;
        bool fired;
        bool fullyCharged;
        BeamCharge chargeGlow;
        GohanProceduralMotion motion;
        Transform muzzle;
        Light chargeLight;
        float crackleTimer;
        float handBurstTimer;
        GohanSZAura aura;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = chargeDuration;

            // Plays on the FullBody layer one-shot; the shot switches to BeamFire for the release.
            PlayCrossfade("FullBody, Override", "BeamCharge", "BeamCharge.playbackRate", 1f, 0.15f);
            // aim mode holds for the whole clip; the release takes over the pose
            StartAimMode(duration + 1f, false);

            if (characterMotor)
            {
                // Walk speed drops to 30% while planted. OnExit sets it back to 1.
                characterMotor.walkSpeedPenaltyCoefficient = 0.3f;
            }

            var modelTransform = GetModelTransform();
            motion = modelTransform ? modelTransform.GetComponent<GohanProceduralMotion>() : null;
            if (motion) motion.StartBeamCharge(GetAimRay().direction);

            // The buff is added on the server only, and OnExit removes it under the same server
            // check.
            if (NetworkServer.active && GohanBuffs.beamChargeBuff)
            {
                characterBody.AddBuff(GohanBuffs.beamChargeBuff);
            }

            // the charge visibly builds in the hand
            muzzle = FindModelChild("MuzzleHand");
            chargeGlow = GohanBeamFX.BeginCharge(muzzle, transform.position);

            // a light source that follows the build up
            var lightObj = new GameObject("GohanChargeLight");
            lightObj.transform.position = muzzle ? muzzle.position : transform.position;
            chargeLight = lightObj.AddComponent<Light>();
            chargeLight.type = LightType.Point;
            chargeLight.color = GohanBeamFX.Electric;
            chargeLight.range = 4f;
            chargeLight.intensity = 0f;

            aura = GohanSZAura.For(characterBody);
            if (aura) aura.SetIntro(true);
        }

        public override void Update()
        {
            base.Update();

            Vector3 handPos = muzzle ? muzzle.position : characterBody.corePosition;
            // the charge clip is allowed to read for PoseTime before the bright level ramps,
            // then it builds over the rest of the clip
            float posePhase = Mathf.Clamp01(age / PoseTime);
            // This reaches 1 at 2.3 s. At 1.15 s it is 0.5, and SmoothStep keeps it at 0.5 there
            // while easing both ends.
            float normalizedCharge = Mathf.Clamp01(age / duration);
            float intoCharge = Mathf.SmoothStep(0f, 1f, normalizedCharge);

            // The Max lets the pose lead early on. At age 0.5 the pose term is 0.225 while the
            // smoothed charge is about 0.12, and the charge curve takes over later.
            if (chargeGlow) chargeGlow.SetLevel(Mathf.Max(posePhase * 0.45f, intoCharge));

            if (motion) motion.SetBeamCharge(Mathf.Max(posePhase * 0.3f, intoCharge), GetAimRay().direction);

            if (chargeLight) {
                chargeLight.transform.position = handPos;
                // the core breathing under a flicker: steady at first, then twitching
                chargeLight.intensity = Mathf.Lerp(0.5f, 8f, posePhase) + intoCharge * 10f
                    + Mathf.Sin(age * 40f) * (0.6f + intoCharge);
                chargeLight.range = Mathf.Lerp(3f, 9f, posePhase) + intoCharge * 8f;
                chargeLight.color = Color.Lerp(GohanBeamFX.Electric, Color.white, intoCharge * 0.5f);
            }

            // arcs climbing into the hands the longer the charge runs
            crackleTimer -= Time.deltaTime;
            // This is a while, not an if, so a long frame spawns every arc it owes and the rate
            // does not depend on frame rate. At full charge the gap is 0.02 s, so a 0.1 s frame
            // spawns five arcs.
            while (crackleTimer <= 0f)
            {
                crackleTimer += Mathf.Lerp(0.11f, 0.02f, intoCharge);
                Vector3 dir = Random.onUnitSphere;
                // Before normalizing, y runs from -0.25 to 0.55, so most arcs start above the core
                // and a few start below it.
                dir.y = Mathf.Abs(dir.y) * 0.8f - 0.25f;
                GohanSZConverge.Create(characterBody.corePosition + dir.normalized * Random.Range(1.2f, 2.2f + 1.8f * intoCharge),
                    muzzle, handPos, Random.Range(0.45f, 0.8f) + 0.4f * intoCharge, Random.Range(0.22f, 0.34f));
            }

            // and little bursts off the hands themselves as the volts rise
            handBurstTimer -= Time.deltaTime;
            // Unlike the arcs, there is at most one burst per frame, because the timer is reset
            // rather than carried over.
            if (handBurstTimer <= 0f)
            {
                handBurstTimer = Mathf.Lerp(0.2f, 0.07f, intoCharge);
                GohanSZBoltBurst.Create(handPos, Vector3.zero, 0.35f + 0.6f * intoCharge, 2 + (intoCharge > 0.5f ? 1 : 0));
            }

            // This fires once at 88% of the charge, about 2.02 s, so the peak burst comes before
            // the release.
            if (!fullyCharged && normalizedCharge >= 0.88f)
            {
                fullyCharged = true;
                GohanSZBoltBurst.Create(handPos, Vector3.zero, 1.5f, 4);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!isAuthority || fired) return;

            // the charge runs the full length before it fires
            if (fixedAge >= duration)
            {
                fired = true;
                // The beam always fires at full charge. An exit before this point never fires.
                outer.SetNextState(new FireBeamCannon { charge = 1f });
            }
        }

        public override void OnExit()
        {
            if (NetworkServer.active && GohanBuffs.beamChargeBuff && characterBody.HasBuff(GohanBuffs.beamChargeBuff))
            {
                characterBody.RemoveBuff(GohanBuffs.beamChargeBuff);
            }

            if (chargeGlow) chargeGlow.Release(fired);
            if (characterMotor)
            {
                characterMotor.walkSpeedPenaltyCoefficient = 1f;
            }
            // After a fired release, the motion is left running for the fire state's BeamFired.
            // Only an unfired exit stops it.
            if (motion && !fired) motion.StopBeam();
            // The light is its own scene object with no parent, so it has to be destroyed here or
            // it outlives the state.
            if (chargeLight) Object.Destroy(chargeLight.gameObject);
            if (aura) aura.SetIntro(false);
            // the skill is released exactly when the clip ends, so there is nothing to crossfade back to;
            // an early release (died, stunned, interrupted) hands the body back explicitly
            if (!fired && isAuthority) PlayCrossfade("FullBody, Override", "Empty", 0.2f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
