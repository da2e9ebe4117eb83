// Stand-in for the game's content load and catalogs: ContentManager.LoadContent (a stand-in-only
// entry point that the example and the tests call once the plug-ins have loaded) puts what
// R2API collected into the catalogs, as the game does when it finishes loading.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace RoR2.ContentManagement
{
    /// <summary>One source's content: the game's own, or what the plug-ins added through R2API.</summary>
    public class ContentPack
    {
        /// <summary>
        /// Each kind of content is a plain List here, whereas the game's ContentPack holds
        /// NamedAssetCollection objects for them.
        /// </summary>
        public string identifier;
        public readonly List<ExpansionDef> expansionDefs = new List<ExpansionDef>();
        public readonly List<ItemDef> itemDefs = new List<ItemDef>();
        public readonly List<BuffDef> buffDefs = new List<BuffDef>();
        public readonly List<EquipmentDef> equipmentDefs = new List<EquipmentDef>();
        public readonly List<GameObject> effectPrefabs = new List<GameObject>();
        public readonly List<GameObject> networkedObjectPrefabs = new List<GameObject>();
        public readonly List<ItemRelationshipProvider> itemRelationshipProviders = new List<ItemRelationshipProvider>();
        public readonly List<GameObject> bodyPrefabs = new List<GameObject>();
        public readonly List<GameObject> masterPrefabs = new List<GameObject>();
        public readonly List<Skills.SkillDef> skillDefs = new List<Skills.SkillDef>();
        public readonly List<Skills.SkillFamily> skillFamilies = new List<Skills.SkillFamily>();
        public readonly List<Type> entityStateTypes = new List<Type>();
        public readonly List<GameObject> projectilePrefabs = new List<GameObject>();
        public readonly List<UnlockableDef> unlockableDefs = new List<UnlockableDef>();
        public readonly List<ArtifactDef> artifactDefs = new List<ArtifactDef>();
        public readonly List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();
    }

    public static class ContentManager
    {
        internal static readonly ContentPack added = new ContentPack { identifier = "R2API" };
        static readonly ContentPack game = new ContentPack { identifier = "RoR2.BaseContent" };
        public static IReadOnlyList<ContentPack> allLoadedContentPacks { get; private set; } = new ContentPack[0];

        internal static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

        /// <summary>Finishes the game's content load: fills every catalog with the game's and the plug-ins' content.</summary>
        public static void LoadContent()
        {
            game.itemDefs.AddRange(RoR2Content.Items.all);
            game.buffDefs.AddRange(RoR2Content.Buffs.all);
            game.equipmentDefs.AddRange(RoR2Content.eliteEquipment);
            allLoadedContentPacks = new[] { game, added };
            IEnumerable<T> All<T>(Func<ContentPack, List<T>> kind) => allLoadedContentPacks.SelectMany(kind);
            ExpansionCatalog.Init(All(p => p.expansionDefs));
            RuleCatalog.Init();
            ItemCatalog.Init(All(p => p.itemDefs));
            BuffCatalog.Init(All(p => p.buffDefs));
            EquipmentCatalog.Init(All(p => p.equipmentDefs));
            ContagiousItemManager.providers = All(p => p.itemRelationshipProviders).ToArray();
            PickupCatalog.Init();
            BodyCatalog.Init(All(p => p.bodyPrefabs));
            Skills.SkillCatalog.Init(All(p => p.skillFamilies));
            UnlockableCatalog.Init(All(p => p.unlockableDefs));
            AchievementManager.Init(R2API.UnlockableAPI.achievements);
        }
    }
}

namespace RoR2.ExpansionManagement
{
    using HG;

    public class ExpansionDef : UnityEngine.ScriptableObject
    {
        public string nameToken;
        public EntitlementManagement.EntitlementDef requiredEntitlement;
        [NonSerialized] public RuleChoiceDef enabledChoice;
    }

    public static class ExpansionCatalog
    {
        public static ReadOnlyArray<ExpansionDef> expansionDefs { get; private set; } = new ExpansionDef[0];
        internal static void Init(IEnumerable<ExpansionDef> defs) => expansionDefs = defs.ToArray();
    }
}

namespace RoR2.EntitlementManagement
{
    public class EntitlementDef : UnityEngine.ScriptableObject { public string nameToken; }
}

namespace RoR2
{
    public static class Language
    {
        /// <summary>
        /// Only tokens registered through LanguageAPI resolve in this stub, and every other token
        /// comes back as the token itself. The game also looks tokens up in its own loaded language
        /// files, so its built-in tokens give their text there.
        /// </summary>
        public static string GetString(string token) => R2API.LanguageAPI.TryGet(token, out var text) ? text : token;
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
    }
}

namespace HG
{
    public static partial class ArrayUtils
    {
        public static void ArrayAppend<T>(ref T[] array, ref T value) => ArrayAppend(ref array, value);
        public static void ArrayAppend<T>(ref T[] array, T value)
        {
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }
    }

    /// <summary>A read-only view of an array, as the game's HG.ReadOnlyArray.</summary>
    public readonly struct ReadOnlyArray<T> : IEnumerable<T>
    {
        readonly T[] items;
        public ReadOnlyArray(T[] items) { this.items = items; }
        public static implicit operator ReadOnlyArray<T>(T[] items) => new ReadOnlyArray<T>(items);
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
