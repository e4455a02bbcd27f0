/*
 * registers every Gohan entity state type with Modules.Content, eighteen in all: the combo, the
 * kicks, the ray, guard and counter, masenko, rush, the beam cannon stages, unleash and finisher,
 * plus the rooted, spawn intro and flight states. a state class not listed here is never handed to
 * the content module.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;
using EvriNia.Survivors.Gohan.Components;
using EvriNia.Survivors.Gohan.SkillStates;

namespace EvriNia.Survivors.Gohan
{
    public static class GohanStates
    {
        public static void Init()
        {
            // Init takes no arguments and adds each type once, and none of these calls depends on
            // another.
            Modules.Content.AddEntityState(typeof(BeastCombo));
            Modules.Content.AddEntityState(typeof(BeastKick));
            Modules.Content.AddEntityState(typeof(BeastKickFlip));
            Modules.Content.AddEntityState(typeof(SuperExplosiveRay));
            Modules.Content.AddEntityState(typeof(BeastUnleash));
            Modules.Content.AddEntityState(typeof(BeastFinisher));
            Modules.Content.AddEntityState(typeof(BeastGuard));
            Modules.Content.AddEntityState(typeof(BeastGuardCounter));
            Modules.Content.AddEntityState(typeof(ChargeMasenko));
            Modules.Content.AddEntityState(typeof(FireMasenko));
            Modules.Content.AddEntityState(typeof(BeastRush));
            Modules.Content.AddEntityState(typeof(ChargeBeamCannon));
            Modules.Content.AddEntityState(typeof(FireBeamCannon));
            Modules.Content.AddEntityState(typeof(BeamCannonStart));
            Modules.Content.AddEntityState(typeof(SuperBeamCannon));
            Modules.Content.AddEntityState(typeof(GohanRooted));
            Modules.Content.AddEntityState(typeof(GohanSpawnIntro));
            Modules.Content.AddEntityState(typeof(GohanFlying));
        }
    }
}
