// Stand-in for Unity's assets and logging: Debug, AssetBundle (reading the plug-in's JSON
// placeholder bundle files), Resources, Addressables, and the blank art types (Sprite, Texture,
// Material, Shader, Mesh). Game assets are blank placeholders, one per key, the same object each time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// These write to standard output with a level prefix; Unity's Debug sends messages to its
        /// own log and console.
        /// </summary>
        public static void Log(object message) => Console.WriteLine("[Info   : Unity Log] " + message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning: Unity Log] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error  : Unity Log] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Error  : Unity Log] " + exception);
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }
    public class Mesh : Object { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Any name gives a blank placeholder shader here, the same object each time; Unity's
        /// Shader.Find returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => PlaceholderAssets.Get<Shader>(name);
    }

    public class Material : Object
    {
        [SerializeField] Shader materialShader;
        [SerializeField] internal List<string> keywords = new List<string>();
        [NonSerialized] internal Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material() { }
        public Material(Shader shader) { materialShader = shader; }
        public Material(Material source)
        {
            name = source.name;
            materialShader = source.materialShader;
            keywords = new List<string>(source.keywords);
            properties = new Dictionary<string, object>(source.properties);
        }
        public Shader shader { get => materialShader; set => materialShader = value; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public void EnableKeyword(string keyword) { if (!keywords.Contains(keyword)) keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// True only for properties set on this material here; Unity's HasProperty asks whether the
        /// shader declares the property, set or not.
        /// </summary>
        public bool HasProperty(string name) => properties.ContainsKey(name);
        public void SetFloat(string name, float value) => properties[name] = value;
        public void SetColor(string name, Color value) => properties[name] = value;
        public void SetVector(string name, Vector4 value) => properties[name] = value;
        public void SetTexture(string name, Texture value) => properties[name] = value;
        public Color GetColor(string name) => properties.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
        public Texture GetTexture(string name) => properties.TryGetValue(name, out var v) ? v as Texture : null;
    }

    /// <summary>The blank game assets, one per key and type, the same object each time.</summary>
    internal static class PlaceholderAssets
    {
        static readonly Dictionary<(string, Type), Object> assets = new Dictionary<(string, Type), Object>();
        /// <summary>For a key whose list the plug-in indexes: how many of a component it holds.</summary>
        static readonly Dictionary<string, Dictionary<Type, int>> counts = new Dictionary<string, Dictionary<Type, int>>();
        /// <summary>Game content the stand-in builds for a key instead of a blank object.</summary>
        static readonly Dictionary<string, Func<Object>> builders = new Dictionary<string, Func<Object>>();
        static PlaceholderAssets() => UnityAssetShapes.Register();

        // Game asset keys are matched as Resources paths are: ignoring case and slash direction.
        static string Canonical(string key) => key.Replace('\\', '/').ToLowerInvariant();

        internal static void SetCount(string key, Type component, int count)
        {
            key = Canonical(key);
            if (!counts.TryGetValue(key, out var table)) counts[key] = table = new Dictionary<Type, int>();
            table[component] = count;
        }

        internal static void Build(string key, Func<Object> builder) => builders[Canonical(key)] = builder;

        internal static string NameOf(string key) => Path.GetFileNameWithoutExtension(key.Replace('\\', '/'));

        internal static T Get<T>(string key) where T : Object => (T)Get(key, typeof(T));
        internal static Object Get(string key, Type type)
        {
            var canonical = type == typeof(Object) ? typeof(GameObject) : type;
            if (typeof(Component).IsAssignableFrom(canonical)) return ((GameObject)Get(key, typeof(GameObject))).GetComponent(canonical);
            var id = Canonical(key);
            if (assets.TryGetValue((id, canonical), out var existing)) return existing;
            Object asset;
            if (!builders.TryGetValue(id, out var build) || !canonical.IsInstanceOfType(asset = build()))
                asset = Blank(canonical == typeof(Shader) ? key : NameOf(key), canonical); // a shader's name is its whole path
            if (asset is GameObject go && counts.TryGetValue(id, out var table)) go.placeholderCounts = table;
            return assets[(id, canonical)] = asset;
        }

        internal static Object Blank(string name, Type type)
        {
            Object asset;
            if (type == typeof(GameObject)) asset = new GameObject(name, false) { placeholder = true };
            else if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)Blank(name, typeof(GameObject))).GetComponent(type);
            else if (typeof(ScriptableObject).IsAssignableFrom(type)) asset = ScriptableObject.CreateInstance(type);
            else if (type == typeof(Material)) asset = new Material(Shader.Find(name));
            else asset = (Object)Activator.CreateInstance(type, true);
            asset.name = name;
            return asset;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Never null in this stub, since every path gives a placeholder; Unity's Resources.Load
        /// returns null for a path with no asset of that type.
        /// </summary>
        public static T Load<T>(string path) where T : Object => PlaceholderAssets.Get<T>(path);
    }

    /// <summary>Reads a placeholder bundle file: JSON {"assets": [{"name", "type", "fields"}]}.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, JsonElement> entries = new Dictionary<string, JsonElement>();
        readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>
        /// Reads a JSON text file rather than a built bundle, and a missing or unreadable file
        /// throws; Unity's LoadFromFile returns null when it cannot load the bundle.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle { name = Path.GetFileName(path), owner = Assembly.GetCallingAssembly() };
            using (var doc = JsonDocument.Parse(File.ReadAllText(path)))
                foreach (var entry in doc.RootElement.GetProperty("assets").EnumerateArray())
                    bundle.entries[entry.GetProperty("name").GetString()] = entry.Clone();
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => LoadAsset(name, typeof(T)) as T;
        public Object LoadAsset(string name, Type type)
        {
            if (!entries.ContainsKey(name)) return null;
            var asset = Load(name);
            return type.IsInstanceOfType(asset) ? asset : asset is GameObject go && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }
        public T[] LoadAllAssets<T>() where T : Object => entries.Keys.Select(Load).OfType<T>().ToArray();

        // A game object's entry may describe a prefab: its "components" (type and fields) and "children" (name, fields,
        // components, children) are made first, then every part's fields are filled; "." and "./a/b" name its parts.
        GameObject root;

        Object Load(string name)
        {
            if (loaded.TryGetValue(name, out var asset)) return asset;
            var entry = entries[name];
            var type = FindType(entry.GetProperty("type").GetString());
            asset = PlaceholderAssets.Blank(name, type);
            loaded[name] = asset;
            var parts = new List<(object part, JsonElement entry)> { (asset, entry) };
            if (asset is GameObject go) Build(go, entry, parts);
            var outer = root;
            root = asset as GameObject;
            foreach (var (part, partEntry) in parts)
                if (partEntry.TryGetProperty("fields", out var fields))
                    foreach (var field in fields.EnumerateObject()) SetMember(part, field.Name, field.Value);
            root = outer;
            return asset;
        }

        void Build(GameObject go, JsonElement entry, List<(object, JsonElement)> parts)
        {
            if (entry.TryGetProperty("components", out var components))
                foreach (var c in components.EnumerateArray())
                {
                    var type = FindType(c.GetProperty("type").GetString());
                    parts.Add((type == typeof(Transform) ? go.transform : go.AddComponent(type), c));
                }
            if (entry.TryGetProperty("children", out var children))
                foreach (var c in children.EnumerateArray())
                {
                    var child = new GameObject(c.GetProperty("name").GetString(), false);
                    child.transform.SetParent(go.transform, false);
                    parts.Add((child, c));
                    Build(child, c, parts);
                }
        }

        Object Part(string path, Type type)
        {
            var part = path == "." ? root : root.transform.Find(path.Substring(2)).gameObject;
            return type == typeof(GameObject) ? part : type == typeof(Transform) ? part.transform : part.GetComponent(type);
        }

        // Types are looked up in the stand-in, then in the assembly that loaded the bundle.
        Assembly owner;
        Type FindType(string fullName) =>
            typeof(AssetBundle).Assembly.GetType(fullName) ?? owner.GetType(fullName) ??
            AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null)
            ?? throw new TypeLoadException("No type " + fullName);

        void SetMember(object target, string member, JsonElement value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var type = target.GetType();
            var field = type.GetField(member, flags);
            var property = field == null ? type.GetProperty(member, flags) : null;
            if (field != null) field.SetValue(target, Convert(value, field.FieldType));
            else property.SetValue(target, Convert(value, property.PropertyType));
        }

        object Convert(JsonElement value, Type type)
        {
            if (value.ValueKind == JsonValueKind.Null) return null;
            if (typeof(Object).IsAssignableFrom(type))
            {
                var text = value.GetString();
                return text.StartsWith("@") ? LoadAsset(text.Substring(1), type) : text.StartsWith(".") ? Part(text, type) : PlaceholderAssets.Get(text, type);
            }
            if (type == typeof(string)) return value.GetString();
            if (type.IsEnum) return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString()) : Enum.ToObject(type, value.GetInt32());
            if (type == typeof(bool)) return value.GetBoolean();
            if (type.IsPrimitive) return System.Convert.ChangeType(value.GetDouble(), type);
            if (type == typeof(Type)) return FindType(value.GetString());
            if (type.IsArray)
            {
                var items = value.EnumerateArray().ToArray();
                var array = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) array.SetValue(Convert(items[i], type.GetElementType()), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in value.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0]));
                return list;
            }
            var instance = Activator.CreateInstance(type, true);
            foreach (var member in value.EnumerateObject()) SetMember(instance, member.Name, member.Value);
            return instance;
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public struct AsyncOperationHandle<TObject>
    {
        readonly TObject result;
        internal AsyncOperationHandle(TObject result) { this.result = result; }
        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        /// <summary>
        /// The handle is complete at once and any key yields a placeholder; Addressables fails the
        /// operation for a key it has no location for.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key) =>
            new AsyncOperationHandle<TObject>((TObject)(object)PlaceholderAssets.Get(key.ToString(), typeof(TObject)));
    }
}
