using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.Components
{
    // server-side: the rage stack count tracks how badly Gohan is hurt, and dropping to 30% HP or below awakens him.
    public class GohanRageController : MonoBehaviour
    {
        private CharacterBody body;
        private HealthComponent healthComponent;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            healthComponent = GetComponent<HealthComponent>();
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || body == null || healthComponent == null || GohanBuffs.rageBuff == null)
                return;

            // one stack per 10% of health missing, up to 10
            float fullHealth = healthComponent.fullHealth;
            // no positive max health counts as full health: no stacks, no awakening, no divide by
            // zero.
            float healthFraction = fullHealth <= 0f ? 1f : Mathf.Clamp01(healthComponent.health / fullHealth);
            // e.g. 45% health means 0.55 missing and 5 stacks; 0 health gives 10.
            int targetStacks = Mathf.Clamp(Mathf.FloorToInt((1f - healthFraction) * 10f), 0, 10);
            // written only when the count changes.
            if (body.GetBuffCount(GohanBuffs.rageBuff) != targetStacks)
                body.SetBuffCount(GohanBuffs.rageBuff.buffIndex, targetStacks);

            TryAwaken(healthFraction);
        }

        private void TryAwaken(float healthFraction)
        {
            // inclusive: exactly 30% awakens.
            if (!healthComponent.alive || healthFraction > 0.3f) return;
            if (GohanBuffs.awakenBuff == null || GohanBuffs.awakenCooldownBuff == null) return;
            if (body.HasBuff(GohanBuffs.awakenCooldownBuff) || body.HasBuff(GohanBuffs.awakenBuff)) return;

            // the awakened form, a heal to survive it, a long cooldown
            body.AddTimedBuff(GohanBuffs.awakenBuff, 6f);
            // the 60 s cooldown outlasts the 6 s form, so he awakens at most once per 60 s.
            body.AddTimedBuff(GohanBuffs.awakenCooldownBuff, 60f);
            // heals 35% of full health, e.g. from 30% up to 65%.
            healthComponent.HealFraction(0.35f, default);
            if (GohanAssets.rushBurstEffect)
                EffectManager.SpawnEffect(GohanAssets.rushBurstEffect, new EffectData { origin = body.corePosition, scale = 14f }, true);
        }
    }
}
