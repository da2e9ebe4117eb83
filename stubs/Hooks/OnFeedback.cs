// Stand-in for the MonoMod hook generator's On.RoR2.MusicController and
// On.RoR2.PostProcessing.ScreenDamage events (see HookList).

namespace On.RoR2
{
    public static partial class MusicController
    {
        public delegate void orig_RecalculateHealth(global::RoR2.MusicController self, global::UnityEngine.GameObject playerObject);
        public delegate void hook_RecalculateHealth(orig_RecalculateHealth orig, global::RoR2.MusicController self, global::UnityEngine.GameObject playerObject);
        internal static readonly HookList<hook_RecalculateHealth> recalculateHealth = new HookList<hook_RecalculateHealth>();
        public static event hook_RecalculateHealth RecalculateHealth { add => recalculateHealth.Add(value); remove => recalculateHealth.Remove(value); }
    }
}

namespace On.RoR2.PostProcessing
{
    public static partial class ScreenDamage
    {
        public delegate void orig_Update(global::RoR2.PostProcessing.ScreenDamage self);
        public delegate void hook_Update(orig_Update orig, global::RoR2.PostProcessing.ScreenDamage self);
        internal static readonly HookList<hook_Update> update = new HookList<hook_Update>();
        public static event hook_Update Update { add => update.Add(value); remove => update.Remove(value); }
    }
}
