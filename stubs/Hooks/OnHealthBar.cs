// Stand-in for the MonoMod hook generator's On.RoR2.UI.HealthBar events and the health bar values'
// On.RoR2.HealthComponent event (see HookList).

namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate global::RoR2.HealthComponent.HealthBarValues orig_GetHealthBarValues(global::RoR2.HealthComponent self);
        public delegate global::RoR2.HealthComponent.HealthBarValues hook_GetHealthBarValues(orig_GetHealthBarValues orig, global::RoR2.HealthComponent self);
        internal static readonly HookList<hook_GetHealthBarValues> getHealthBarValues = new HookList<hook_GetHealthBarValues>();
        public static event hook_GetHealthBarValues GetHealthBarValues { add => getHealthBarValues.Add(value); remove => getHealthBarValues.Remove(value); }
    }
}

namespace On.RoR2.UI
{
    public static partial class HealthBar
    {
        public delegate void orig_UpdateHealthbar(global::RoR2.UI.HealthBar self, float deltaTime);
        public delegate void hook_UpdateHealthbar(orig_UpdateHealthbar orig, global::RoR2.UI.HealthBar self, float deltaTime);
        internal static readonly HookList<hook_UpdateHealthbar> updateHealthbar = new HookList<hook_UpdateHealthbar>();
        public static event hook_UpdateHealthbar UpdateHealthbar { add => updateHealthbar.Add(value); remove => updateHealthbar.Remove(value); }
        public delegate void orig_ApplyBars(global::RoR2.UI.HealthBar self);
        public delegate void hook_ApplyBars(orig_ApplyBars orig, global::RoR2.UI.HealthBar self);
        internal static readonly HookList<hook_ApplyBars> applyBars = new HookList<hook_ApplyBars>();
        public static event hook_ApplyBars ApplyBars { add => applyBars.Add(value); remove => applyBars.Remove(value); }
    }
}
