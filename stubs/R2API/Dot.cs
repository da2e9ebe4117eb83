// Stand-in for R2API's DotAPI (custom DoTs get the indices after the game's) and ColorsAPI (custom
// damage colours get the indices after the game's).
using System;
using RoR2;
using UnityEngine;

namespace R2API
{
    public static class DotAPI
    {
        public static DotController.DotIndex RegisterDotDef(DotController.DotDef dotDef)
        {
            Array.Resize(ref DotController.dotDefs, DotController.dotDefs.Length + 1);
            DotController.dotDefs[DotController.dotDefs.Length - 1] = dotDef;
            return (DotController.DotIndex)(DotController.dotDefs.Length - 1);
        }

        public static DotController.DotIndex RegisterDotDef(float interval, float damageCoefficient, DamageColorIndex colorIndex, BuffDef associatedBuff = null) =>
            RegisterDotDef(new DotController.DotDef { interval = interval, damageCoefficient = damageCoefficient, damageColorIndex = colorIndex, associatedBuff = associatedBuff });
    }

    public static class ColorsAPI
    {
        static byte registered;
        public static DamageColorIndex RegisterDamageColor(Color color) => DamageColorIndex.Count + registered++;
    }
}
