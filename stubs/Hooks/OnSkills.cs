// Stand-in for the MonoMod hook generator's On.* events on the game's unlockable catalog, loadouts
// and skill menus: each event adds a hook around the stand-in method of the same name (see HookList).

namespace On.RoR2
{
    public static partial class UnlockableCatalog
    {
        public delegate void orig_GenerateUnlockableMetaData(global::RoR2.UnlockableDef[] unlockableDefs);
        public delegate void hook_GenerateUnlockableMetaData(orig_GenerateUnlockableMetaData orig, global::RoR2.UnlockableDef[] unlockableDefs);
        /// <summary>
        /// This internal list is not in MonoMod's generated class, and removing a hook takes out
        /// only its last equal entry, doing nothing for a hook that was never added.
        /// </summary>
        internal static readonly HookList<hook_GenerateUnlockableMetaData> generateUnlockableMetaData = new HookList<hook_GenerateUnlockableMetaData>();
        public static event hook_GenerateUnlockableMetaData GenerateUnlockableMetaData { add => generateUnlockableMetaData.Add(value); remove => generateUnlockableMetaData.Remove(value); }
    }

    public static partial class Loadout
    {
        public static partial class BodyLoadoutManager
        {
            public static partial class BodyLoadout
            {
                public delegate bool orig_IsSkillVariantLocked(global::RoR2.Loadout.BodyLoadoutManager.BodyLoadout self, int skillSlotIndex, global::RoR2.UserProfile userProfile);
                public delegate bool hook_IsSkillVariantLocked(orig_IsSkillVariantLocked orig, global::RoR2.Loadout.BodyLoadoutManager.BodyLoadout self, int skillSlotIndex, global::RoR2.UserProfile userProfile);
                internal static readonly HookList<hook_IsSkillVariantLocked> isSkillVariantLocked = new HookList<hook_IsSkillVariantLocked>();
                public static event hook_IsSkillVariantLocked IsSkillVariantLocked { add => isSkillVariantLocked.Add(value); remove => isSkillVariantLocked.Remove(value); }
            }
        }
    }
}

namespace On.RoR2.UI
{
    public static partial class LoadoutPanelController
    {
        public static partial class Row
        {
            public delegate global::RoR2.UI.LoadoutPanelController.Row orig_FromSkillSlot(global::RoR2.UI.LoadoutPanelController owner, global::RoR2.BodyIndex bodyIndex, int skillSlotIndex, global::RoR2.GenericSkill skillSlot);
            public delegate global::RoR2.UI.LoadoutPanelController.Row hook_FromSkillSlot(orig_FromSkillSlot orig, global::RoR2.UI.LoadoutPanelController owner, global::RoR2.BodyIndex bodyIndex, int skillSlotIndex, global::RoR2.GenericSkill skillSlot);
            internal static readonly HookList<hook_FromSkillSlot> fromSkillSlot = new HookList<hook_FromSkillSlot>();
            public static event hook_FromSkillSlot FromSkillSlot { add => fromSkillSlot.Add(value); remove => fromSkillSlot.Remove(value); }
            public delegate void orig_AddButton(global::RoR2.UI.LoadoutPanelController.Row self, global::RoR2.UI.LoadoutPanelController owner, global::UnityEngine.Sprite icon, string titleToken, string bodyToken, global::UnityEngine.Color tooltipColor, global::UnityEngine.Events.UnityAction callback, string unlockableName, global::RoR2.ViewablesCatalog.Node viewableNode, bool isWIP, int defIndex);
            public delegate void hook_AddButton(orig_AddButton orig, global::RoR2.UI.LoadoutPanelController.Row self, global::RoR2.UI.LoadoutPanelController owner, global::UnityEngine.Sprite icon, string titleToken, string bodyToken, global::UnityEngine.Color tooltipColor, global::UnityEngine.Events.UnityAction callback, string unlockableName, global::RoR2.ViewablesCatalog.Node viewableNode, bool isWIP, int defIndex);
            internal static readonly HookList<hook_AddButton> addButton = new HookList<hook_AddButton>();
            public static event hook_AddButton AddButton { add => addButton.Add(value); remove => addButton.Remove(value); }
        }
    }

    public static partial class CharacterSelectController
    {
        public delegate void orig_RebuildLocal(global::RoR2.UI.CharacterSelectController self, bool deselectButtons);
        public delegate void hook_RebuildLocal(orig_RebuildLocal orig, global::RoR2.UI.CharacterSelectController self, bool deselectButtons);
        internal static readonly HookList<hook_RebuildLocal> rebuildLocal = new HookList<hook_RebuildLocal>();
        public static event hook_RebuildLocal RebuildLocal { add => rebuildLocal.Add(value); remove => rebuildLocal.Remove(value); }
    }

    public static partial class SkillIcon
    {
        public delegate void orig_LateUpdate(global::RoR2.UI.SkillIcon self);
        public delegate void hook_LateUpdate(orig_LateUpdate orig, global::RoR2.UI.SkillIcon self);
        internal static readonly HookList<hook_LateUpdate> lateUpdate = new HookList<hook_LateUpdate>();
        public static event hook_LateUpdate LateUpdate { add => lateUpdate.Add(value); remove => lateUpdate.Remove(value); }
    }
}
