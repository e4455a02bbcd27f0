// Stand-in for the host: the game's BulletAttack, shots along a ray (the game can't be had here).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    // Each bullet runs from origin along aimVector (spread within maxSpread degrees) for maxDistance, as thick as
    // radius. Its hits go to hitCallback nearest first: the hurtboxes along it (the shooter's own left out) and
    // the ground, where it meets y = 0. The bullet goes on while the callback returns true: the default callback
    // damages an enemy and lets the bullet through whatever is not in stopperMask (so with the world alone as
    // stopper it pierces every entity and stops at the ground).
    public partial class BulletAttack
    {
        public enum FalloffModel
        {
            None,
            DefaultBullet,
            Buckshot
        }

        public struct BulletHit
        {
            public Vector3 direction;
            public Vector3 point;
            public Vector3 surfaceNormal;
            public float distance;
            public HurtBox hitHurtBox;
            public GameObject entityObject;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float minSpread;
        public float maxSpread;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float procCoefficient = 1f;
        public float force;
        public GameObject tracerEffectPrefab;
        public GameObject hitEffectPrefab;
        public bool isCrit;
        public bool HitEffectNormal = true;
        public float radius;
        public float maxDistance = 200f;
        public bool smartCollision;
        public LayerMask stopperMask = LayerIndex.world.mask;
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public DamageTypeCombo damageType;
        public string muzzleName = "";
        public HitCallback hitCallback = DefaultHitCallback;

        public void Fire()
        {
            for (uint i = 0; i < bulletCount; i++) FireSingle(Spread(aimVector.normalized));
        }

        private Vector3 Spread(Vector3 direction)
        {
            if (maxSpread <= 0f) return direction;
            Vector3 side = Vector3.Cross(direction, Vector3.up);
            if (side.sqrMagnitude < 0.0001f) side = Vector3.right;
            float angle = Random.Range(minSpread, maxSpread);
            return Quaternion.AngleAxis(Random.Range(0f, 360f), direction) * (Quaternion.AngleAxis(angle, side) * direction);
        }

        private void FireSingle(Vector3 direction)
        {
            var hits = new List<BulletHit>();
            // Each live hurtbox is measured against the bullet's straight segment in this stub,
            // where the game finds hurtboxes with physics casts; the ground counts only where
            // Physics.Raycast meets it.
            Vector3 end = origin + direction * maxDistance;
            foreach (HurtBox hurtBox in HitTargets.Live())
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (victim.gameObject == owner || victim.gameObject == weapon) continue;
                Vector3 centre = hurtBox.transform.position;
                Vector3 nearest = HitTargets.ClosestOnSegment(origin, end, centre);
                if ((centre - nearest).magnitude > radius + HitTargets.Radius(hurtBox)) continue;
                hits.Add(new BulletHit
                {
                    direction = direction,
                    point = nearest,
                    surfaceNormal = (nearest - centre).sqrMagnitude > 0f ? (nearest - centre).normalized : -direction,
                    distance = Vector3.Dot(nearest - origin, direction),
                    hitHurtBox = hurtBox,
                    entityObject = victim.gameObject
                });
            }
            if (Physics.Raycast(origin, direction, out RaycastHit ground, maxDistance))
                hits.Add(new BulletHit
                {
                    direction = direction,
                    point = ground.point,
                    surfaceNormal = ground.normal,
                    distance = ground.distance
                });
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));

            Vector3 stop = end;
            for (int i = 0; i < hits.Count; i++)
            {
                BulletHit hit = hits[i];
                if (hitCallback(this, ref hit)) continue;
                stop = hit.point;
                break;
            }
            // The tracer starts at origin in this stub, and muzzleName is not read; the game
            // starts the tracer at the named muzzle on the weapon's model.
            if (tracerEffectPrefab)
                EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = stop, start = origin }, true);
        }

        // Damages the enemy hit; true when the bullet goes on (the thing hit is not in stopperMask).
        public static bool DefaultHitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo)
        {
            HurtBox hurtBox = hitInfo.hitHurtBox;
            int layer = hurtBox ? hurtBox.gameObject.layer : LayerIndex.world.intVal;
            bool goesOn = ((int)bulletAttack.stopperMask & (1 << layer)) == 0;

            Vector3 facing = bulletAttack.HitEffectNormal ? hitInfo.surfaceNormal : -hitInfo.direction;
            EffectManager.SimpleImpactEffect(bulletAttack.hitEffectPrefab, hitInfo.point, facing, true);

            HealthComponent victim = hurtBox ? hurtBox.healthComponent : null;
            if (victim && HitTargets.IsEnemy(hurtBox, HitTargets.TeamOf(bulletAttack.owner)))
                victim.TakeDamage(new DamageInfo
                {
                    attacker = bulletAttack.owner,
                    inflictor = bulletAttack.weapon,
                    damage = bulletAttack.damage * bulletAttack.Falloff(hitInfo.distance),
                    crit = bulletAttack.isCrit,
                    position = hitInfo.point,
                    force = hitInfo.direction * bulletAttack.force,
                    procCoefficient = bulletAttack.procCoefficient,
                    damageType = bulletAttack.damageType
                });
            return goesOn;
        }

        private float Falloff(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.DefaultBullet: return 0.5f + Mathf.Clamp01(Mathf.InverseLerp(60f, 25f, distance)) * 0.5f;
                case FalloffModel.Buckshot: return 0.25f + Mathf.Clamp01(Mathf.InverseLerp(25f, 7f, distance)) * 0.75f;
                default: return 1f;
            }
        }
    }
}
