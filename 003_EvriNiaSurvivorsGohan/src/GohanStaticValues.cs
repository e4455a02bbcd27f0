using UnityEngine;

namespace EvriNia.Survivors.Gohan
{
    // every number for beast gohan, in one place so balancing is one file
    public static class GohanStaticValues
    {
        // primary: a three-hit string, two punches and a heavier finisher
        public const float comboDamageCoefficient = 2f;
        /// <summary>
        /// GohanTokens quotes these as 200%, 200% and 280% in typed text, so it doesn't follow a
        /// change here.
        /// </summary>
        public const float comboFinisherDamageCoefficient = 2.8f;

        // the masenko: a longer charge scales the damage between these
        public const float masenkoMinDamageCoefficient = 3f;
        public const float masenkoMaxDamageCoefficient = 9f;
        public const float masenkoMinChargeDuration = 0.15f;
        public const float masenkoMaxChargeDuration = 1.2f;
        public const float masenkoCooldown = 6f;

        public const float rushDamageCoefficient = 3f;
        public const float rushRadius = 7f;
        public const float rushDuration = 0.45f;
        public const float rushCooldown = 7f;

        // the beam cannon: charge, then fire a piercing beam that only terrain stops
        public const float beamDamageCoefficient = 10f;
        public const float beamChargeDuration = 2.3f;
        public const float beamMaxChargeDuration = 2.3f;
        /// <summary>
        /// the beam description quotes this as 2200%, alongside a 2.3 second charge.
        /// </summary>
        public const float beamMaxDamageCoefficient = 22f;
        public const float beamMaxRadius = 2.8f;
        public const float beamChargeArmor = 100f;
        public const float beamEndBlastFraction = 0.25f;
        public const float beamCooldown = 12f;
        /// <summary>
        /// GohanTokens quotes this as 35% more damage to bosses.
        /// </summary>
        public const float beamBossDamageMultiplier = 1.35f;
        public const float beamMaxDistance = 320f;
        public const float beamRadius = 1.4f;
        public const float superBeamDamageCoefficient = 46f;
        public const float superBeamTickCoefficient = 4f;
        /// <summary>
        /// a super beam runs 3.35 of hold plus 0.6 of fade, 3.95 in all.
        /// </summary>
        public const float superBeamHoldTime = 3.35f;
        public const float superBeamFadeTime = 0.6f;
        public const float superBeamWidth = 1.5f;

        /// <summary>
        /// a Vector3 can't be const, so the hitbox size is static readonly instead.
        /// </summary>
        public static readonly Vector3 fistHitboxSize = new Vector3(3.5f, 3.5f, 4f);
        public const float fistHitboxForward = 1.6f;
        public const float fistHitboxHeight = 1.1f;

        // the kick: a lunging kick that stuns, then a backflip off the enemy
        public const float kickDamageCoefficient = 8f;
        public const float kickBurstDamageCoefficient = 2f;
        // lightning bursts from the impact and chains to nearby enemies
        public const float kickChainDamageCoefficient = 1.6f;
        /// <summary>
        /// the kick text quotes 800%, 200%, 160% and up to 4 targets from these.
        /// </summary>
        public const int kickChainTargets = 4;
        public const float kickChainRadius = 18f;
        public const float kickDashDuration = 0.34f;
        public const float kickTotalDuration = 0.66f;
        public const float kickSpeedCoefficient = 8.5f;
        public const float kickCooldown = 5f;
        public const float kickBurstRadius = 7f;

        // the ray: explodes on the first enemy or surface it hits
        public const float rayDamageCoefficient = 12f;
        public const float rayBlastRadius = 12f;
        public const float rayCooldown = 8f;
        public const float rayFireTime = 0.5f;
        public const float rayDuration = 1.05f;
        public const float rayRange = 160f;
        public const float raySpeed = 260f;
        public const float rayProcCoefficient = 1f;

        // guarding: blocks all damage, and the first blocked hit triggers a counter that heals
        public const float guardDuration = 2.5f;
        /// <summary>
        /// 0.1 is the 10% of max health in the guard text, and guardDuration is its 2.5 seconds.
        /// </summary>
        public const float counterHealFraction = 0.1f;
        public const float counterDamageCoefficient = 4f;
        public const float counterRadius = 10f;
        public const float guardCooldown = 8f;

        // the counter: reappear above the attacker and kick them into the ground, with a shockwave
        public const float counterKickDamageCoefficient = 5f;
        public const float counterSlamDamageCoefficient = 2f;
        public const float counterSlamRadius = 7f;
        public const float counterRange = 70f;
        public const float counterHeight = 6f;
        public const float counterDiveSpeed = 75f;

        public const float guardSlow = 3f;

        /// <summary>
        /// at rageMaxStacks the per-stack values add up to 10 × 0.035 = 0.35 damage and 10 × 0.03 =
        /// 0.3 attack speed.
        /// </summary>
        public const int rageMaxStacks = 10;
        public const float rageDamagePerStack = 0.035f;
        public const float rageAttackSpeedPerStack = 0.03f;

        // the awakening, below the health threshold
        public const float awakenHealthThreshold = 0.3f;
        public const float awakenDuration = 6f;
        public const float awakenCooldown = 60f;
        public const float awakenHealFraction = 0.35f;
        public const float awakenArmor = 100f;

        /// <summary>
        /// at full rage, lifesteal is 0.015 + 10 × 0.0045 = 0.06.
        /// </summary>
        public const float lifestealBase = 0.015f;
        public const float lifestealPerRage = 0.0045f;

        /// <summary>
        /// the thresholds sit near thirds of tensionMax, 34 and 67 of 100. GohanTokens quotes all
        /// three in typed text, so change them together.
        /// </summary>
        public const int tensionMax = 100;

        // stirring: punches arc lightning
        public const int tensionStirring = 34;

        // seething: attack speed and faster skills
        public const int tensionSeething = 67;
        public const float tensionPerHitScale = 0.4f;
        public const float tensionPerHitMin = 0.35f;
        public const float tensionPerHitMax = 4f;
        public const float tensionFromDamageTaken = 55f;
        public const float tensionPerBlock = 7f;
        public const float tensionPerKill = 3f;
        public const float tensionProtect = 4f;
        public const float tensionProtectRange = 30f;

        public const float tensionLowHealthMultiplier = 1.5f;

        public const float tensionDecayDelay = 5f;
        public const float tensionDecayPerSecond = 6f;
        public const float stirringArcFraction = 0.5f;
        public const float stirringArcRange = 12f;
        public const float seethingAttackSpeed = 0.15f;
        public const float seethingKickRefund = 1f;
        public const float seethingBeamChargeSpeed = 1.3f;

        public const float unleashDuration = 10f;
        public const float exhaustDuration = 5f;
        public const float unleashBlastDamageCoefficient = 4f;
        public const float unleashBlastRadius = 12f;
        public const float unleashDamage = 0.3f;
        public const float unleashAttackSpeed = 0.4f;
        public const float unleashMoveSpeed = 0.25f;
        public const float unleashCooldownReduction = 0.4f;
        public const float stormInterval = 0.7f;
        public const float stormRadius = 25f;
        public const float stormDamageCoefficient = 1.2f;

        public const float instinctCooldown = 2.5f;
        public const float instinctCounterCoefficient = 2.5f;

        // the unleash is kept going by hits and kills; the finisher spends the time left
        public const float unleashMaxTime = 10f;
        public const float feedPerHit = 0.18f;
        public const float feedPerKill = 0.9f;
        public const float feedMaxPerSecond = 1.6f;
        public const float unleashDrainRamp = 0.05f;
        public const float finisherReadyAfter = 0.75f;
        public const float finisherWindup = 0.55f;
        public const float finisherRecover = 0.45f;
        public const float finisherMinDamage = 8f;
        public const float finisherMaxDamage = 30f;
        public const float finisherMinRadius = 14f;
        public const float finisherMaxRadius = 24f;
        public const int finisherStrikes = 6;
        public const float finisherStrikeCoefficient = 2f;

        public const float exhaustSlow = 0.25f;

        // hold jump on the double jump to fly
        public const float flightAscendSpeed = 14f;
        public const float flightDiveMultiplier = 1.25f;
        public const float flightMoveSpeed = 0.45f;

        // extra jumps from items become damage while flying
        public const float airFighterDamagePerJump = 0.1f;
        public const float awakenAttackSpeed = 0.5f;
        public const float awakenMoveSpeed = 0.3f;
    }
}
