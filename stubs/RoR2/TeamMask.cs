// Stand-in for the host: the game's TeamMask, a set of teams (the game can't be had here).
using System;

namespace RoR2
{
    [Serializable]
    public partial struct TeamMask
    {
        public byte a;

        public static TeamMask all => new TeamMask { a = (1 << (int)TeamIndex.Count) - 1 };

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && teamIndex < TeamIndex.Count && (a & (1 << (int)teamIndex)) != 0;

        public void RemoveTeam(TeamIndex teamIndex)
        {
            if (teamIndex >= 0 && teamIndex < TeamIndex.Count) a &= (byte)~(1 << (int)teamIndex);
        }

        // Every team but the given one and the neutral team.
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            TeamMask mask = all;
            mask.RemoveTeam(TeamIndex.Neutral);
            mask.RemoveTeam(teamIndex);
            return mask;
        }
    }
}
