// Stand-in for the host: the game's DamageDealtMessage, the note of a hit that the server sends its clients (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class DamageDealtMessage : UnityEngine.Networking.MessageBase
    {
        public GameObject victim;
        public GameObject attacker;
        public float damage;
        public bool crit;
        public Vector3 position;
    }
}
