/*
 * Keeps a 0–100 Tension gauge stored as the stack count of the Tension buff, so every client reads
 * the same number the server wrote. On the server, Add raises it from combat, FixedUpdate bleeds
 * it off after five quiet seconds and fills it when the Awaken buff starts, and BeginUnleash turns
 * a full gauge into an Unleashed run. During that run the gauge shows a countdown that Feed tops
 * up and that FixedUpdate drains while firing lightning strikes. The run ends in a five-second
 * Exhausted buff with the gauge at zero. Meanwhile Update, on the machine with authority, turns
 * the bound key into a BeastUnleash state or, 0.75 s into the run, a BeastFinisher interrupt.
 */
using BepInEx.Configuration;
using EntityStates;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using EvriNia.Survivors.Gohan.SkillStates;
using UnityEngine;
using UnityEngine.Networking;

namespace EvriNia.Survivors.Gohan.Components
{
    // Tension, Ultimate Instinct and Unleash behaviour. Server-authoritative: every mutation happens on
    // the machine running the body, and the value rides the Tension buff's count into every client as-is.
    public class GohanTension : MonoBehaviour
    {
        /// <summary>
        /// Stays null until BindConfig runs; Update checks for that and skips all key handling.
        /// </summary>
        public static ConfigEntry<KeyboardShortcut> unleashKey;

        public static void BindConfig(ConfigFile config)
        {
            unleashKey = config.Bind("Beast Gohan", "Unleash Key",
                new KeyboardShortcut(KeyCode.V),
                "Press at full Tension (100) to unleash Beast Gohan. Press again while Unleashed for the finisher.");
        }

        private CharacterBody body;
        /// <summary>
        /// Starting far in the past means the five-second out-of-combat test in FixedUpdate already
        /// passes at spawn.
        /// </summary>
        private float lastCombatTime = -99f;
        /// <summary>
        /// Both carries hold the fractional remainder between calls, so small amounts still add up
        /// to whole stacks: Add(0.4) three times gives 0.4, 0.8, then 1.2, which sets one stack and
        /// keeps 0.2.
        /// </summary>
        private float decayCarry;
        private float gainCarry;
        private bool wasAwakened;

        // Unleash state (server-driven, clients follow through the buffs).
        private float unleashRemaining;
        /// <summary>
        /// Grows each tick of a run and speeds up the drain in FixedUpdate.
        /// </summary>
        private float unleashElapsed;
        /// <summary>
        /// Caps how many seconds Feed can credit; it refills at 1.6 per second up to 1.6.
        /// </summary>
        private float feedBudget;
        private float stormTimer;

        // Instinct finisher window.
        public float instinctReadyTime;
        /// <summary>
        /// Written by WatchState on each machine when it first sees the Unleashed buff, so the
        /// finisher delay is timed locally rather than on the server.
        /// </summary>
        private float unleashSeenAt = -99f;

        /// <summary>
        /// Holds every enabled component; OnEnable and OnDisable keep it current.
        /// </summary>
        public static readonly List<GohanTension> instances = new List<GohanTension>();
        private bool seenUnleashed;

        public int Tension => (body && GohanBuffs.tensionBuff) ? body.GetBuffCount(GohanBuffs.tensionBuff) : 0;
        public bool Unleashed => body && GohanBuffs.unleashedBuff && body.HasBuff(GohanBuffs.unleashedBuff);
        public bool Exhausted => body && GohanBuffs.exhaustedBuff && body.HasBuff(GohanBuffs.exhaustedBuff);
        public bool Ready => !Unleashed && !Exhausted && Tension >= 100;

        public static int TensionOf(CharacterBody body) =>
            (body && GohanBuffs.tensionBuff) ? body.GetBuffCount(GohanBuffs.tensionBuff) : 0;
        public static bool SeethingOrMore(CharacterBody body) => body && ((GohanBuffs.unleashedBuff && body.HasBuff(GohanBuffs.unleashedBuff)) || TensionOf(body) >= 67);

        /// <summary>
        /// Because the gauge holds the run's remaining time as a percentage of 10 seconds, a
        /// reading of 47 means 4.7 s. The gauge is rounded up, so this can run up to 0.1 s ahead.
        /// </summary>
        public float UnleashSecondsLeft => Unleashed ? (Tension / 100f * 10f) : 0f; // The gauge is the timer

        public bool FinisherReady => Unleashed && Time.time - unleashSeenAt >= 0.75f;

        private void Awake() => body = GetComponent<CharacterBody>();

        private void OnEnable() => instances.Add(this);
        private void OnDisable() => instances.Remove(this);

        public void Add(float amount)
        {
            if (!NetworkServer.active || !body || !GohanBuffs.tensionBuff || amount <= 0f) return;
            // This is set before the Exhausted and Unleashed checks, so hits that add nothing
            // still hold off the decay.
            lastCombatTime = Time.time;
            if (Exhausted || Unleashed) return;
            var health = body.healthComponent;
            // Example: Add(2) at 40% combined health adds 3.
            if (health && health.combinedHealthFraction < 0.5f) amount *= 1.5f;
            gainCarry += amount;
            int whole = Mathf.FloorToInt(gainCarry);
            if (whole <= 0) return;
            gainCarry -= whole;
            Set(Tension + whole);
        }

        // The Unleash only lasts while the cannon is being fed, and only as fast as the cannon eats.
        public void Feed(float seconds)
        {
            if (!NetworkServer.active || !Unleashed || seconds <= 0f) return;
            lastCombatTime = Time.time;
            // Example: with a full budget of 1.6, Feed(1) credits 1 and leaves 0.6. A second
            // Feed(1) in the same tick credits only 0.6.
            float credited = Mathf.Min(seconds, feedBudget);
            if (credited <= 0f) return;
            feedBudget -= credited;
            unleashRemaining = Mathf.Min(10f, unleashRemaining + credited);
            SyncTimer();
        }

        // Dev hook (-gohanTension): jump the gauge straight to a value.
        public void DevSet(int value)
        {
            // Refused while Unleashed because the gauge is then the run's timer. Set clamps the
            // value, so out-of-range input lands on 0 or 100.
            if (!NetworkServer.active || !body || !GohanBuffs.tensionBuff || Unleashed) return;
            lastCombatTime = Time.time;
            Set(value);
        }

        // Dev hook (-gohanTension -1): fill it and unleash now, keeping whatever form is active.
        public void DevUnleash()
        {
            if (!NetworkServer.active || !body || !GohanBuffs.tensionBuff || Unleashed) return;
            lastCombatTime = Time.time;
            Set(100);
            var beast = EntityStateMachine.FindByCustomName(gameObject, "Beast");
            // This leaves an existing BeastUnleash state alone rather than restarting it.
            if (beast && !(beast.state is BeastUnleash)) beast.SetNextState(new BeastUnleash());
            Log.Info("[GohanTest] unleash (" + (beast ? "ok" : "no Beast machine") + ")");
        }

        public void MarkCombat() => lastCombatTime = Time.time;

        private void Set(int value)
        {
            value = Mathf.Clamp(value, 0, 100);
            // The clamp keeps the stack count in 0–100. The write is skipped when the count
            // already matches.
            if (body.GetBuffCount(GohanBuffs.tensionBuff) != value) body.SetBuffCount(GohanBuffs.tensionBuff.buffIndex, value);
        }

        private void SyncTimer()
        {
            // Example: 4.23 s remaining gives 42.3, which rounds up to a gauge of 43.
            Set(Mathf.CeilToInt(Mathf.Clamp01(unleashRemaining / 10f) * 100f));
        }

        // Super Beam Cannon: Awakened is spent, and an Unleash in progress is cut short.
        private float quietExhaustUntil = -1f;

        public void QuietExhaustion(float seconds)
        {
            // Taking the max means a shorter later call can never cut an open window short.
            quietExhaustUntil = Mathf.Max(quietExhaustUntil, Time.time + seconds);
        }

        public void SpendOnSuperBeam()
        {
            if (!NetworkServer.active || !body) return;
            bool wasAwakening = GohanBuffs.awakenBuff && body.HasBuff(GohanBuffs.awakenBuff);
            if (wasAwakening) body.ClearTimedBuffs(GohanBuffs.awakenBuff);
            Log.Info("[GohanSuperBeam] spent: awakened=" + wasAwakening + " unleashed=" + Unleashed + " -> exhausted");
            wasAwakened = false;

            // EndUnleash already applies Exhausted and zeroes the gauge, so returning here keeps
            // the debuff from being added twice.
            if (Unleashed) { EndUnleash(); return; } // End state handles the Exhausted debuff
            // With neither Awakened nor Unleashed active, the beam costs nothing and the gauge is
            // kept.
            if (wasAwakening && GohanBuffs.exhaustedBuff)
            {
                body.AddTimedBuff(GohanBuffs.exhaustedBuff, 5f);
                Set(0);
            }
        }

        public static GohanTension Of(CharacterBody body) => body ? body.GetComponent<GohanTension>() : null;

        private bool seenReady;
        private bool seenExhausted;

        private void Update()
        {
            if (!body) return;
            WatchState();
            // WatchState runs on every machine, but only the one with authority over the body
            // reads the key.
            if (!body.hasEffectiveAuthority || unleashKey == null) return;

            // Instinct finisher: with the Unleash already running, the same key ends it with the Spirit Bomb
            var key = unleashKey.Value.MainKey;
            if (key != KeyCode.None && Input.GetKeyDown(key))
            {
                if (Unleashed)
                {
                    if (!FinisherReady)
                    {
                        Log.Info("Beast finisher: not yet (" + (Time.time - unleashSeenAt).ToString("0.00") + "s into the Unleash)");
                        return;
                    }
                    var body = EntityStateMachine.FindByCustomName(gameObject, "Body");
                    if (body && !(body.state is BeastFinisher))
                    {
                        // Pain priority lets the finisher cut into most states. The call returns
                        // false when the current state refuses that priority, which the log
                        // reports.
                        bool ok = body.SetInterruptState(new BeastFinisher(), InterruptPriority.Pain);
                        Log.Info("Beast finisher: " + (ok ? "started" : "blocked by " + (body.state != null ? body.state.GetType().Name : "nothing")));
                    }
                }
                else if (Tension >= 100 && !Exhausted)
                {
                    var machine = EntityStateMachine.FindByCustomName(gameObject, "Beast");
                    if (machine && !(machine.state is BeastUnleash)) machine.SetNextState(new BeastUnleash());
                }
            }
        }

        /// <summary>
        /// NoInlining keeps these empty methods as real calls. Each one runs only on the frame its
        /// state first turns on.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SZReady() { }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SZExhausted() { }

        private void WatchState()
        {
            // Each block compares the current state with the last frame's value, so only the
            // rising edge acts.
            bool unleashedNow = Unleashed;
            if (unleashedNow && !seenUnleashed) unleashSeenAt = Time.time;
            seenUnleashed = unleashedNow;

            bool readyNow = Ready;
            if (readyNow && !seenReady) SZReady();
            seenReady = readyNow;

            bool exhaustedNow = Exhausted;
            if (exhaustedNow && !seenExhausted)
            {
                // A cannon's own cost arrives a few frames after the cast begins — not an Exhaustion
                if (Time.time >= quietExhaustUntil) SZExhausted();
            }
            seenExhausted = exhaustedNow;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !body || !GohanBuffs.tensionBuff) return;

            // Awakening fills the gauge: it reads 100 the frame it begins
            bool awakening = GohanBuffs.awakenBuff && body.HasBuff(GohanBuffs.awakenBuff);
            // The check fires only on the frame Awaken appears, so an Awakening that is already
            // running doesn't keep refilling a gauge that decays or is spent.
            if (awakening && !wasAwakened && !Unleashed && !Exhausted) Set(100);
            wasAwakened = awakening;

            if (Unleashed)
            {
                // The drain rate is 1 + 0.05 × elapsed seconds per second, so it reaches 1.5/s at
                // 10 s. Feeding can credit at most 1.6/s, so feeding fully can outpace the drain
                // only until about 12 s in.
                float step = Time.fixedDeltaTime;
                unleashElapsed += step;
                // The gauge doesn't drain while the cannon is firing.
                if (!SuperBeamCannon.IsActive(gameObject)) unleashRemaining -= (1f + unleashElapsed * 0.05f) * step;
                feedBudget = Mathf.Min(1.6f, feedBudget + 1.6f * step);
                // Returning here skips SyncTimer and the storm, so EndUnleash's zeroed gauge isn't
                // overwritten.
                if (unleashRemaining <= 0f) { EndUnleash(); return; }
                SyncTimer();
                LightningStorm();
                return;
            }

            // Out of combat: the gauge bleeds off
            if (!Exhausted && Time.time - lastCombatTime > 5f && Tension > 0)
            {
                decayCarry += 6f * Time.fixedDeltaTime;
                int whole = Mathf.FloorToInt(decayCarry);
                if (whole > 0) { decayCarry -= whole; Set(Tension - whole); }
            }
            else decayCarry = 0f;
        }

        // Continuous "ground" lightning: periodic strikes into nearby enemies
        private void LightningStorm()
        {
            stormTimer -= Time.fixedDeltaTime;
            if (stormTimer > 0f) return;
            // BeginUnleash sets the timer to 0.3, so the first strike lands 0.3 s in and later
            // ones follow every 0.7 s.
            stormTimer = 0.7f;

            var targets = FindEnemies(body.corePosition, 25f);
            if (targets.Count > 0)
            {
                // The int overload of Random.Range excludes its upper bound, so the index always
                // stays inside the list.
                var pick = targets[Random.Range(0, targets.Count)].transform.position;
                Strike(body.corePosition + Vector3.up * 0.8f, pick, 1.2f, 2.5f);
            }
        }

        public List<HurtBox> FindEnemies(Vector3 origin, float radius)
        {
            var list = new List<HurtBox>();
            var search = new SphereSearch
            {
                origin = origin,
                radius = radius,
                mask = LayerIndex.entityPrecise.mask,
                queryTriggerInteraction = QueryTriggerInteraction.UseGlobal
            };
            // Only enemy-team hurtboxes count, and only one per entity, so a creature with many
            // hurtboxes is no more likely to be picked.
            search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes(list);
            // Removes null entries and any hurtbox whose health component is missing or no longer
            // alive.
            list.RemoveAll(h => !h || !h.healthComponent || !h.healthComponent.alive);
            return list;
        }

        public void Strike(Vector3 from, Vector3 to, float coefficient, float radius)
        {
            // The effect arc is drawn from the start point to the impact point, then the blast
            // damages everything within the radius at full strength.
            if (GohanAssets.lightningArcEffect) EffectManager.SpawnEffect(GohanAssets.lightningArcEffect, new EffectData { start = from, origin = to }, true);

            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                position = to,
                radius = radius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = body.damage * coefficient,
                procCoefficient = 0.5f,
                crit = body.RollCrit(),
                damageType = DamageType.Generic,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();
        }

        // Unleash / Earth Shatter

        public void BeginUnleash()
        {
            // The guard requires a full gauge and no Exhausted buff, so one run can't stack on
            // another.
            if (!NetworkServer.active || Unleashed || Exhausted || Tension < 100) return;

            body.AddBuff(GohanBuffs.unleashedBuff);
            unleashRemaining = 10f;
            unleashElapsed = 0f;
            feedBudget = 1.6f;
            stormTimer = 0.3f;
            instinctReadyTime = 0f;
            // This writes the fresh 10 s back to the gauge as 100 before the opening blast fires.
            SyncTimer();

            // The opening shockwave deals four times base damage in 12 m, throws targets outward
            // and upward, and stuns them for one second.
            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                position = body.corePosition,
                radius = 12f,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = body.damage * 4f,
                baseForce = 2500f,
                bonusForce = Vector3.up * 1200f,
                procCoefficient = 1f,
                crit = body.RollCrit(),
                damageType = DamageType.Stun1s,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            }.Fire();

            if (GohanAssets.rushBurstEffect) EffectManager.SpawnEffect(GohanAssets.rushBurstEffect, new EffectData { origin = body.corePosition, scale = 12f }, true);
        }

        private void EndUnleash()
        {
            unleashRemaining = 0f;
            while (body.HasBuff(GohanBuffs.unleashedBuff)) body.RemoveBuff(GohanBuffs.unleashedBuff);
            body.AddTimedBuff(GohanBuffs.exhaustedBuff, 5f);
            Set(0);
        }

        // The finisher spends the Unleash
        public void BeginFinisher()
        {
            // Works only on the server during a run. It ends the run at once and applies the usual
            // Exhaustion.
            if (!NetworkServer.active || !Unleashed) return;
            EndUnleash();
        }
    }
}
