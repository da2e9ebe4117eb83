// Stand-in for BepInEx, the plug-in loader: plug-in attributes and base class, the chainloader
// that orders plug-ins by dependency and refuses one whose hard dependency is missing, the
// console log sources, and ConfigFile reading and writing a plain .cfg file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = new Version(Version);
        }
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags]
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public IEnumerable<BepInDependency> Dependencies { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public override string ToString() => $"{Metadata.Name} {Metadata.Version}";
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var metadata = GetType().GetCustomAttribute<BepInPlugin>();
            Info = Chainloader.PluginInfos.TryGetValue(metadata.GUID, out var info) ? info
                : new PluginInfo { Metadata = metadata, Location = GetType().Assembly.Location, Dependencies = new BepInDependency[0] };
            Logger = new ManualLogSource(metadata.Name);
            // Passing true writes a missing file as soon as the plug-in is constructed. BepInEx's
            // BaseUnityPlugin passes false here.
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }
        public PluginInfo Info { get; }
        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        static readonly ManualLogSource log = new ManualLogSource("BepInEx");
        static GameObject manager;
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>Loads every plug-in type among the candidates whose hard dependencies are present, dependencies first.</summary>
        public static void Start(IEnumerable<Type> candidates)
        {
            // Plug-in types come from the caller's list. BepInEx instead finds them by scanning
            // the assemblies in its plug-ins folder. BepInEx also checks incompatibility
            // attributes and minimum dependency versions, which this stub does not.
            var plugins = candidates
                .Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<BepInPlugin>() != null)
                .Select(t => (type: t, info: new PluginInfo
                {
                    Metadata = t.GetCustomAttribute<BepInPlugin>(),
                    Dependencies = t.GetCustomAttributes<BepInDependency>().ToArray(),
                    Location = t.Assembly.Location,
                }))
                .Where(p => !PluginInfos.ContainsKey(p.info.Metadata.GUID))
                .ToList();
            var available = new HashSet<string>(PluginInfos.Keys.Concat(plugins.Select(p => p.info.Metadata.GUID)));
            bool refused;
            do
            {
                refused = false;
                foreach (var plugin in plugins.ToArray())
                {
                    var missing = plugin.info.Dependencies
                        .Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !available.Contains(d.DependencyGUID))
                        .Select(d => d.DependencyGUID).ToArray();
                    if (missing.Length == 0) continue;
                    log.LogError($"Could not load [{plugin.info}] because it has missing dependencies: {string.Join(", ", missing)}");
                    plugins.Remove(plugin);
                    available.Remove(plugin.info.Metadata.GUID);
                    refused = true;
                }
            } while (refused);

            if (!manager) manager = new GameObject("BepInEx_Manager");
            var loaded = new HashSet<string>(PluginInfos.Keys);
            while (plugins.Count > 0)
            {
                var next = plugins.First(p => p.info.Dependencies.All(d => loaded.Contains(d.DependencyGUID) || !available.Contains(d.DependencyGUID)));
                plugins.Remove(next);
                log.LogInfo($"Loading [{next.info}]");
                PluginInfos[next.info.Metadata.GUID] = next.info;
                loaded.Add(next.info.Metadata.GUID);
                next.info.Instance = (BaseUnityPlugin)manager.AddComponent(next.type);
            }
        }
    }
}

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32 }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        /// <summary>
        /// Writes straight to the console. In BepInEx a log source only raises an event, and the
        /// registered listeners, such as the console and the log file, do the writing.
        /// </summary>
        public void Log(LogLevel level, object data) => Console.WriteLine($"[{level,-7}:{SourceName,10}] {data}");
        public void LogFatal(object data) => Log(LogLevel.Fatal, data);
        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogMessage(object data) => Log(LogLevel.Message, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
        public void LogDebug(object data) => Log(LogLevel.Debug, data);
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition
    {
        static readonly char[] invalidCharacters = { '=', '\n', '\t', '\\', '"', '\'', '[', ']' };

        public ConfigDefinition(string section, string key)
        {
            Check(section, nameof(section));
            Check(key, nameof(key));
            Section = section;
            Key = key;
        }
        static void Check(string value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
            if (value.Trim() != value) throw new ArgumentException("Cannot use whitespace characters at start or end of section and key names", name);
            if (value.IndexOfAny(invalidCharacters) >= 0) throw new ArgumentException("Cannot use any of the following characters in section and key names: = \\n \\t \\ \" ' [ ]", name);
        }
        public string Section { get; }
        public string Key { get; }
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        /// <summary>
        /// acceptableValues and tags are dropped, so no range or list limits a setting's value.
        /// BepInEx keeps them and clamps values set on the entry.
        /// </summary>
        public ConfigDescription(string description, object acceptableValues = null, params object[] tags) { Description = description ?? ""; }
        public string Description { get; }
        public static ConfigDescription Empty { get; } = new ConfigDescription("");
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile file, ConfigDefinition definition, Type settingType, object defaultValue, ConfigDescription description)
        {
            ConfigFile = file;
            Definition = definition;
            SettingType = settingType;
            DefaultValue = defaultValue;
            Description = description ?? ConfigDescription.Empty;
        }
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }
        /// <summary>A value that can't be converted is logged and ignored, so the setting keeps its current value.</summary>
        public void SetSerializedValue(string value)
        {
            try { BoxedValue = TypeDescriptor.GetConverter(SettingType).ConvertFromInvariantString(value.Trim()); }
            catch (Exception e) { log.LogWarning($"Config value of setting \"{Definition}\" could not be parsed and will be ignored. Reason: {e.Message}; Value: {value}"); }
        }
        static readonly ManualLogSource log = new ManualLogSource("BepInEx");
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;
        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(file, definition, typeof(T), defaultValue, description) { value = defaultValue; }
        public T Value
        {
            get => value;
            set
            {
                // A change raises no SettingChanged event here, unlike BepInEx's ConfigEntry and
                // ConfigFile.
                if (Equals(this.value, value)) return;
                this.value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
            }
        }
        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>A plain .cfg file: [Section] headers, "## description" comments and "Key = Value" lines.</summary>
    public class ConfigFile
    {
        readonly Dictionary<(string, string), string> orphans = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }
        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public void Reload()
        {
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                if (line.StartsWith("#") || line.Length == 0) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var key = line.Substring(0, eq).Trim();
                var value = line.Substring(eq + 1).Trim();
                var entry = entries.FirstOrDefault(e => e.Definition.Section == section && e.Definition.Key == key);
                if (entry != null) entry.SetSerializedValue(value);
                else orphans[(section, key)] = value;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(new ConfigDefinition(section, key), defaultValue, new ConfigDescription(description));
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription configDescription = null)
        {
            var existing = entries.FirstOrDefault(e => e.Definition.Section == definition.Section && e.Definition.Key == definition.Key);
            if (existing != null) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, definition, defaultValue, configDescription);
            if (orphans.TryGetValue((definition.Section, definition.Key), out var stored))
            {
                entry.SetSerializedValue(stored);
                orphans.Remove((definition.Section, definition.Key));
            }
            entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            using (var writer = new StreamWriter(ConfigFilePath))
                foreach (var section in entries.GroupBy(e => e.Definition.Section))
                {
                    writer.WriteLine($"[{section.Key}]");
                    writer.WriteLine();
                    foreach (var entry in section)
                    {
                        if (entry.Description.Description.Length > 0) writer.WriteLine("## " + entry.Description.Description.Replace("\n", "\n## "));
                        writer.WriteLine("# Setting type: " + entry.SettingType.Name);
                        writer.WriteLine("# Default value: " + Serialize(entry.DefaultValue));
                        writer.WriteLine($"{entry.Definition.Key} = {Serialize(entry.BoxedValue)}");
                        writer.WriteLine();
                    }
                }
        }

        static string Serialize(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
