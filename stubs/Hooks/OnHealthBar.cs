// Stand-in for the MonoMod hook generator's On.RoR2.UI.HealthBar events (see HookList).

namespace On.RoR2.UI
{
    public static partial class HealthBar
    {
        public delegate void orig_UpdateHealthbar(global::RoR2.UI.HealthBar self, float deltaTime);
        public delegate void hook_UpdateHealthbar(orig_UpdateHealthbar orig, global::RoR2.UI.HealthBar self, float deltaTime);
        internal static readonly HookList<hook_UpdateHealthbar> updateHealthbar = new HookList<hook_UpdateHealthbar>();
        public static event hook_UpdateHealthbar UpdateHealthbar { add => updateHealthbar.Add(value); remove => updateHealthbar.Remove(value); }
    }
}
