/*
 * Content set-up, started by Main.Awake. It loads the asset bundles, registers the plugin's
 * expansion before any content reads it, then creates every concrete ContentBase subclass once and
 * binds one enable entry per piece. Enabled pieces are initialised, each after the piece it depends
 * on; a piece whose dependency is disabled or absent is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public static class SpikestripContent
    {
        public static AssetBundle GrooveBundle, TalberiaBundle, UnsharedBundle;
        public static ExpansionDef ExpansionDef;

        // BepInEx rejects these characters in config keys.
        private static readonly char[] invalidKeyCharacters = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };

        public static void Init()
        {
            GrooveBundle = Main.LoadBundle("groove.bundle");
            TalberiaBundle = Main.LoadBundle("talberia.bundle");
            UnsharedBundle = Main.LoadBundle("unshared.bundle");

            ExpansionDef = ScriptableObject.CreateInstance<ExpansionDef>();
            ExpansionDef.name = Main.PluginName;
            ExpansionDef.nameToken = "SPIKESTRIP_EXPANSION_NAME";
            LanguageAPI.Add(ExpansionDef.nameToken, Main.PluginName);
            ContentAddition.AddExpansionDef(ExpansionDef);

            BuffBehaviours.Init();
            TalneLin.Core.SyneRelPlugin.Init();

            // Pieces are created in a fixed order, by full type name.
            var pieces = typeof(SpikestripContent).Assembly.GetTypes()
                .Where(t => typeof(ContentBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .OrderBy(t => t.FullName, StringComparer.Ordinal)
                .Select(t => (ContentBase)Activator.CreateInstance(t, true))
                .ToDictionary(piece => piece.GetType());

            var enabled = pieces.Values.ToDictionary(piece => piece.GetType(), piece => Main.Instance.Config.Bind(
                piece.ConfigSection, ConfigKey(piece.ConfigName), true, "Enable " + piece.ConfigName).Value);

            bool Ready(Type type) => enabled.TryGetValue(type, out var on) && on && (pieces[type].DependsOn == null || Ready(pieces[type].DependsOn));

            var initialised = new HashSet<Type>();
            void InitAfterDependency(ContentBase piece)
            {
                if (!initialised.Add(piece.GetType())) return;
                if (piece.DependsOn != null) InitAfterDependency(pieces[piece.DependsOn]);
                piece.Init();
            }

            foreach (var piece in pieces.Values.Where(piece => Ready(piece.GetType())))
            {
                InitAfterDependency(piece);
            }
        }

        private static string ConfigKey(string name) => string.Concat(name.Where(c => Array.IndexOf(invalidKeyCharacters, c) < 0)).Trim();
    }
}
