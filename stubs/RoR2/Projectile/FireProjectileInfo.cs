// Stand-in for the host: the game's FireProjectileInfo, what a projectile is fired with (the game can't be had here).
using UnityEngine;

namespace RoR2.Projectile
{
    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public float speedOverride;
    }
}
