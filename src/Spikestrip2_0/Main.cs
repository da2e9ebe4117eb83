/*
 * Registers the plugin with BepInEx and sets up its runtime. The plugin declares hard dependencies
 * on the R2API modules and an optional one on another mod. On Awake it stores the singleton and
 * starts logging. It then installs an assembly resolver that answers requests for the merged
 * sub-module names with this assembly, loads the sound bank and starts content setup. Asset files
 * are found beside the plugin's DLL, and a missing file is logged instead of thrown: the sound
 * bank step simply returns, and LoadBundle returns null.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using static R2API.SoundAPI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Spikestrip2_0.Core;
using System;
using System.Reflection;

namespace Spikestrip2_0
{
    // BepInEx will not load this plugin if any hard dependency is absent. The soft dependency only
    // makes that mod load first when it is installed.
    [BepInDependency("com.bepis.r2api"), BepInDependency("com.bepis.r2api.artifactcode", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.colors", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.commandhelper", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.deployable", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.director", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.dot", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.elites", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.items", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.orb", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.recalculatestats", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.tempvisualeffect", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.bepis.r2api.unlockable", BepInDependency.DependencyFlags.HardDependency),
     BepInDependency("com.themysticsword.mysticsitems", BepInDependency.DependencyFlags.SoftDependency),
     BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class Main : BaseUnityPlugin
    {

        public const string PluginGUID = "com.elrizo.DralaTo";
        public const string PluginName = "Spikestrip2_0";
        public const string PluginVersion = "1.2.3";

        // These are bare short names matched exactly and case-sensitively, so version, culture and
        // key in a requested full name play no part.
        private static readonly String[] mergedAssemblyNames = {"TalneLin", "DralaTo", "GarviRioContent", "GrooveUnsharedUtils"};

        // Set only in Awake. AssetPath dereferences it, so calling LoadBundle before Awake throws
        // a NullReferenceException.
        internal static Main Instance { get; private set; }


        public void Awake()
        {
            Instance = this;
            Log.Init(Logger);

            // The resolver is attached before sound and content setup, so any reference to a
            // merged name that is resolved during those steps is already served.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveMergedAssembly;

            LoadSoundBank();

            SpikestripContent.Init();
        }

        // For a request such as "GrooveUnsharedUtils, Culture=neutral", the parsed name
        // "GrooveUnsharedUtils" is in the list and the executing assembly is returned. Any other
        // name returns null, which leaves the lookup to other handlers or the normal load failure.
        private static Assembly ResolveMergedAssembly(object sender, ResolveEventArgs args) {
            var assemblyName = new AssemblyName(args.Name).Name;
            return Array.IndexOf(mergedAssemblyNames, assemblyName) >= 0 ? Assembly.GetExecutingAssembly() : null;
        }

        // Joins the file name to the directory of this plugin's DLL, so asset files must ship
        // beside it.
        private static string AssetPath(string name) => Path.Combine(Path.GetDirectoryName(Instance.Info.Location), name);

        private static void LoadSoundBank()
        {
            var path = AssetPath("Spikestrip2.bnk");
            if (!File.Exists(path))
            {
                // A missing bank is not fatal, and the mod keeps running without these sounds.
                Log.Warning($"Missing soundbank {path}, Aragonite elites will spawn silently");
                return;
            }
            SoundBanks.Add(path);
        }

        // Callers get null when the file is absent and must check before using the bundle.
        public static AssetBundle LoadBundle(string name)
        {
            var path = AssetPath(name);
            if (!File.Exists(path))
            {
                Log.Error($"Missing asset bundle {path}");
                return null;
            }
            return AssetBundle.LoadFromFile(path);
        }
    }

    /// <summary>
    /// Has no members and only registers a further plugin GUID with BepInEx.
    /// </summary>
    [BepInPlugin("com.synerel.TalneLin", "TalneLin", "1.2.3")]
    public class PlasmaCompatPlugin : BaseUnityPlugin {}
}
