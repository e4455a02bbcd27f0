// Stand-in for the host: the game's DamageInfo, one hit handed to HealthComponent.TakeDamage (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class DamageInfo
    {
        public float damage;
        public bool crit;
        public GameObject attacker;
        public GameObject inflictor;
        public Vector3 position;
        public Vector3 force;
        public bool rejected;
        public float procCoefficient = 1f;
        public DamageTypeCombo damageType;
    }
}
