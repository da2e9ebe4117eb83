// Stand-in for the MonoMod hook generator's On.RoR2.* events on the game's methods: each event
// adds a hook around the stand-in method of the same name (see HookList).

namespace On.RoR2
{
    public static partial class CharacterBody
    {
        public delegate void orig_Awake(global::RoR2.CharacterBody self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.CharacterBody self);
        /// <summary>
        /// Unlike MonoMod's generated class, this one keeps each On event's hooks in an internal
        /// list, in the order they were added, and adding or removing a hook only edits that list.
        /// </summary>
        internal static readonly HookList<hook_Awake> awake = new HookList<hook_Awake>();
        public static event hook_Awake Awake { add => awake.Add(value); remove => awake.Remove(value); }
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterBody self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterBody self);
        internal static readonly HookList<hook_OnInventoryChanged> onInventoryChanged = new HookList<hook_OnInventoryChanged>();
        public static event hook_OnInventoryChanged OnInventoryChanged { add => onInventoryChanged.Add(value); remove => onInventoryChanged.Remove(value); }
        public delegate void orig_SetBuffCount(global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);
        public delegate void hook_SetBuffCount(orig_SetBuffCount orig, global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);
        internal static readonly HookList<hook_SetBuffCount> setBuffCount = new HookList<hook_SetBuffCount>();
        public static event hook_SetBuffCount SetBuffCount { add => setBuffCount.Add(value); remove => setBuffCount.Remove(value); }
        public delegate void orig_AddTimedBuff_BuffDef_float(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration);
        public delegate void hook_AddTimedBuff_BuffDef_float(orig_AddTimedBuff_BuffDef_float orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration);
        internal static readonly HookList<hook_AddTimedBuff_BuffDef_float> addTimedBuff_BuffDef_float = new HookList<hook_AddTimedBuff_BuffDef_float>();
        public static event hook_AddTimedBuff_BuffDef_float AddTimedBuff_BuffDef_float { add => addTimedBuff_BuffDef_float.Add(value); remove => addTimedBuff_BuffDef_float.Remove(value); }
        public delegate void orig_AddTimedBuff_BuffDef_float_int(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration, int maxStacks);
        public delegate void hook_AddTimedBuff_BuffDef_float_int(orig_AddTimedBuff_BuffDef_float_int orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration, int maxStacks);
        internal static readonly HookList<hook_AddTimedBuff_BuffDef_float_int> addTimedBuff_BuffDef_float_int = new HookList<hook_AddTimedBuff_BuffDef_float_int>();
        public static event hook_AddTimedBuff_BuffDef_float_int AddTimedBuff_BuffDef_float_int { add => addTimedBuff_BuffDef_float_int.Add(value); remove => addTimedBuff_BuffDef_float_int.Remove(value); }
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        internal static readonly HookList<hook_RecalculateStats> recalculateStats = new HookList<hook_RecalculateStats>();
        public static event hook_RecalculateStats RecalculateStats { add => recalculateStats.Add(value); remove => recalculateStats.Remove(value); }
    }
    public static partial class CharacterMaster
    {
        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterMaster self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterMaster self);
        internal static readonly HookList<hook_OnInventoryChanged> onInventoryChanged = new HookList<hook_OnInventoryChanged>();
        public static event hook_OnInventoryChanged OnInventoryChanged { add => onInventoryChanged.Add(value); remove => onInventoryChanged.Remove(value); }
    }
    public static partial class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        internal static readonly HookList<hook_TakeDamage> takeDamage = new HookList<hook_TakeDamage>();
        /// <summary>
        /// As with Awake, adding only stores the hook rather than detouring the game method.
        /// </summary>
        public static event hook_TakeDamage TakeDamage { add => takeDamage.Add(value); remove => takeDamage.Remove(value); }
        public delegate void orig_ServerFixedUpdate(global::RoR2.HealthComponent self, float deltaTime);
        public delegate void hook_ServerFixedUpdate(orig_ServerFixedUpdate orig, global::RoR2.HealthComponent self, float deltaTime);
        internal static readonly HookList<hook_ServerFixedUpdate> serverFixedUpdate = new HookList<hook_ServerFixedUpdate>();
        public static event hook_ServerFixedUpdate ServerFixedUpdate { add => serverFixedUpdate.Add(value); remove => serverFixedUpdate.Remove(value); }
    }
    public static partial class GlobalEventManager
    {
        public delegate void orig_OnHitEnemy(global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        public delegate void hook_OnHitEnemy(orig_OnHitEnemy orig, global::RoR2.GlobalEventManager self, global::RoR2.DamageInfo damageInfo, global::UnityEngine.GameObject victim);
        internal static readonly HookList<hook_OnHitEnemy> onHitEnemy = new HookList<hook_OnHitEnemy>();
        public static event hook_OnHitEnemy OnHitEnemy { add => onHitEnemy.Add(value); remove => onHitEnemy.Remove(value); }
    }
    public static partial class DotController
    {
        public delegate void orig_InflictDot_refInflictDotInfo(ref global::RoR2.InflictDotInfo inflictDotInfo);
        public delegate void hook_InflictDot_refInflictDotInfo(orig_InflictDot_refInflictDotInfo orig, ref global::RoR2.InflictDotInfo inflictDotInfo);
        internal static readonly HookList<hook_InflictDot_refInflictDotInfo> inflictDot_refInflictDotInfo = new HookList<hook_InflictDot_refInflictDotInfo>();
        public static event hook_InflictDot_refInflictDotInfo InflictDot_refInflictDotInfo { add => inflictDot_refInflictDotInfo.Add(value); remove => inflictDot_refInflictDotInfo.Remove(value); }
        public delegate void orig_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1(global::RoR2.DotController self, global::UnityEngine.GameObject attackerObject, float duration, global::RoR2.HurtBox hitHurtBox, global::RoR2.DotController.DotIndex dotIndex, float damageMultiplier, global::RoR2.ProcChainMask procChainMask, uint? maxStacksFromAttacker, float? totalDamage, global::RoR2.DotController.DotIndex? preUpgradeDotIndex);
        public delegate void hook_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1(orig_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 orig, global::RoR2.DotController self, global::UnityEngine.GameObject attackerObject, float duration, global::RoR2.HurtBox hitHurtBox, global::RoR2.DotController.DotIndex dotIndex, float damageMultiplier, global::RoR2.ProcChainMask procChainMask, uint? maxStacksFromAttacker, float? totalDamage, global::RoR2.DotController.DotIndex? preUpgradeDotIndex);
        internal static readonly HookList<hook_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1> addDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 = new HookList<hook_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1>();
        public static event hook_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 { add => addDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1.Add(value); remove => addDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1.Remove(value); }
        public delegate void orig_OnDotStackAddedServer(global::RoR2.DotController self, global::RoR2.DotController.DotStack dotStack);
        public delegate void hook_OnDotStackAddedServer(orig_OnDotStackAddedServer orig, global::RoR2.DotController self, global::RoR2.DotController.DotStack dotStack);
        internal static readonly HookList<hook_OnDotStackAddedServer> onDotStackAddedServer = new HookList<hook_OnDotStackAddedServer>();
        public static event hook_OnDotStackAddedServer OnDotStackAddedServer { add => onDotStackAddedServer.Add(value); remove => onDotStackAddedServer.Remove(value); }
        public delegate void orig_OnDestroy(global::RoR2.DotController self);
        public delegate void hook_OnDestroy(orig_OnDestroy orig, global::RoR2.DotController self);
        internal static readonly HookList<hook_OnDestroy> onDestroy = new HookList<hook_OnDestroy>();
        public static event hook_OnDestroy OnDestroy { add => onDestroy.Add(value); remove => onDestroy.Remove(value); }
    }
}

namespace On.RoR2.UI.LogBook
{
    public static partial class LogBookController
    {
        public delegate bool orig_CanSelectItemEntry(global::RoR2.ItemDef itemDef, global::System.Collections.Generic.Dictionary<global::RoR2.ExpansionManagement.ExpansionDef, bool> expansionAvailability);
        public delegate bool hook_CanSelectItemEntry(orig_CanSelectItemEntry orig, global::RoR2.ItemDef itemDef, global::System.Collections.Generic.Dictionary<global::RoR2.ExpansionManagement.ExpansionDef, bool> expansionAvailability);
        internal static readonly HookList<hook_CanSelectItemEntry> canSelectItemEntry = new HookList<hook_CanSelectItemEntry>();
        public static event hook_CanSelectItemEntry CanSelectItemEntry { add => canSelectItemEntry.Add(value); remove => canSelectItemEntry.Remove(value); }
    }
}
