// Stand-in for the host: the game's ProjectileManager, which fires projectiles (the game can't be had here).
using UnityEngine;

namespace RoR2.Projectile
{
    // Firing places the projectile prefab at the given position and rotation; projectile flight is not rebuilt.
    public partial class ProjectileManager : MonoBehaviour
    {
        private static ProjectileManager current;

        public static ProjectileManager instance
        {
            get
            {
                if (!current)
                {
                    var holder = new GameObject("ProjectileManager");
                    DontDestroyOnLoad(holder);
                    current = holder.AddComponent<ProjectileManager>();
                }
                return current;
            }
        }

        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            if (!fireProjectileInfo.projectilePrefab) return;
            Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
        }
    }
}
