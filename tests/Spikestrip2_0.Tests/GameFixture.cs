// Starts the plug-in once per test run, as example/Host does, and gives the tests a way to start a
// second, isolated copy of the host and plug-in for start variants (missing files, config, dependencies).
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Spikestrip2_0.Tests
{
    public sealed class GameFixture
    {
        public static readonly string ConfigFolder = TempFolder("config");

        public GameFixture()
        {
            Host.Program.Start(AppContext.BaseDirectory, ConfigFolder);
        }

        public static string TempFolder(string name)
        {
            var folder = Path.Combine(Path.GetTempPath(), "spikestrip-tests", Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>What the action writes to the console.</summary>
        public static string Output(Action action)
        {
            var previous = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(previous); }
            return writer.ToString();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture> { }

    /// <summary>A fresh copy of the stand-in host and the plug-in in a load context of their own.</summary>
    public sealed class IsolatedGame : AssemblyLoadContext
    {
        public IsolatedGame() : base(true) { }

        protected override Assembly Load(AssemblyName name) =>
            name.Name is "Stubs" or "Host" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;

        public Assembly Stubs => LoadFromAssemblyName(new AssemblyName("Stubs"));

        /// <summary>Runs the example host with the given folders and returns what it printed.</summary>
        public string RunHost(string pluginFolder, string configFolder) => GameFixture.Output(() =>
            LoadFromAssemblyName(new AssemblyName("Host")).GetType("Host.Program")!.GetMethod("Main")!
                .Invoke(null, new object[] { new[] { pluginFolder, configFolder } }));

        /// <summary>A copy of the built plug-in's folder without the named files.</summary>
        public static string PluginFolderWithout(params string[] files)
        {
            var folder = GameFixture.TempFolder("plugins");
            foreach (var file in new[] { "Spikestrip2_0.dll", "groove.bundle", "talberia.bundle", "unshared.bundle", "talnelinpack.bundle", "Spikestrip2.bnk" })
                if (Array.IndexOf(files, file) < 0) File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(folder, file));
            return folder;
        }
    }
}
