// Stand-in for the host: the game's CharacterBody, a character's stats (recomputed with the stat hooks), buffs and parts (the game can't be had here).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterBody : UnityEngine.Networking.NetworkBehaviour
    {
        // ---- set on the prefab ----
        public string baseNameToken;
        public string subtitleNameToken;
        public Color bodyColor = Color.white;
        public Texture portraitIcon;
        public GameObject _defaultCrosshairPrefab;
        public GameObject preferredPodPrefab;
        public SerializableEntityStateType preferredInitialStateType;
        public Transform coreTransform;
        public Transform aimOriginTransform;
        public bool isChampion;

        public float baseMaxHealth = 100f, levelMaxHealth;
        public float baseMaxShield, levelMaxShield;
        public float baseRegen, levelRegen;
        public float baseArmor, levelArmor;
        public float baseDamage = 12f, levelDamage;
        public float baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit;
        public float baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAcceleration = 80f;
        public float baseJumpPower = 15f, levelJumpPower;
        public int baseJumpCount = 1;
        public float sprintingSpeedMultiplier = 1.45f;

        // ---- computed by RecalculateStats ----
        public float level { get; private set; } = 1f;
        public float maxHealth { get; private set; }
        public float maxShield { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float attackSpeed { get; private set; }
        public float crit { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }
        // The skills' cooldowns are scaled by this (1 + the stat hooks' cooldownMultAdd).
        internal float cooldownScale { get; private set; } = 1f;

        private bool statsDirty = true;
        private bool statsComputed;

        // ---- parts, found on Awake ----
        public HealthComponent healthComponent { get; private set; }
        public TeamComponent teamComponent { get; private set; }
        public CharacterMotor characterMotor { get; private set; }
        public CharacterDirection characterDirection { get; private set; }
        public InputBankTest inputBank { get; private set; }
        public SkillLocator skillLocator { get; private set; }
        public ModelLocator modelLocator { get; private set; }

        // The master that spawned the body (CharacterMaster.SpawnBody).
        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : null;
        public bool isBoss => master && master.isBoss;

        public bool hasEffectiveAuthority => Util.HasEffectiveAuthority(gameObject);

        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition
        {
            get
            {
                Vector3 position = transform.position;
                if (characterMotor) position.y -= characterMotor.capsuleHeight * 0.5f;
                return position;
            }
        }
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position;

        public float radius
        {
            get
            {
                CapsuleCollider capsule = GetComponent<CapsuleCollider>();
                return capsule ? capsule.radius : 0.5f;
            }
        }
        public float bestFitRadius => Mathf.Max(radius, characterMotor ? characterMotor.capsuleHeight * 0.5f : 0f);

        private bool sprinting;
        public bool isSprinting
        {
            get => sprinting;
            set
            {
                if (sprinting == value) return;
                sprinting = value;
                statsDirty = true;
            }
        }

        private float spreadBloom;
        public void AddSpreadBloom(float value) => spreadBloom = Mathf.Clamp01(spreadBloom + value);

        private void Awake()
        {
            FindParts();
            buffs = new int[0];
            timedBuffs = new List<TimedBuff>();
        }

        // The parts are looked up again on Start, for those added after the body.
        private void FindParts()
        {
            healthComponent = GetComponent<HealthComponent>();
            teamComponent = GetComponent<TeamComponent>();
            characterMotor = GetComponent<CharacterMotor>();
            characterDirection = GetComponent<CharacterDirection>();
            inputBank = GetComponent<InputBankTest>();
            skillLocator = GetComponent<SkillLocator>();
            modelLocator = GetComponent<ModelLocator>();
        }

        private void Start()
        {
            FindParts();
            if (statsDirty) { statsDirty = false; RecalculateStats(); }
        }

        private void FixedUpdate()
        {
            UpdateTimedBuffs(Time.fixedDeltaTime);
            if (statsDirty) { statsDirty = false; RecalculateStats(); }
        }

        private void Update() => spreadBloom = Mathf.Max(0f, spreadBloom - Time.deltaTime);

        // ---- stats ----

        public void MarkAllStatsDirty() => statsDirty = true;

        public void RecalculateStats() => On.RoR2.CharacterBody.CallRecalculateStats(this, self => self.RecalculateStatsOrig());

        // The game's rule: each stat is its base plus its growth per level past the first; R2API's hook then adds its
        // sums: damage, attack speed and move speed are multiplied by (1 + mult), move speed divided by
        // (1 + reduction), armor added; sprinting speeds up; the feathers give extra jumps.
        private void RecalculateStatsOrig()
        {
            // level is never changed in this stub, so l stays 0 and each per-level growth adds
            // nothing; in the game a body's level follows its team's experience.
            float l = level - 1f;
            // Only the base values, the R2API hook's sums, sprinting and feathers count in this
            // stub; the game's own recalculation also applies the effects of many items and buffs.
            R2API.RecalculateStatsAPI.StatHookEventArgs args = R2API.RecalculateStatsAPI.Collect(this);

            float oldMaxHealth = maxHealth;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            maxShield = baseMaxShield + levelMaxShield * l;
            regen = baseRegen + levelRegen * l;
            armor = baseArmor + levelArmor * l + args.armorAdd;
            damage = (baseDamage + levelDamage * l) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * l) * (1f + args.attackSpeedMultAdd);
            crit = baseCrit + levelCrit * l;
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * l) * (1f + args.moveSpeedMultAdd) / (1f + args.moveSpeedReductionMultAdd);
            if (isSprinting) moveSpeed *= sprintingSpeedMultiplier;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * l;
            maxJumpCount = baseJumpCount + (inventory ? inventory.GetItemCount(RoR2Content.Items.Feather) : 0);
            cooldownScale = Mathf.Max(0f, 1f + args.cooldownMultAdd);

            // A fresh body starts full; afterwards added max health is added to health too.
            if (healthComponent)
            {
                if (!statsComputed)
                {
                    healthComponent.health = maxHealth;
                    healthComponent.shield = maxShield;
                }
                else if (maxHealth > oldMaxHealth && healthComponent.alive) healthComponent.health += maxHealth - oldMaxHealth;
                healthComponent.health = Mathf.Min(healthComponent.health, maxHealth);
                healthComponent.shield = Mathf.Min(healthComponent.shield, maxShield);
            }
            statsComputed = true;
        }

        public bool RollCrit() => Util.CheckRoll(crit, master);

        // ---- buffs ----

        private struct TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        private int[] buffs = new int[0];
        private List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public int GetBuffCount(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffs.Length ? buffs[(int)buffIndex] : 0;
        public int GetBuffCount(BuffDef buffDef) => buffDef ? GetBuffCount(buffDef.buffIndex) : 0;
        public bool HasBuff(BuffIndex buffIndex) => GetBuffCount(buffIndex) > 0;
        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void SetBuffCount(BuffIndex buffIndex, int newCount)
        {
            if (buffIndex < 0) return;
            if ((int)buffIndex >= buffs.Length) System.Array.Resize(ref buffs, Mathf.Max((int)buffIndex + 1, BuffCatalog.buffCount));
            newCount = Mathf.Max(0, newCount);
            if (buffs[(int)buffIndex] == newCount) return;
            buffs[(int)buffIndex] = newCount;
            statsDirty = true;
        }

        // A buff that cannot stack stays at one.
        public void AddBuff(BuffIndex buffIndex)
        {
            BuffDef def = BuffCatalog.GetBuffDef(buffIndex);
            if (!def) return;
            int count = GetBuffCount(buffIndex);
            if (!def.canStack && count > 0) return;
            SetBuffCount(buffIndex, count + 1);
        }

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef) AddBuff(buffDef.buffIndex);
        }

        public void RemoveBuff(BuffIndex buffIndex) => SetBuffCount(buffIndex, GetBuffCount(buffIndex) - 1);

        public void RemoveBuff(BuffDef buffDef)
        {
            if (buffDef) RemoveBuff(buffDef.buffIndex);
        }

        // A stacking buff gets one more stack with its own timer; another one keeps one stack whose timer is
        // refreshed to the longer of the two.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef || buffDef.buffIndex < 0) return;
            BuffIndex index = buffDef.buffIndex;
            if (!buffDef.canStack)
            {
                for (int i = 0; i < timedBuffs.Count; i++)
                {
                    if (timedBuffs[i].buffIndex != index) continue;
                    timedBuffs[i] = new TimedBuff { buffIndex = index, timer = Mathf.Max(timedBuffs[i].timer, duration) };
                    if (!HasBuff(index)) AddBuff(index);
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
            AddBuff(index);
        }

        public void ClearTimedBuffs(BuffDef buffDef)
        {
            if (buffDef) ClearTimedBuffs(buffDef.buffIndex);
        }

        public void ClearTimedBuffs(BuffIndex buffIndex)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (timedBuffs[i].buffIndex != buffIndex) continue;
                timedBuffs.RemoveAt(i);
                RemoveBuff(buffIndex);
            }
        }

        private void UpdateTimedBuffs(float deltaTime)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff t = timedBuffs[i];
                t.timer -= deltaTime;
                if (t.timer > 0f) { timedBuffs[i] = t; continue; }
                timedBuffs.RemoveAt(i);
                RemoveBuff(t.buffIndex);
            }
        }

        // For the host's status: each buff the body has, with its count.
        internal IEnumerable<KeyValuePair<BuffDef, int>> ActiveBuffs()
        {
            for (int i = 0; i < buffs.Length; i++)
                if (buffs[i] > 0) yield return new KeyValuePair<BuffDef, int>(BuffCatalog.GetBuffDef((BuffIndex)i), buffs[i]);
        }

        // ---- events the game calls, patched by name ----

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnSkillActivated(GenericSkill skill)
        {
        }

        // The body starts dying: it stops sprinting and its motor stops steering it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void OnDeathStart()
        {
            isSprinting = false;
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
        }
    }
}
