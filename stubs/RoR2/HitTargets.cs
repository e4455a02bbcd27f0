// Stand-in for the host: the game's physics queries for hurtboxes, as the attacks and searches use them (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // The hurtboxes of live bodies in the scene. A hurtbox counts as a ball around its position, as big as its
    // body's radius (half a metre without a body).
    internal static class HitTargets
    {
        internal const float DefaultRadius = 0.5f;

        internal static List<HurtBox> Live()
        {
            var found = new List<HurtBox>();
            foreach (HurtBox box in HurtBox.all)
                if (box && box.isActiveAndEnabled && box.healthComponent && box.healthComponent.alive) found.Add(box);
            return found;
        }

        internal static float Radius(HurtBox box)
        {
            CharacterBody body = box.healthComponent ? box.healthComponent.body : null;
            return body ? body.radius : DefaultRadius;
        }

        internal static TeamIndex TeamOf(GameObject gameObject)
        {
            TeamComponent team = gameObject ? gameObject.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }

        // No friendly fire: an attack hits the other teams only (a team-less attacker hits everyone).
        internal static bool IsEnemy(HurtBox box, TeamIndex attackerTeam)
            => attackerTeam == TeamIndex.None || box.teamIndex != attackerTeam;

        // Whether the attacker's own hurtboxes are hit, by the filtering rule.
        internal static bool PassesAttackerFilter(HurtBox box, GameObject attacker, AttackerFiltering filtering)
        {
            bool self = attacker && box.healthComponent && box.healthComponent.gameObject == attacker;
            return !self || filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.AlwaysHitSelf;
        }

        // The nearest point of a segment to a point.
        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 point)
        {
            Vector3 ab = b - a;
            float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
            return a + ab * t;
        }

        // Whether a ball touches a box given by its centre, rotation and size (a hitbox's transform).
        internal static bool BallTouchesBox(Vector3 centre, float radius, Vector3 boxCentre, Quaternion boxRotation, Vector3 boxSize)
        {
            Vector3 local = Quaternion.Inverse(boxRotation) * (centre - boxCentre);
            Vector3 half = new Vector3(Mathf.Abs(boxSize.x), Mathf.Abs(boxSize.y), Mathf.Abs(boxSize.z)) * 0.5f;
            Vector3 nearest = new Vector3(Mathf.Clamp(local.x, -half.x, half.x), Mathf.Clamp(local.y, -half.y, half.y),
                                          Mathf.Clamp(local.z, -half.z, half.z));
            return (local - nearest).sqrMagnitude <= radius * radius;
        }
    }
}
