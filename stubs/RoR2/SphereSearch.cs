// Stand-in for the host: the game's SphereSearch, the hurtboxes within a sphere (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // RefreshCandidates collects the live hurtboxes touching the sphere; the filters and the ordering then
    // narrow and sort them, each returning the search so calls chain.
    public partial class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;

        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            candidates = new List<HurtBox>();
            foreach (HurtBox hurtBox in HitTargets.Live())
                if (Vector3.Distance(origin, hurtBox.transform.position) <= radius + HitTargets.Radius(hurtBox))
                    candidates.Add(hurtBox);
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask)
        {
            candidates.RemoveAll(hurtBox => !mask.HasTeam(hurtBox.teamIndex));
            return this;
        }

        // One hurtbox per entity (the first found).
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(hurtBox => !seen.Add(hurtBox.healthComponent));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates.Sort((a, b) => (a.transform.position - origin).sqrMagnitude.CompareTo((b.transform.position - origin).sqrMagnitude));
            return this;
        }

        public void GetHurtBoxes(List<HurtBox> dest) => dest.AddRange(candidates);
    }
}
