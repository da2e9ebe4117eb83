// Stand-in for the MonoMod hook generator's On.RoR2.* events on the game's equipment use: each event
// adds a hook around the stand-in method of the same name (see HookList).

namespace On.RoR2
{
    public static partial class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        internal static readonly HookList<hook_PerformEquipmentAction> performEquipmentAction = new HookList<hook_PerformEquipmentAction>();
        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => performEquipmentAction.Add(value); remove => performEquipmentAction.Remove(value); }
        public delegate void orig_CallCmdExecuteIfReady(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentSlot.NetUserTargetInfo netUserTargetInfo);
        public delegate void hook_CallCmdExecuteIfReady(orig_CallCmdExecuteIfReady orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentSlot.NetUserTargetInfo netUserTargetInfo);
        internal static readonly HookList<hook_CallCmdExecuteIfReady> callCmdExecuteIfReady = new HookList<hook_CallCmdExecuteIfReady>();
        public static event hook_CallCmdExecuteIfReady CallCmdExecuteIfReady { add => callCmdExecuteIfReady.Add(value); remove => callCmdExecuteIfReady.Remove(value); }
    }
}
