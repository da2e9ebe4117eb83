// Stand-in for the game's buffs: BuffDef, the buff catalog and the game's own buffs the plug-in reads.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public Sprite iconSprite;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isCooldown, isHidden;
        [NonSerialized] public BuffIndex buffIndex = BuffIndex.None;
    }

    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
    }

    public static class BuffCatalog
    {
        static BuffDef[] buffDefs = Array.Empty<BuffDef>();
        public static int buffCount => buffDefs.Length;

        internal static void Init(IEnumerable<BuffDef> defs)
        {
            buffDefs = defs.Distinct().ToArray();
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
        }

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < buffDefs.Length ? buffDefs[(int)index] : null;
    }

    public static partial class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef AffixBlue = Def("bdEliteLightning", false, false);
            public static readonly BuffDef Bleeding = Def("bdBleeding", true, true);
            public static readonly BuffDef CrocoRegen = Def("bdCrocoRegen", true, false);

            static BuffDef Def(string name, bool canStack, bool isDebuff)
            {
                var def = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/" + name.Substring(2));
                def.name = name;
                def.canStack = canStack;
                def.isDebuff = isDebuff;
                return def;
            }

            internal static BuffDef[] all => new[] { AffixBlue, Bleeding, CrocoRegen };
        }
    }
}
