// Stand-in for the host: the game's BullseyeSearch, targets within a cone of view (the game can't be had here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    // One hurtbox per live entity of the teams in teamMaskFilter, within maxDistanceFilter of searchOrigin and
    // maxAngleFilter degrees of searchDirection, sorted by sortMode. The viewer's own body is left out. The world
    // has nothing between two points above the ground, so the line of sight is always clear.
    public partial class BullseyeSearch
    {
        public enum SortMode
        {
            None,
            Distance,
            Angle,
            DistanceAndAngle
        }

        public CharacterBody viewer;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public SortMode sortMode = SortMode.Distance;
        public bool filterByLoS = true;

        private List<(HurtBox box, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();

        public void RefreshCandidates()
        {
            candidates = new List<(HurtBox, float, float)>();
            var seen = new HashSet<HealthComponent>();
            foreach (HurtBox hurtBox in HitTargets.Live())
            {
                if (viewer && hurtBox.healthComponent.gameObject == viewer.gameObject) continue;
                if (!teamMaskFilter.HasTeam(hurtBox.teamIndex)) continue;
                Vector3 offset = hurtBox.transform.position - searchOrigin;
                float distance = offset.magnitude;
                float angle = searchDirection == Vector3.zero ? 0f : Vector3.Angle(searchDirection, offset);
                if (distance > maxDistanceFilter || angle > maxAngleFilter) continue;
                if (!seen.Add(hurtBox.healthComponent)) continue;
                candidates.Add((hurtBox, distance, angle));
            }
            switch (sortMode)
            {
                case SortMode.Distance: candidates.Sort((a, b) => a.distance.CompareTo(b.distance)); break;
                case SortMode.Angle: candidates.Sort((a, b) => a.angle.CompareTo(b.angle)); break;
                case SortMode.DistanceAndAngle: candidates.Sort((a, b) => (a.distance * a.angle).CompareTo(b.distance * b.angle)); break;
            }
        }

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.box);
    }
}
