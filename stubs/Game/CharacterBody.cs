// Stand-in for the game's CharacterBody: base and level stats turned into the body's stats by
// RecalculateStats (with R2API's stat arguments and the blue affix rule), buffs and timed buffs,
// combat and danger timers, and the item behaviours that hang off the body.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class CharacterBody : NetworkBehaviour
    {
        public class ItemBehavior : MonoBehaviour
        {
            public CharacterBody body;
            public int stack;
        }

        public class TimedBuff
        {
            public BuffIndex buffIndex;
            public float timer;
        }

        public static event Action<CharacterBody> onBodyStartGlobal, onBodyDestroyGlobal;

        public string baseNameToken = "", subtitleNameToken = "";
        public float baseMaxHealth = 100, levelMaxHealth = 30, baseRegen = 1, levelRegen = 0.2f, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed = 7, levelMoveSpeed, baseAcceleration = 80, baseJumpPower = 15, levelJumpPower;
        public float baseDamage = 12, levelDamage = 2.4f, baseAttackSpeed = 1, levelAttackSpeed, baseCrit = 1, levelCrit;
        public float baseArmor, levelArmor, sprintingSpeedMultiplier = 1.45f;
        public Transform coreTransform, aimOriginTransform;
        public Texture portraitIcon;
        public BodyIndex bodyIndex = BodyIndex.None;

        /// <summary>
        /// Nothing in this stub raises the level, so it stays at 1 unless set from outside, unlike
        /// the game, which takes the body's level from its team's level when stats are
        /// recalculated.
        /// </summary>
        public float level { get; set; } = 1;
        public float maxHealth { get; set; }
        public float maxShield { get; set; }
        public float barrierDecayRate { get; set; }
        public float regen { get; set; }
        public float moveSpeed { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float crit { get; set; }
        public float critMultiplier { get; set; } = 2;
        public float armor { get; set; }
        public float bleedChance { get; set; }
        public float cursePenalty { get; set; } = 1;
        /// <summary>
        /// Setting this only stores the value in this stub, unlike the game, whose setter
        /// recomputes the stats when sprinting changes; callers here must mark the stats dirty
        /// themselves, as BaseAI.Drive does right after changing it.
        /// </summary>
        public bool isSprinting { get; set; }
        public bool statsDirty { get; set; } = true;

        [NonSerialized] int[] buffs = Array.Empty<int>();
        [NonSerialized] public List<TimedBuff> timedBuffs = new List<TimedBuff>();
        public float outOfCombatStopwatch = float.PositiveInfinity;
        public float outOfDangerStopwatch { get; set; } = float.PositiveInfinity;
        public bool outOfCombat => outOfCombatStopwatch >= 5f;
        public bool outOfDanger => outOfDangerStopwatch >= 7f;

        public CharacterMaster master { get; internal set; }
        public Inventory inventory => master ? master.inventory : gameObject.FindComponent<Inventory>();
        public HealthComponent healthComponent => gameObject.FindComponent<HealthComponent>();
        public TeamComponent teamComponent => gameObject.FindComponent<TeamComponent>();
        public TeamIndex teamIndex => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position;
        public Vector3 footPosition => transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : corePosition;
        public float radius { get; set; } = 1;
        public float bestFitRadius => radius;
        public Run.FixedTimeStamp localStartTime { get; private set; } = Run.FixedTimeStamp.now;

        protected void Awake()
        {
            // The hook chain ends in an empty body in this stub, unlike the game's Awake, which
            // sets up the body's parts and sizes its buff counts to the catalog; here
            // SetBuffCountBody grows the counts on first use instead.
            global::On.RoR2.CharacterBody.awake.Chain<global::On.RoR2.CharacterBody.orig_Awake>(self => { }, (h, o) => s => h(o, s))(this);
        }

        protected void Start()
        {
            RecalculateStats();
            onBodyStartGlobal?.Invoke(this);
        }

        protected void OnDestroy() => onBodyDestroyGlobal?.Invoke(this);

        protected void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            outOfCombatStopwatch += dt;
            outOfDangerStopwatch += dt;
            foreach (var timed in timedBuffs.ToArray())
            {
                timed.timer -= dt;
                if (timed.timer > 0) continue;
                timedBuffs.Remove(timed);
                RemoveBuff(timed.buffIndex);
            }
            if (statsDirty) RecalculateStats();
            UpdateAllTemporaryVisualEffects();
        }

        public void OnTakeDamage() { outOfCombatStopwatch = 0; outOfDangerStopwatch = 0; }
        public void OnDamageDealt() => outOfCombatStopwatch = 0;

        public void OnInventoryChanged() => global::On.RoR2.CharacterBody.onInventoryChanged.Chain<global::On.RoR2.CharacterBody.orig_OnInventoryChanged>(
            self => self.statsDirty = true, (h, o) => s => h(o, s))(this);

        // Buffs
        public int GetBuffCount(BuffIndex index) => index >= 0 && (int)index < buffs.Length ? buffs[(int)index] : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;

        public void SetBuffCount(BuffIndex buffType, int newCount) => global::On.RoR2.CharacterBody.setBuffCount.Chain<global::On.RoR2.CharacterBody.orig_SetBuffCount>(
            (self, index, count) => self.SetBuffCountBody(index, count), (h, o) => (s, i, c) => h(o, s, i, c))(this, buffType, newCount);

        void SetBuffCountBody(BuffIndex index, int count)
        {
            if (index < 0) return;
            if (buffs.Length <= (int)index) Array.Resize(ref buffs, Math.Max(BuffCatalog.buffCount, (int)index + 1));
            buffs[(int)index] = Math.Max(0, count);
            statsDirty = true;
        }

        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void AddBuff(BuffIndex index)
        {
            var def = BuffCatalog.GetBuffDef(index);
            if (!def || (!def.canStack && HasBuff(index))) return;
            SetBuffCount(index, GetBuffCount(index) + 1);
        }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        public void RemoveBuff(BuffIndex index)
        {
            if (HasBuff(index)) SetBuffCount(index, GetBuffCount(index) - 1);
        }

        public void AddTimedBuff(BuffDef buffDef, float duration) => global::On.RoR2.CharacterBody.addTimedBuff_BuffDef_float.Chain<global::On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float>(
            (self, def, time) => self.AddTimedBuffBody(def, time, int.MaxValue), (h, o) => (s, d, t) => h(o, s, d, t))(this, buffDef, duration);

        public void AddTimedBuff(BuffDef buffDef, float duration, int maxStacks) => global::On.RoR2.CharacterBody.addTimedBuff_BuffDef_float_int.Chain<global::On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float_int>(
            (self, def, time, max) => self.AddTimedBuffBody(def, time, max), (h, o) => (s, d, t, m) => h(o, s, d, t, m))(this, buffDef, duration, maxStacks);

        /// <summary>A stacking buff gets one more timed stack up to maxStacks, else the shortest timer is renewed; a non-stacking buff's timer is extended.</summary>
        void AddTimedBuffBody(BuffDef def, float duration, int maxStacks)
        {
            if (!def) return;
            var index = def.buffIndex;
            var existing = timedBuffs.Where(t => t.buffIndex == index).OrderBy(t => t.timer).ToList();
            if (def.canStack && existing.Count < maxStacks || existing.Count == 0)
            {
                timedBuffs.Add(new TimedBuff { buffIndex = index, timer = duration });
                AddBuff(index);
                return;
            }
            var renewed = existing[0];
            renewed.timer = def.canStack ? duration : Math.Max(renewed.timer, duration);
        }

        public void MarkAllStatsDirty() => statsDirty = true;

        // Stats
        internal static readonly MonoMod.Cil.ILHookedMethod<Action<CharacterBody>> RecalculateStatsIL =
            new MonoMod.Cil.ILHookedMethod<Action<CharacterBody>>(typeof(CharacterBody).GetMethod(nameof(RecalculateStatsBody), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));

        public void RecalculateStats() => global::On.RoR2.CharacterBody.recalculateStats.Chain<global::On.RoR2.CharacterBody.orig_RecalculateStats>(
            self => RecalculateStatsIL.Invoke(self), (h, o) => s => h(o, s))(this);

        /// <summary>Each stat is (base + level term + R2API's additions) times (1 + R2API's multiplier), as R2API documents them.</summary>
        void RecalculateStatsBody()
        {
            statsDirty = false;
            float oldMaxHealth = maxHealth, oldMaxShield = maxShield;
            // Only R2API's arguments, the two boost items, the blue affix and the regenerative
            // buff feed the stats in this stub, unlike the game, which also folds in many other
            // items and buffs.
            var args = R2API.RecalculateStatsAPI.Collect(this);
            float levels = level - 1;
            // The game's hidden boost items add 10% health or damage each.
            int boostHp = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.BoostHp) : 0, boostDamage = inventory ? inventory.GetItemCountEffective(RoR2Content.Items.BoostDamage) : 0;
            maxHealth = (baseMaxHealth + levelMaxHealth * levels + args.baseHealthAdd + args.levelHealthAdd * levels) * (1 + args.healthMultAdd + 0.1f * boostHp);
            maxShield = (baseMaxShield + levelMaxShield * levels + args.baseShieldAdd + args.levelShieldAdd * levels) * (1 + args.shieldMultAdd);
            // The blue affix turns half of max health into shield.
            float blueShare = HasBuff(RoR2Content.Buffs.AffixBlue) ? maxHealth * 0.5f : 0f;
            maxHealth -= blueShare;
            maxShield += blueShare;
            regen = (baseRegen + levelRegen * levels + args.baseRegenAdd + args.levelRegenAdd * levels) * (1 + args.regenMultAdd);
            // Each stack of the regenerative buff heals 10% of max health a second.
            regen += maxHealth * 0.1f * GetBuffCount(RoR2Content.Buffs.CrocoRegen);
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * levels + args.baseMoveSpeedAdd + args.levelMoveSpeedAdd * levels) * (1 + args.moveSpeedMultAdd) / (1 + args.moveSpeedReductionMultAdd);
            if (isSprinting) moveSpeed *= sprintingSpeedMultiplier;
            acceleration = baseMoveSpeed > 0 ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            jumpPower = (baseJumpPower + levelJumpPower * levels + args.baseJumpPowerAdd + args.levelJumpPowerAdd * levels) * (1 + args.jumpPowerMultAdd);
            damage = (baseDamage + levelDamage * levels + args.baseDamageAdd + args.levelDamageAdd * levels) * (1 + args.damageMultAdd + 0.1f * boostDamage);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * levels + args.baseAttackSpeedAdd + args.levelAttackSpeedAdd * levels) * (1 + args.attackSpeedMultAdd) / (1 + args.attackSpeedReductionMultAdd);
            crit = baseCrit + levelCrit * levels + args.critAdd + args.levelCritAdd * levels;
            critMultiplier = 2 + args.critDamageMultAdd;
            armor = (baseArmor + levelArmor * levels + args.armorAdd + args.levelArmorAdd * levels) * (1 + args.armorMultAdd);
            bleedChance = args.bleedChanceAdd;
            cursePenalty = 1 + args.baseCurseAdd;
            ApplySkillCooldowns(args);
            var health = healthComponent;
            if (health)
            {
                // Raising max health or shield raises the current value by as much; lowering it caps the current value.
                health.health = Mathf.Clamp(health.health + Math.Max(0, maxHealth - oldMaxHealth), 0, maxHealth);
                health.shield = Mathf.Clamp(health.shield + Math.Max(0, maxShield - oldMaxShield), 0, maxShield);
            }
        }

        partial void ApplySkillCooldowns(R2API.RecalculateStatsAPI.StatHookEventArgs args);
    }

    public enum HullClassification { Human, Golem }
    public enum BodyIndex { None = -1 }
}
