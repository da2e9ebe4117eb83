// Stand-in for the MonoMod hook generator's On.RoR2.* events on the model overlays (see HookList).

namespace On.RoR2
{
    public static partial class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);
        internal static readonly HookList<hook_UpdateOverlays> updateOverlays = new HookList<hook_UpdateOverlays>();
        public static event hook_UpdateOverlays UpdateOverlays { add => updateOverlays.Add(value); remove => updateOverlays.Remove(value); }
    }
}
