// Stand-in for the game's content load and catalogs: ContentManager.LoadContent (a stand-in-only
// entry point that the example and the tests call once the plug-ins have loaded) puts what
// R2API collected into the catalogs, as the game does when it finishes loading.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;

namespace RoR2.ContentManagement
{
    public static class ContentManager
    {
        internal static readonly List<ExpansionDef> expansionDefs = new List<ExpansionDef>();
        public static bool loaded { get; private set; }

        internal static bool Add<T>(List<T> list, T item)
        {
            if (item == null || list.Contains(item)) return false;
            list.Add(item);
            return true;
        }

        /// <summary>Finishes the game's content load: fills every catalog with the game's and the plug-ins' content.</summary>
        public static void LoadContent()
        {
            ExpansionCatalog.Init(expansionDefs);
            loaded = true;
        }
    }
}

namespace RoR2.ExpansionManagement
{
    using HG;

    public class ExpansionDef : UnityEngine.ScriptableObject
    {
        public string nameToken, descriptionToken;
        public UnityEngine.Sprite iconSprite, disabledIconSprite;
        public EntitlementManagement.EntitlementDef requiredEntitlement;
        public UnityEngine.GameObject runBehaviorPrefab;
        [NonSerialized] public ExpansionIndex expansionIndex = ExpansionIndex.None;
    }

    public enum ExpansionIndex { None = -1 }

    public static class ExpansionCatalog
    {
        public static ReadOnlyArray<ExpansionDef> expansionDefs { get; private set; } = new ExpansionDef[0];
        internal static void Init(IEnumerable<ExpansionDef> defs)
        {
            var all = defs.ToArray();
            for (int i = 0; i < all.Length; i++) all[i].expansionIndex = (ExpansionIndex)i;
            expansionDefs = all;
        }
        public static ExpansionDef GetExpansionDef(ExpansionIndex index) => (int)index >= 0 && (int)index < expansionDefs.Length ? expansionDefs[(int)index] : null;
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
        public static string currentLanguageName => "en";
        public static string GetString(string token) => R2API.LanguageAPI.TryGet(token, out var text) ? text : token;
        public static string GetString(string token, string language) => GetString(token);
        public static string GetStringFormatted(string token, params object[] args) => string.Format(GetString(token), args);
        public static bool IsTokenInvalid(string token) => !R2API.LanguageAPI.TryGet(token, out _);
    }
}

namespace HG
{
    /// <summary>A read-only view of an array, as the game's HG.ReadOnlyArray.</summary>
    public readonly struct ReadOnlyArray<T> : IEnumerable<T>
    {
        readonly T[] items;
        public ReadOnlyArray(T[] items) { this.items = items; }
        public int Length => items?.Length ?? 0;
        public T this[int i] => items[i];
        public static implicit operator ReadOnlyArray<T>(T[] items) => new ReadOnlyArray<T>(items);
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)(items ?? new T[0])).GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
