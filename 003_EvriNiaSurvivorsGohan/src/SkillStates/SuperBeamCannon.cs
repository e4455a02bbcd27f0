/*
 * A timed special-skill state charges a beam for 5.95 seconds, fires it, holds it for 3.35 seconds
 * and fades for 0.6 seconds before returning to the main state. FixedUpdate pins the body in place
 * and runs Beats, which fires each one-shot timeline event once as fixedAge passes it and calls
 * Fire at FireAt. Update drives only the charge visuals (glow, light, lightning, crackles) and
 * stops once the beam has fired. Fire raycasts the beam's end once; Hit then reuses beamStart,
 * beamEnd and aim for the opening shot and for every tick that BeamTicks schedules. Damage, the
 * cinematic, the camera shake and the state exit run only on the authority, the invincibility buff
 * only on the server, and the visuals on every instance.
 */
using EntityStates;
using RoR2;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using GBuf = EvriNia.Survivors.Gohan.GohanBuffs;
using EvriNia.Survivors.Gohan.Components;

namespace EvriNia.Survivors.Gohan.SkillStates
{
    // A long crackling gather, then a beam that runs to the first wall along the aim
    // and blasts where it lands.
    public class SuperBeamCannon : BaseState
    {
        // Timeline.
        private static float HoldTime => 3.35f;
        private static float FadeTime => 0.60f;
        /// <summary>
        /// Sums to 5.95 + 3.35 + 0.60 = 9.9 seconds; the invincibility buff lasts Total + 0.5, so
        /// it outlasts the state unless OnExit clears it.
        /// </summary>
        private static float Total => FireAt + HoldTime + FadeTime;

        /// <summary>
        /// Beat times in seconds of fixedAge, in the order Beats checks them; ThrustStartAt
        /// precedes FireAt, so the fire clip always starts before the release.
        /// </summary>
        private const float LineOneAt = 0.35f;
        private const float LineTwoAt = 1.85f;
        private const float CannonClipAt = 3.65f;
        private const float SpecialBeamAt = 3.8000002f;
        /// <summary>
        /// Public, unlike the other beats; it is also the charge duration passed to the cinematic
        /// and the divisor for Update's charge power.
        /// </summary>
        public const float FireAt = 5.95f;
        private const float ThrustStartAt = 5.5f;
        private const float ThrustExtension = 0.31f;
        private const float ArmFreezeAfter = 0.03f;
        /// <summary>
        /// Besides spacing the damage ticks, this is also the blend time of the opening crossfade.
        /// </summary>
        private const float TickInterval = 0.2f;

        static readonly string[] StrikeSounds = {
            "Play_item_use_lighningArm",
            "Play_lightningArm_impact",
            "Play_mage_m1_impact_lightning",
            "Play_item_proc_chain_lightning"
        };
        /// <summary>
        /// Shared by every instance: -1 means no sound has been probed yet, -2 means probing failed
        /// or found nothing so sounds stop, and 0 or more is the index of the sound that played.
        /// </summary>
        static int strikeSound = -1;
        /// <summary>
        /// Per instance; starting at -99 lets the first strike's sound pass the gap check.
        /// </summary>
        float lastStrikeSound = -99f;
        const float StrikeSoundGap = 0.30f;
        const float StrikeSoundHeight = 8f;

        // Shared across instances: Pierce is static.
        static readonly HashSet<HealthComponent> pierced = new HashSet<HealthComponent>();

        /// <summary>
        /// One-shot flags: each is set the first time its beat is reached, so each beat runs once
        /// per state even though Beats runs every fixed step.
        /// </summary>
        bool lineOne, lineTwo, cannonLine, specialBeam, thrust, fired, armFrozen;
        /// <summary>
        /// tickTimer paces damage ticks and blastTimer paces the wall burst effect; both are set in
        /// Fire and only counted down after it.
        /// </summary>
        float tickTimer, blastTimer;
        /// <summary>
        /// Set once in Fire on the authority only; the beam does not follow later aim changes.
        /// </summary>
        Vector3 beamStart, beamEnd;
        bool beamHitWall;

        GohanBeamCinematic cinematic;
        BeamCharge chargeGlow;
        GohanProceduralMotion motion;
        Transform muzzle;
        Light chargeLight;
        GohanSZAura aura;
        Animator animator;

        /// <summary>
        /// Public so it can be set before entry; it is also the only value serialized, so remote
        /// instances rebuild the beam direction from it.
        /// </summary>
        public Vector3 aim;

        /// <summary>
        /// True when the body carries either buff; a null buff def counts as not held.
        /// </summary>
        public static bool Empowered(CharacterBody body) => body && (
            (GBuf.unleashedBuff && body.HasBuff(GBuf.unleashedBuff)) ||
            (GBuf.awakenBuff && body.HasBuff(GBuf.awakenBuff)));

        /// <summary>
        /// Looks for the body's state machine named "Body" and reports whether this state is
        /// running there; a null object or missing machine gives false.
        /// </summary>
        public static bool IsActive(GameObject bodyObject)
        {
            EntityStateMachine machine = bodyObject ? EntityStateMachine.FindByCustomName(bodyObject, "Body") : null;
            return machine && machine.state is SuperBeamCannon;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // A squared length under 0.01 (length under 0.1) counts as unset, so the current aim
            // ray is used instead.
            if (aim.sqrMagnitude < 0.01f) aim = GetAimRay().direction;
            aim.Normalize();

            // The whole charge is a cinematic special: a shield through it (hiddenInvincibility).
            if (NetworkServer.active) characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, Total + 0.5f);

            PlayCrossfade("FullBody, Override", "BeamCharge", "BeamCharge.playbackRate", 0.6f, TickInterval);
            animator = GetModelAnimator();
            Transform model = GetModelTransform();
            motion = model ? model.GetComponent<GohanProceduralMotion>() : null;
            if (motion) motion.StartBeamCharge(aim);

            // The gather: the charge glow at the hand and a point light.
            muzzle = FindModelChild("MuzzleHand");
            // The glow and the point light are both released or destroyed either in Fire or in
            // OnExit, whichever comes first.
            chargeGlow = GohanBeamFX.BeginCharge(muzzle, transform.position);
            GameObject lightObject = new GameObject("GohanSuperChargeLight");
            lightObject.transform.position = muzzle ? muzzle.position : transform.position;
            chargeLight = lightObject.AddComponent<Light>();
            chargeLight.type = LightType.Point;
            chargeLight.color = GohanBeamFX.Electric;
            chargeLight.range = 6f;
            chargeLight.intensity = 0.8f;

            aura = GohanSZAura.For(characterBody);
            if (aura)
            {
                aura.SetIntro(true);
                aura.Boost(Total);
            }

            // Called here as well as every fixed step, so the body stops and faces the aim from
            // the first frame.
            Hold();

            if (isAuthority)
            {
                // Only the authority runs the cinematic; FindBone searches the whole model for the
                // head, since the bone may sit deep in the hierarchy.
                cinematic = GohanBeamCinematic.Begin(characterBody, FindBone(model, "HEAD"), muzzle, aim, SpecialBeamAt, FireAt);
            }
            GohanSZShockwave.Create(characterBody.footPosition + Vector3.up * 0.2f, 9f);
            GohanLightningImpact.Create(characterBody.corePosition, 3.2f, Vector3.zero);
            SZStart();

            Log.Info("[GohanSuperBeam] start (authority " + isAuthority + ")");
        }

        /// <summary>
        /// Cancels movement input and sprinting and turns the body to the aim flattened onto the
        /// ground plane.
        /// </summary>
        void Hold()
        {
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                // Grounded bodies are stopped outright; airborne ones get a vertical speed of one
                // fixed step of negated Physics.gravity instead of zero.
                characterMotor.velocity = characterMotor.isGrounded ? Vector3.zero : new Vector3(0f, -Physics.gravity.y * Time.fixedDeltaTime, 0f);
            }
            if (characterDirection)
            {
                characterDirection.moveVector = Vector3.zero;
                // Face the aim.
                Vector3 lookAim = new Vector3(aim.x, 0f, aim.z);
                // An aim pointing almost straight up or down flattens to near zero, and the facing
                // is then left as it was.
                if (lookAim.sqrMagnitude > 0.001f) characterDirection.forward = lookAim.normalized;
            }
            if (characterBody) characterBody.isSprinting = false;
        }

        /// <summary>
        /// Hold runs before Beats, so the step that fires also starts from a held body.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            Hold();
            Beats();

            // Ticks stop at 9.3 seconds, FireAt + HoldTime; the remaining 0.6 seconds up to Total
            // is the fade with no damage.
            if (fired && isAuthority && fixedAge < FireAt + HoldTime) BeamTicks();
            // Only the authority ends the state; other instances follow the state machine.
            if (isAuthority && fixedAge >= Total) outer.SetNextStateToMain();
        }

        /// <summary>
        /// Uses fixedAge, so a long frame that passes several beats at once runs them all in this
        /// step, in order.
        /// </summary>
        void Beats()
        {
            float age = fixedAge;

            if (!lineOne && age >= LineOneAt)
            {
                lineOne = true;
                SZLineOne();
            }
            if (!lineTwo && age >= LineTwoAt)
            {
                lineTwo = true;
                SZLineTwo();
            }
            if (!cannonLine && age >= CannonClipAt)
            {
                cannonLine = true;
                SZCannonLine();
            }
            if (!specialBeam && age >= SpecialBeamAt)
            {
                specialBeam = true;
                GohanSZBoltBurst.Create(muzzle ? muzzle.position : characterBody.corePosition, Vector3.zero, 1.8f, 6);
                // Extends the aura boost to cover the time left until Total, measured from this
                // beat.
                if (aura) aura.Boost(Total - age);
            }
            if (!thrust && age >= ThrustStartAt)
            {
                thrust = true;
                // The fire clip, played fast across the gather's tail.
                PlayCrossfade("FullBody, Override", "BeamFire", "BeamFire.playbackRate", 1.4516122f, 0.12f);
            }
            if (!fired && age >= FireAt) Fire();
            if (fired && !armFrozen && age >= FireAt + ArmFreezeAfter)
            {
                armFrozen = true;
                // A playback rate of 0.03 almost stops the fire clip, holding the arm out through
                // the hold; OnExit restores it to 1.
                if (animator) animator.SetFloat("BeamFire.playbackRate", 0.03f);
            }
        }

        /// <summary>
        /// Runs per rendered frame with age, not fixedAge, so the effects stay smooth between fixed
        /// steps.
        /// </summary>
        public override void Update()
        {
            base.Update();
            // After firing, only the beam's own effects remain; the charge visuals stop updating.
            if (fired) return;

            Vector3 focus = muzzle ? muzzle.position : characterBody.corePosition;
            // Eases from 0 to 1 over the charge; at half of FireAt (about 2.98 s) SmoothStep gives
            // exactly 0.5.
            float power = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01(age / FireAt));

            // A pulsing point light at the chest and the charge glow hot from the first frame.
            if (chargeGlow) chargeGlow.SetLevel(Mathf.Max(0.45f, power));
            if (motion) motion.SetBeamCharge(Mathf.Max(0.35f, power), aim);
            if (chargeLight)
            {
                chargeLight.transform.position = focus + Vector3.up * 1.2f + aim * 0.8f;
                // At full power the base is 2.4 and the 40-radian-per-second flicker swings it by
                // 0.5, so intensity stays between 1.9 and 2.9.
                chargeLight.intensity = 0.8f + power * 1.6f + Mathf.Sin(age * 40f) * (0.2f + 0.3f * power);
                chargeLight.range = 5f + power * 4f;
                chargeLight.color = Color.Lerp(GohanBeamFX.Electric, Color.white, power * 0.30f);
            }

            // Strike rate: a trickle early in the gather, sheets of strikes at the end.
            strikeTimer -= Time.deltaTime;
            // The loops catch up after a long frame; the first frame strikes at once because the
            // timers start at zero. At power 0 the gap is 0.22 times 0.6 to 1.3 (0.13 to 0.29 s);
            // at power 1 it is 0.05 to 0.10 s.
            while (strikeTimer <= 0f)
            {
                strikeTimer += Mathf.Lerp(0.22f, 0.08f, power) * UnityEngine.Random.Range(0.6f, 1.3f);
                Strike(power);
            }

            // Crackles converging on the focus point.
            crackleTimer -= Time.deltaTime;
            while (crackleTimer <= 0f)
            {
                crackleTimer += Mathf.Lerp(0.08f, 0.02f, power);
                Vector3 dir = UnityEngine.Random.onUnitSphere;
                // Maps the random height into -0.2 to 0.6, so most crackle start points sit at or
                // above the chest.
                dir.y = Mathf.Abs(dir.y) * 0.8f - 0.2f;
                float reach = UnityEngine.Random.Range(1.5f, 3f + 2.5f * power);
                GohanSZConverge.Create(characterBody.corePosition + dir.normalized * reach, muzzle, focus,
                    UnityEngine.Random.Range(0.5f, 0.9f) + 0.5f * power, UnityEngine.Random.Range(0.22f, 0.34f));
            }
            // Fizz around the palms.
            handBurstTimer -= Time.deltaTime;
            if (handBurstTimer <= 0f)
            {
                handBurstTimer = Mathf.Lerp(0.16f, 0.05f, power);
                // Bolt count is 3 while power is at most 0.5 and 4 above it.
                GohanSZBoltBurst.Create(focus, Vector3.zero, 0.5f + 0.8f * power, 2 + (power > 0.5f ? 2 : 1));
            }
        }

        /// <summary>
        /// Countdown timers for the three Update effect loops, all starting at zero.
        /// </summary>
        float strikeTimer, crackleTimer, handBurstTimer;

        /// <summary>
        /// Picks a point 3.5 to 11 units out in a random direction around the feet and drops a bolt
        /// onto it from 18 to 28 units above.
        /// </summary>
        void Strike(float gather)
        {
            Vector3 feet = characterBody.footPosition;
            Vector2 flat = UnityEngine.Random.insideUnitCircle.normalized * UnityEngine.Random.Range(3.5f, 11f);
            Vector3 groundAt = feet + new Vector3(flat.x, 0f, flat.y);
            // Probes from 8 units above down 30 units, so ground between 8 above and 22 below the
            // feet is found; on a miss the strike lands at foot height.
            if (Physics.Raycast(groundAt + Vector3.up * 8f, Vector3.down, out RaycastHit g, 30f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                groundAt = g.point;
            }
            Vector3 skyAt = groundAt + Vector3.up * UnityEngine.Random.Range(18f, 28f)
                + new Vector3(UnityEngine.Random.Range(-3f, 3f), 0f, UnityEngine.Random.Range(-3f, 3f));

            GohanLightning.Spawn(skyAt, groundAt, 0.32f + 0.2f * gather, UnityEngine.Random.Range(0.28f, 0.42f), 3, 0.24f, UnityEngine.Random.value < 0.5f);
            // The second, thinner bolt starts near the first but ends at the same ground point.
            GohanLightning.Spawn(skyAt + UnityEngine.Random.insideUnitSphere * 2f, groundAt, 0.18f, StrikeSoundGap, 2, StrikeSoundGap, false);
            GohanLightningImpact.Create(groundAt + Vector3.up * 0.2f, 2f + gather, Vector3.up);

            if (UnityEngine.Random.value < 0.35f) GohanSZShockwave.Create(groundAt + Vector3.up * 0.15f, 3.5f);

            StrikeSound(groundAt);
        }

        // A short crack that accompanies only some gather strikes.
        void StrikeSound(Vector3 at)
        {
            // Gap is 0.30 times 0.85 to 1.25, so sounds come no closer than about 0.26 to 0.38 s
            // apart regardless of how fast strikes fall.
            if (strikeSound == -2 || Time.time - lastStrikeSound < StrikeSoundGap * UnityEngine.Random.Range(0.85f, 1.25f)) return;
            lastStrikeSound = Time.time;
            GameObject emitter = new GameObject("GohanStrikeSound");
            emitter.transform.position = at + Vector3.up * StrikeSoundHeight;
            // The emitter sits 8 units above the strike and is destroyed after 4 seconds, whether
            // or not a sound plays.
            UnityEngine.Object.Destroy(emitter, 4f);

            try
            {
                if (strikeSound >= 0)
                {
                    // A zero return is treated as not played, and the same sound is then retried
                    // on the body.
                    if (Util.PlaySound(StrikeSounds[strikeSound], emitter) == 0u) Util.PlaySound(StrikeSounds[strikeSound], gameObject);
                    return;
                }
                // The first sound that plays on the emitter or the body is remembered in the
                // static index, so later strikes and later instances skip the probe.
                for (int i = 0; i < StrikeSounds.Length; i++)
                {
                    if (Util.PlaySound(StrikeSounds[i], emitter) != 0u || Util.PlaySound(StrikeSounds[i], gameObject) != 0u)
                    {
                        strikeSound = i;
                        Log.Info("[GohanSuperBeam] lightning strike sound: " + StrikeSounds[i]);
                        return;
                    }
                }
                Log.Warning("[GohanSuperBeam] no lightning strike sound found");
                // With -2 set, every later call returns at the first check.
                strikeSound = -2;
            }
            catch (Exception e)
            {
                Log.Warning("[GohanSuperBeam] strike sound failed: " + e.Message);
                strikeSound = -2;
            }
        }

        /// <summary>
        /// Called once from Beats when fixedAge reaches FireAt; it ends the charge visuals and
        /// starts the beam.
        /// </summary>
        void Fire()
        {
            fired = true;
            GohanTension quiet = GohanTension.Of(characterBody);
            // Covers the hold plus 3 seconds; OnExit calls it again with 3 seconds when the state
            // ends after firing.
            if (quiet) quiet.QuietExhaustion(HoldTime + 3f);
            // Passing true here versus false in OnExit tells the glow whether the beam actually
            // fired; clearing the field keeps OnExit from releasing it twice.
            if (chargeGlow) chargeGlow.Release(true);
            chargeGlow = null;
            if (chargeLight) Destroy(chargeLight.gameObject);
            if (cinematic) cinematic.Release();
            if (!thrust)
            {
                thrust = true;
                PlayCrossfade("FullBody, Override", "BeamFire", "BeamFire.playbackRate", 0.9f, 0.07f);
            }

            // Drives the fire pose for the hold and fade, 3.95 seconds in all.
            if (motion) motion.BeamFired(1f, HoldTime + FadeTime, aim);

            // A steady rolling rumble under the hold.
            if (isAuthority)
            {
                Wave rumble = new Wave { amplitude = 12f, frequency = 26f, cycleOffset = 0f };
                ShakeEmitter.CreateSimpleShakeEmitter(characterBody.corePosition, rumble, HoldTime, 60f, true);
            }

            // The release burst at the hand.
            Vector3 castAt = muzzle ? muzzle.position : characterBody.corePosition;
            GohanSZBoltBurst.Create(castAt, aim, 2.6f, 8);
            GohanSZShockwave.Create(castAt, 6f);
            SZFire();

            // Non-authority instances stop here with only the release visuals; beam geometry,
            // damage and ticks exist on the authority alone.
            if (!isAuthority) return;

            // The beam runs to the first wall along the aim.
            beamStart = castAt;
            beamEnd = beamStart + aim * 320f;
            // The world raycast fixes the end once: a wall point if one lies within 320 units,
            // otherwise the full 320-unit end with no wall blasts.
            beamHitWall = Physics.Raycast(beamStart, aim, out RaycastHit wall, 320f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            if (beamHitWall) beamEnd = wall.point;

            if (GohanAssets.beamFireEffect) EffectManager.SpawnEffect(GohanAssets.beamFireEffect, new EffectData
            {
                origin = beamEnd,
                start = beamStart,
                scale = 9f + (beamHitWall ? 2f : 0f),
                rootObject = gameObject
            }, true);

            // The opening shot deals 46 times damage; against a boss or champion, Pierce raises it
            // to 62.1 times.
            Hit(46f, 2400f, true); // the opening hit
            // The first tick lands 0.2 s after firing; with ticks until 3.35 s after firing, that
            // is about 16 ticks of 4 times damage each.
            tickTimer = TickInterval;
            blastTimer = 0.45f;
        }

        // --- The beam: a hit every tick, plus a blast at the wall.
        void BeamTicks()
        {
            // Keeps the remainder when the timer goes negative, so ticks stay on a 0.2-second grid
            // instead of drifting.
            tickTimer -= Time.fixedDeltaTime;
            if (tickTimer <= 0f)
            {
                tickTimer += TickInterval;
                Hit(4f, 300f, false);
            }

            // The sustained blast at the wall.
            blastTimer -= Time.fixedDeltaTime;
            // Only an effect repeats here every 0.45 s; the wall's damage comes from the blast
            // inside each Hit.
            if (blastTimer <= 0f && beamHitWall)
            {
                blastTimer += 0.45f;
                if (GohanAssets.rushBurstEffect) EffectManager.SpawnEffect(GohanAssets.rushBurstEffect,
                    new EffectData { origin = beamEnd, scale = 9f }, true);
            }
        }

        /// <summary>
        /// One beam hit: a zero-spread bullet of radius 4.2 along the stored aim, a tracer, and a
        /// blast at the wall if the raycast found one.
        /// </summary>
        void Hit(float coefficient, float force, bool first)
        {
            bool crit = RollCrit();
            BulletAttack shot = new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = beamStart,
                aimVector = aim,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1u,
                damage = damageStat * coefficient,
                procCoefficient = first ? 1f : 0.35f,
                force = force,
                tracerEffectPrefab = null,
                hitEffectPrefab = GohanAssets.hitEffect,
                isCrit = crit,
                HitEffectNormal = true,
                radius = 4.2f,
                maxDistance = 320f,
                smartCollision = true,
                stopperMask = LayerIndex.world.mask,
                falloffModel = BulletAttack.FalloffModel.None,
                damageType = DamageTypeCombo.GenericSpecial,
                muzzleName = "MuzzleHand",
                hitCallback = Pierce
            };
            // Clearing before and after limits the pierce set to this single shot, so each tick
            // can hit the same targets again.
            pierced.Clear();
            shot.Fire();
            pierced.Clear();

            // The tracer is capped at 50 units even when the beam reaches farther.
            if (GohanAssets.boltLineEffect) EffectManager.SpawnEffect(GohanAssets.boltLineEffect, new EffectData
            {
                start = beamStart,
                origin = beamStart + aim * Mathf.Min(Vector3.Distance(beamStart, beamEnd), 50f),
                scale = 1f
            }, true);

            if (beamHitWall)
            {
                // The wall blast uses a quarter of the bullet's coefficient: 11.5 times damage in
                // a 14-unit radius on the opening hit, then 1 times in a 7-unit radius per tick.
                float blast = first ? 14f : 7f;
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = beamEnd,
                    radius = blast,
                    falloffModel = BlastAttack.FalloffModel.SweetSpot,
                    baseDamage = damageStat * coefficient * 0.25f,
                    baseForce = first ? 2000f : 400f,
                    procCoefficient = first ? 0.5f : 0.2f,
                    crit = crit,
                    damageType = DamageType.Generic,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
        }

        // Each target is hit once per shot; bosses and champions take extra damage.
        static bool Pierce(BulletAttack bullet, ref BulletAttack.BulletHit hitInfo)
        {
            // A target whose health component is already in the set is skipped without
            // DefaultHitCallback, so it takes no second hit in the same shot.
            HurtBox hurt = hitInfo.hitHurtBox;
            if (hurt && hurt.healthComponent && !pierced.Add(hurt.healthComponent)) return true; // already through it

            CharacterBody victim = hurt && hurt.healthComponent ? hurt.healthComponent.body : null;
            if (victim && (victim.isBoss || victim.isChampion))
            {
                float damage = bullet.damage;
                // The damage is raised only for this one call and then restored, so later targets
                // in the same shot keep the base damage.
                bullet.damage = damage * 1.35f;
                bool result = BulletAttack.DefaultHitCallback(bullet, ref hitInfo);
                bullet.damage = damage;
                return result;
            }
            return BulletAttack.DefaultHitCallback(bullet, ref hitInfo);
        }

        /// <summary>
        /// Runs on every ending, whether the timeline finished or the state was interrupted.
        /// </summary>
        public override void OnExit()
        {
            // The invincibility ends with the state.
            if (NetworkServer.active && characterBody) characterBody.ClearTimedBuffs(RoR2Content.Buffs.HiddenInvincibility);

            // The exhaustion and the spend happen only if the beam fired; a state that ends during
            // the charge costs nothing here.
            GohanTension quiet = fired ? GohanTension.Of(characterBody) : null;
            if (quiet)
            {
                quiet.QuietExhaustion(3f);
                quiet.SpendOnSuperBeam();
            }
            // Still set only if the state ended before Fire cleared it.
            if (chargeGlow) chargeGlow.Release(false);
            if (chargeLight) Destroy(chargeLight.gameObject);
            if (cinematic) cinematic.Release();
            if (aura) aura.SetIntro(false);
            if (motion && !fired) motion.StopBeam();
            // Undoes the near-freeze set in Beats before crossfading to the empty pose.
            if (animator) animator.SetFloat("BeamFire.playbackRate", 1f);
            PlayCrossfade("FullBody, Override", "Empty", 0.3f);

            Log.Info("[GohanSuperBeam] end at " + fixedAge.ToString("0.00") + "s (fired " + fired + ")");
            base.OnExit();
        }

        /// <summary>
        /// Only interruptions of Death priority can end the state early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;

        // The aim crosses the wire so every client draws the same beam and blast.
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(aim);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // OnEnter then keeps this aim unless it is near zero, and normalizes it.
            aim = reader.ReadVector3();
        }

        /// <summary>
        /// Searches all descendants, inactive ones included, and returns the first whose name
        /// matches exactly, the root itself included; null if no match or no root.
        /// </summary>
        static Transform FindBone(Transform root, string name)
        {
            if (!root) return null;
            foreach (Transform child in root.GetComponentsInChildren<Transform>(true))
            {
                if (child.name == name) return child;
            }
            return null;
        }

        // --- Hook points for the chapters of the charge ---
        [MethodImpl(MethodImplOptions.NoInlining)] void SZStart() { }
        /// <summary>
        /// These empty NoInlining methods stay real calls at their beats: SZStart at the end of
        /// OnEnter, the three line beats from Beats, and SZFire after the release burst in Fire.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] void SZLineOne() { }
        [MethodImpl(MethodImplOptions.NoInlining)] void SZLineTwo() { }
        [MethodImpl(MethodImplOptions.NoInlining)] void SZCannonLine() { }
        [MethodImpl(MethodImplOptions.NoInlining)] void SZFire() { }
    }
}
