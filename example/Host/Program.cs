// The loader's part: the stand-in BepInEx chainloader loads the R2API stand-in's plug-ins and the
// built plug-in from a folder (by default this program's own), the game finishes its content load,
// and the program prints what the plug-in registered, read from the stand-in's catalogs.
// Usage: Host [plug-in folder] [config folder]
using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2.ContentManagement;
using RoR2;
using RoR2.Skills;

namespace Host
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var pluginFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : AppContext.BaseDirectory;
            var configFolder = args.Length > 1 ? Path.GetFullPath(args[1]) : Path.Combine(AppContext.BaseDirectory, "BepInEx", "config");
            Start(pluginFolder, configFolder);
            Print();
        }

        /// <summary>Loads the plug-ins as BepInEx does and lets the game finish its content load.</summary>
        public static void Start(string pluginFolder, string configFolder)
        {
            Paths.ConfigPath = configFolder;
            var loader = AssemblyLoadContext.GetLoadContext(typeof(Program).Assembly);
            // The default context hands back the plug-in beside this program for any path, so another folder gets a context of its own.
            if (loader == AssemblyLoadContext.Default && Path.TrimEndingDirectorySeparator(pluginFolder) != Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory))
                loader = new AssemblyLoadContext(pluginFolder);
            var plugin = loader.LoadFromAssemblyPath(Path.Combine(pluginFolder, "Spikestrip2_0.dll"));
            Chainloader.Start(typeof(R2API.R2APIPlugin).Assembly.GetTypes().Concat(plugin.GetTypes()));
            ContentManager.LoadContent();
        }

        static void Print()
        {
            var added = ContentManager.allLoadedContentPacks.Single(pack => pack.identifier == "R2API");
            Console.WriteLine("Expansions:");
            foreach (var expansion in added.expansionDefs)
                Console.WriteLine($"  {expansion.name} ({Language.GetString(expansion.nameToken)})");
            Console.WriteLine("Items:");
            foreach (var item in added.itemDefs)
                Console.WriteLine($"  {item.name} ({Language.GetString(item.nameToken)}), {item.tier}");
            Console.WriteLine("Equipment:");
            foreach (var equipment in added.equipmentDefs)
                Console.WriteLine($"  {equipment.name} ({Language.GetString(equipment.nameToken)}), cooldown {equipment.cooldown} s");
            Console.WriteLine("Skills:");
            foreach (var skill in added.skillDefs)
                Console.WriteLine($"  {skill.skillName ?? skill.activationState.stateType.Name} ({Language.GetString(skill.skillNameToken ?? "")}) in {string.Join(", ", SkillCatalog.allSkillFamilies.Where(f => f.variants.Any(v => v.skillDef == skill)).Select(f => f.name))}");
            Console.WriteLine("Bodies:");
            foreach (var master in added.masterPrefabs.Select(m => m.GetComponent<CharacterMaster>()))
                Console.WriteLine($"  {master.bodyPrefab.name} ({Language.GetString(master.bodyPrefab.GetComponent<CharacterBody>().baseNameToken)}), master {master.name}");
            Console.WriteLine("Interactables:");
            foreach (var prefab in added.networkedObjectPrefabs)
                if (prefab.TryGetComponent(out PurchaseInteraction purchase))
                    Console.WriteLine($"  {prefab.name} ({Language.GetString(purchase.displayNameToken)})");
            // The spawn cards are read from every stage's spawn pools, as the game builds them when the stage loads.
            Console.WriteLine("Spawn cards:");
            var prefabs = added.masterPrefabs.Concat(added.networkedObjectPrefabs).ToList();
            var stages = SceneCatalog.allSceneDefs.SelectMany(scene =>
            {
                (Run.instance ? Run.instance : Run.Begin(0)).AdvanceStage(scene);
                var info = ClassicStageInfo.instance;
                return new[] { info.monsterDccsPool, info.interactableDccsPool }.SelectMany(pool => pool.poolCategories).SelectMany(c => c.alwaysIncluded)
                    .SelectMany(entry => entry.dccs.categories).SelectMany(c => c.cards.Where(card => prefabs.Contains(card.spawnCard.prefab))
                    .Select(card => (card: $"{card.spawnCard.name} ({c.name})", scene: scene.cachedName))).ToList();
            }).ToList();
            foreach (var card in stages.GroupBy(s => s.card, s => s.scene))
                Console.WriteLine($"  {card.Key}: {(card.Count() == SceneCatalog.allSceneDefs.Count() ? "every stage" : string.Join(", ", card.Distinct()))}");
        }
    }
}
