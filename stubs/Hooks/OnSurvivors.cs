// Stand-in for the MonoMod hook generator's On.RoR2.* events on Acrid's damage type controller and the
// body's temporary visual effects (see HookList).

namespace On.RoR2
{
    public static partial class CrocoDamageTypeController
    {
        public delegate global::RoR2.DamageTypeCombo orig_GetDamageType(global::RoR2.CrocoDamageTypeController self);
        public delegate global::RoR2.DamageTypeCombo hook_GetDamageType(orig_GetDamageType orig, global::RoR2.CrocoDamageTypeController self);
        internal static readonly HookList<hook_GetDamageType> getDamageType = new HookList<hook_GetDamageType>();
        public static event hook_GetDamageType GetDamageType { add => getDamageType.Add(value); remove => getDamageType.Remove(value); }
    }

    public static partial class CharacterBody
    {
        public delegate void orig_UpdateAllTemporaryVisualEffects(global::RoR2.CharacterBody self);
        public delegate void hook_UpdateAllTemporaryVisualEffects(orig_UpdateAllTemporaryVisualEffects orig, global::RoR2.CharacterBody self);
        internal static readonly HookList<hook_UpdateAllTemporaryVisualEffects> updateAllTemporaryVisualEffects = new HookList<hook_UpdateAllTemporaryVisualEffects>();
        public static event hook_UpdateAllTemporaryVisualEffects UpdateAllTemporaryVisualEffects { add => updateAllTemporaryVisualEffects.Add(value); remove => updateAllTemporaryVisualEffects.Remove(value); }
    }
}
