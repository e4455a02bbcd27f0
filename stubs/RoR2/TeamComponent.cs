// Stand-in for the host: the game's TeamComponent, a body's team and the lists of each team's members (the game can't be had here).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public partial class TeamComponent : UnityEngine.Networking.NetworkBehaviour
    {
        private static readonly List<TeamComponent>[] members = NewLists();
        private static readonly ReadOnlyCollection<TeamComponent>[] readOnlyMembers = ReadOnly(members);
        private static readonly ReadOnlyCollection<TeamComponent> none = new List<TeamComponent>().AsReadOnly();

        [SerializeField]
        private TeamIndex _teamIndex = TeamIndex.None;
        private TeamIndex listedIn = TeamIndex.None;

        public CharacterBody body { get; private set; }

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                if (_teamIndex == value) return;
                _teamIndex = value;
                if (isActiveAndEnabled) List(value);
            }
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex)
            => teamIndex >= 0 && teamIndex < TeamIndex.Count ? readOnlyMembers[(int)teamIndex] : none;

        private void Awake() => body = GetComponent<CharacterBody>();
        private void OnEnable() => List(_teamIndex);
        private void OnDisable() => List(TeamIndex.None);

        private void List(TeamIndex team)
        {
            if (listedIn >= 0 && listedIn < TeamIndex.Count) Object.RemoveRef(members[(int)listedIn], this);
            listedIn = team;
            if (team >= 0 && team < TeamIndex.Count) members[(int)team].Add(this);
        }

        private static List<TeamComponent>[] NewLists()
        {
            var lists = new List<TeamComponent>[(int)TeamIndex.Count];
            for (int i = 0; i < lists.Length; i++) lists[i] = new List<TeamComponent>();
            return lists;
        }

        private static ReadOnlyCollection<TeamComponent>[] ReadOnly(List<TeamComponent>[] lists)
        {
            var result = new ReadOnlyCollection<TeamComponent>[lists.Length];
            for (int i = 0; i < lists.Length; i++) result[i] = lists[i].AsReadOnly();
            return result;
        }
    }
}
