// Stand-in for the host: the game's HealthComponent, a body's health, shield, damage, healing and death (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class HealthComponent : UnityEngine.Networking.NetworkBehaviour
    {
        public float health;
        public float shield;
        public bool godMode;

        public CharacterBody body { get; private set; }

        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullShield => body ? body.maxShield : 0f;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;
        public bool alive => health > 0f;

        private void Awake() => body = GetComponent<CharacterBody>();
        private void Start() => body = GetComponent<CharacterBody>();

        // Regeneration per second while alive.
        private void FixedUpdate()
        {
            if (alive && body && body.regen > 0f) Heal(body.regen * Time.fixedDeltaTime, default, false);
        }

        public void TakeDamage(DamageInfo damageInfo) => On.RoR2.HealthComponent.CallTakeDamage(this, damageInfo, (self, info) => self.TakeDamageOrig(info));

        // The game's rule: a rejected hit does nothing; crits double; armor scales the damage by 100 / (100 + armor)
        // (2 - 100 / (100 - armor) below zero); shield takes it first, then health; at zero health the body dies.
        private void TakeDamageOrig(DamageInfo damageInfo)
        {
            if (damageInfo == null || !alive || godMode) return;
            if (body && body.HasBuff(RoR2Content.Buffs.HiddenInvincibility) && (damageInfo.damageType.damageType & DamageType.BypassBlock) == 0)
                damageInfo.rejected = true;
            if (damageInfo.rejected) return;

            float damage = damageInfo.damage;
            if (damageInfo.crit) damage *= 2f;
            if (body && (damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                float armor = body.armor;
                damage *= armor >= 0f ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            }
            damage = Mathf.Max(0f, damage);

            float before = combinedHealth;
            float toShield = Mathf.Min(damage, shield);
            shield -= toShield;
            health -= damage - toShield;
            if (health < 0f) health = 0f;

            var report = new DamageReport(damageInfo, this, damage, before);
            SetStateOnHurt stun = GetComponent<SetStateOnHurt>();
            if (stun) stun.OnTakeDamageServer(report);
            GlobalEventManager.ServerDamageDealt(report);
            if (!alive) Die(report);
        }

        private void Die(DamageReport report)
        {
            if (body) body.OnDeathStart();
            CharacterDeathBehavior death = GetComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            GlobalEventManager.CharacterDeath(report);
        }

        // Kills the body by a hit that armor and blocking do not stop.
        public void Suicide()
        {
            if (!alive) return;
            TakeDamage(new DamageInfo
            {
                damage = combinedHealth,
                position = transform.position,
                damageType = DamageType.BypassArmor | DamageType.BypassBlock,
                procCoefficient = 0f,
            });
        }

        // Returns how much health it restored (none to the dead or past full health).
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f) return 0f;
            float healed = Mathf.Min(amount, Mathf.Max(0f, fullHealth - health));
            health += healed;
            return healed;
        }

        public float HealFraction(float fraction, ProcChainMask procChainMask) => Heal(fraction * fullHealth, procChainMask);
    }
}
