/*
 * Tests the plug-in's start-up against the shared game. They check that the chainloader holds the
 * running Main and that the expansion and its name token are registered. They check that each
 * content piece's item or equipment def sits exactly once in the R2API content pack, and that a
 * missing hard dependency blocks the load in an isolated game. They also check that the assembly
 * resolver answers only four merged names, and that a missing sound bank or asset bundle is logged
 * without stopping anything.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ExpansionManagement;
using Spikestrip2_0.Core;
using Xunit;

namespace Spikestrip2_0.Tests
{
    /// <summary>
    /// Every class in the "Game" collection shares one fixture, and xUnit runs them one after
    /// another rather than in parallel.
    /// </summary>
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void LoadsAndRegistersItsExpansionWithTokens()
        {
            // The chainloader's record for Main.PluginGUID must hold the very object Main.Instance
            // refers to, not an equal copy.
            Assert.Same(Main.Instance, Chainloader.PluginInfos[Main.PluginGUID].Instance);
            Assert.Contains(SpikestripContent.ExpansionDef, ExpansionCatalog.expansionDefs);
            Assert.Equal("Spikestrip2_0", Language.GetString(SpikestripContent.ExpansionDef.nameToken));
        }

        [Fact]
        public void EveryPieceIsRegisteredOnceWithItsTokensAndLoreOnlyWhereItHasOne()
        {
            // Wool has lore, so its LORE token resolves to the item's ItemLore text. The satchel's
            // lore token is expected to come back unchanged from Language.GetString.
            Assert.Equal("Wool", Language.GetString("ITEM_ARMORWOOL_NAME"));
            Assert.Equal(GarviRio.Wool.instance.ItemLore, Language.GetString("ITEM_ARMORWOOL_LORE"));
            Assert.Equal("Arsonist's Satchel", Language.GetString("ITEM_ARSON_NAME"));
            Assert.Equal("ITEM_ARSON_LORE", Language.GetString("ITEM_ARSON_LORE"));

            // Single throws unless exactly one loaded content pack has the identifier "R2API".
            var pack = RoR2.ContentManagement.ContentManager.allLoadedContentPacks.Single(p => p.identifier == "R2API");
            // Reflection gathers every concrete, non-generic ContentBase type in the plug-in
            // assembly and reads its public static "instance", searching base classes too. It
            // takes that instance's ItemDef field, else its EquipmentDef field, and drops pieces
            // with neither.
            var defs = typeof(Main).Assembly.GetTypes().Where(t => typeof(ContentBase).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters)
                .Select(t => t.GetProperty("instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)!.GetValue(null))
                .Select(piece => piece.GetType().GetField("ItemDef")?.GetValue(piece) ?? piece.GetType().GetField("EquipmentDef")?.GetValue(piece))
                .Where(def => def != null).ToList();
            // Twenty pieces carry a def, so adding or removing one must change this count.
            Assert.Equal(20, defs.Count);
            // Items and equipment are searched as one sequence, so a def listed twice, or in both
            // lists, fails Assert.Single.
            foreach (var def in defs)
                Assert.Single(pack.itemDefs.Cast<object>().Concat(pack.equipmentDefs), def);
        }

        [Fact]
        public void AMissingHardDependencyStopsTheLoad()
        {
            // The IsolatedGame exposes its own Stubs assembly. The plug-in DLL is loaded from the
            // test output folder, and Chainloader is looked up in Stubs by name.
            var game = new IsolatedGame();
            var stubs = game.Stubs;
            var plugin = game.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Spikestrip2_0.dll"));
            var chainloader = stubs.GetType("BepInEx.Bootstrap.Chainloader")!;
            // The candidates are all Stubs types except R2API.LanguagePlugin, plus every plug-in
            // type, so nothing provides com.bepis.r2api.language.
            var candidates = stubs.GetTypes().Where(t => t.FullName != "R2API.LanguagePlugin").Concat(plugin.GetTypes());

            // Start is invoked by reflection, and GameFixture.Output returns what was logged while
            // it ran.
            var output = GameFixture.Output(() => chainloader.GetMethod("Start")!.Invoke(null, new object[] { candidates }));

            Assert.Contains("Could not load [Spikestrip2_0 1.2.3] because it has missing dependencies: com.bepis.r2api.language", output);
            var infos = (System.Collections.IDictionary)chainloader.GetProperty("PluginInfos")!.GetValue(null)!;
            // Only the plug-in missing its dependency is left out; com.synerel.TalneLin still
            // loads from the same candidates.
            Assert.False(infos.Contains(Main.PluginGUID));
            Assert.True(infos.Contains("com.synerel.TalneLin"));
        }

        [Fact]
        public void TheResolverAnswersOnlyTheMergedNames()
        {
            // Each of the four names, given with a neutral culture, must resolve to the plug-in
            // assembly itself. An unknown name is not answered, so Assembly.Load throws
            // FileNotFoundException.
            foreach (var name in new[] { "TalneLin", "DralaTo", "GarviRioContent", "GrooveUnsharedUtils" })
                Assert.Same(typeof(Main).Assembly, Assembly.Load(name + ", Culture=neutral"));
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("SomeOtherMod"));
        }

        [Fact]
        public void AMissingSoundBankIsLoggedAndTheStartGoesOn()
        {
            // The folder lacks only Spikestrip2.bnk. RunHost starts the host with it and a fresh
            // config folder and returns the log.
            var folder = IsolatedGame.PluginFolderWithout("Spikestrip2.bnk");

            var output = new IsolatedGame().RunHost(folder, GameFixture.TempFolder("config"));

            Assert.Contains($"Missing soundbank {Path.Combine(folder, "Spikestrip2.bnk")}, Aragonite elites will spawn silently", output);
            // This later log line proves the start went on past the missing bank.
            Assert.Contains("Spikestrip2_0 (Spikestrip2_0)", output);
        }

        [Fact]
        public void AMissingBundleIsLoggedAndGivesNull()
        {
            // LoadBundle resolves the name against the test's base directory, which is the path
            // the log message must name.
            var path = Path.Combine(AppContext.BaseDirectory, "absent.bundle");
            // Because bundle is assigned inside the lambda, the null checked afterwards is
            // LoadBundle's own result.
            UnityEngine.AssetBundle bundle = null;

            var output = GameFixture.Output(() => bundle = Main.LoadBundle("absent.bundle"));

            Assert.Null(bundle);
            Assert.Contains("Missing asset bundle " + path, output);
        }
    }
}
