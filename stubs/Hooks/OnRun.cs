// Stand-in for the MonoMod hook generator's On.RoR2.* events on the director's and the
// interactables' methods (see HookList).

namespace On.RoR2
{
    public static partial class ClassicStageInfo
    {
        public delegate void orig_RebuildCards(global::RoR2.ClassicStageInfo self);
        public delegate void hook_RebuildCards(orig_RebuildCards orig, global::RoR2.ClassicStageInfo self);
        internal static readonly HookList<hook_RebuildCards> rebuildCards = new HookList<hook_RebuildCards>();
        public static event hook_RebuildCards RebuildCards { add => rebuildCards.Add(value); remove => rebuildCards.Remove(value); }
    }
    public static partial class PurchaseInteraction
    {
        public delegate global::RoR2.Interactability orig_GetInteractability(global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        public delegate global::RoR2.Interactability hook_GetInteractability(orig_GetInteractability orig, global::RoR2.PurchaseInteraction self, global::RoR2.Interactor activator);
        internal static readonly HookList<hook_GetInteractability> getInteractability = new HookList<hook_GetInteractability>();
        public static event hook_GetInteractability GetInteractability { add => getInteractability.Add(value); remove => getInteractability.Remove(value); }
    }
}
