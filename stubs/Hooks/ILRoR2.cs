// Stand-in for the MonoMod hook generator's IL.RoR2.* events: adding a manipulator rewrites the
// IL of the stand-in method's body (see MonoMod.Cil.ILHookedMethod).
using MonoMod.Cil;

namespace IL.RoR2
{
    public static class CharacterBody
    {
        public static event ILContext.Manipulator RecalculateStats
        {
            add => global::RoR2.CharacterBody.RecalculateStatsIL.Add(value);
            remove => global::RoR2.CharacterBody.RecalculateStatsIL.Remove(value);
        }
    }
}
