// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Behaviour,
// MonoBehaviour, ScriptableObject): the truth test, deep-copy Instantiate, Destroy at the end of the
// step, components, activation and the lifecycle calls that GameLoop drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    /// <summary>
    /// The required type is ignored, so AddComponent here never adds it. Unity adds required
    /// components automatically.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName, fileName; public int order; }

    public class Object
    {
        static int lastInstanceId;
        readonly int instanceId = ++lastInstanceId;
        [SerializeField] string objectName = "";
        internal bool isDestroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other is null && !this;
        public override int GetHashCode() => instanceId;

        public static implicit operator bool(Object exists) => !(exists is null) && !exists.isDestroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = x is null, yNull = y is null;
            if (xNull && yNull) return true;
            if (yNull) return x.isDestroyed;
            if (xNull) return y.isDestroyed;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original, null, null, null, true);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Copy(original, parent, null, null, false);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Copy(original, null, position, rotation, true);

        static Object Copy(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo is null)
            {
                var copy = ObjectCopier.CopyAsset(original);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = ObjectCopier.CopyHierarchy(sourceGo);
            var root = (GameObject)map[sourceGo];
            root.name = sourceGo.name + "(Clone)";
            root.isLiveRoot = true;
            if (parent) root.transform.SetParent(parent, worldPositionStays);
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            GameLoop.WakeHierarchy(root);
            return map[original];
        }

        public static void Destroy(Object obj) => GameLoop.ScheduleDestroy(obj, 0f);
        public static void Destroy(Object obj, float t) => GameLoop.ScheduleDestroy(obj, t);
        public static void DestroyImmediate(Object obj) => GameLoop.DestroyNow(obj);

        public static T[] FindObjectsOfType<T>() where T : Object => GameLoop.LiveComponents().OfType<T>().ToArray();
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            GameLoop.CallMessage(so, "Awake");
            GameLoop.CallMessage(so, "OnEnable");
            return so;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        public override string name { get => owner?.name; set { if (owner != null) owner.name = value; } }

        public T GetComponent<T>() => owner.GetComponent<T>();
        public Component GetComponent(Type type) => owner.GetComponent(type);
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => owner.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool isEnabled = true;
        public bool enabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                GameLoop.EnabledChanged(this);
            }
        }
        public bool isActiveAndEnabled => isEnabled && owner != null && owner.activeInHierarchy;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly MonoBehaviour owner;
        internal object waitingOn;
        internal double resumeAt;
        internal bool done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) => GameLoop.StartCoroutine(this, routine);
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool isLiveRoot;
        /// <summary>A blank game asset: Find, GetChild and GetComponent add what is asked for.</summary>
        internal bool placeholder;
        /// <summary>Counts that a placeholder gives for a component list the plug-in indexes.</summary>
        internal Dictionary<Type, int> placeholderCounts;
        bool isActive = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var type in components) AddComponent(type);
        }
        internal GameObject(string name, bool live)
        {
            this.name = name;
            isLiveRoot = live;
            // Every game object here gets a RectTransform as its transform, where Unity gives a
            // plain Transform unless a RectTransform is asked for.
            var t = new RectTransform();
            t.owner = this;
            components.Add(t);
        }

        public Transform transform => (Transform)components[0];
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => isActive;
        public bool activeInHierarchy => isActive && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Always the active scene here, unlike Unity, which gives the scene the object belongs to.
        /// </summary>
        public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();
        internal bool IsLive => transform.root.gameObject.isLiveRoot && !isDestroyed;

        public void SetActive(bool value)
        {
            if (isActive == value) return;
            bool wasActive = activeInHierarchy;
            isActive = value;
            if (wasActive != activeInHierarchy) GameLoop.ActiveChanged(this, activeInHierarchy);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            // Types registered with RegisterConcreteType are swapped for their registered type, so
            // an abstract or base type can be asked for. Unity refuses to add an abstract type.
            var component = (Component)Activator.CreateInstance(ConcreteType(componentType), true);
            component.owner = this;
            components.Add(component);
            GameLoop.ComponentAdded(component);
            return component;
        }

        static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();
        /// <summary>The type a placeholder adds when an abstract or base type is asked for.</summary>
        internal static void RegisterConcreteType(Type asked, Type added) => concreteTypes[asked] = added;
        static Type ConcreteType(Type type) => concreteTypes.TryGetValue(type, out var t) ? t : type;

        internal Component FindComponent(Type type) => components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.isDestroyed);
        internal T FindComponent<T>() => (T)(object)components.FirstOrDefault(c => c is T && !c.isDestroyed);

        Component GetOrAdd(Type type)
        {
            var found = FindComponent(type);
            // A blank game asset lacks only parts of the game's own (stand-in) types, never the plug-in's.
            if (found is null && placeholder && type.Assembly == typeof(GameObject).Assembly && typeof(Component).IsAssignableFrom(type) && (!type.IsAbstract || concreteTypes.ContainsKey(type)))
                found = AddComponent(type);
            return found;
        }

        /// <summary>
        /// On a placeholder, a missing component of the game's own types is added instead of giving
        /// null as Unity does. TryGetComponent never adds.
        /// </summary>
        public T GetComponent<T>() => (T)(object)GetOrAdd(typeof(T));
        public Component GetComponent(Type type) => GetOrAdd(type);
        public T[] GetComponents<T>() => components.Where(c => c is T && !c.isDestroyed).Cast<T>().ToArray();
        public bool TryGetComponent<T>(out T component)
        {
            component = FindComponent<T>();
            return component != null;
        }

        internal IEnumerable<GameObject> Hierarchy(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var go in child.gameObject.Hierarchy(includeInactive)) yield return go;
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            foreach (var go in Hierarchy(includeInactive || placeholder))
            {
                var c = go.FindComponent<T>();
                if (c != null) return c;
            }
            return placeholder ? GetComponent<T>() : default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            // On a placeholder, children carrying T are added until the count registered for T is
            // reached, which Unity never does.
            if (placeholder && placeholderCounts != null && placeholderCounts.TryGetValue(typeof(T), out int count))
                while (Hierarchy(true).Count(g => g.FindComponent<T>() != null) < count)
                    transform.AddPlaceholderChild(typeof(T).Name).gameObject.AddComponent(ConcreteType(typeof(T)));
            return Hierarchy(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        }
    }

    /// <summary>Copies game objects with their components and serialized fields, as Instantiate does.</summary>
    internal static class ObjectCopier
    {
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var fields = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                fields.AddRange(t.GetFields(InstanceFields).Where(f =>
                    !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
            return fieldCache[type] = fields.ToArray();
        }

        internal static Dictionary<Object, Object> CopyHierarchy(GameObject source)
        {
            var map = new Dictionary<Object, Object>();
            CopyStructure(source, null, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform))
                    CopyFields(from, pair.Value, map);
            return map;
        }

        static void CopyStructure(GameObject source, Transform parent, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, false)
            {
                placeholder = source.placeholder,
                placeholderCounts = source.placeholderCounts,
                layer = source.layer,
            };
            if (!source.activeSelf) copy.SetActive(false);
            var t = copy.transform;
            if (parent != null) t.SetParent(parent, false);
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = t;
            foreach (var component in source.components.Skip(1))
            {
                if (component.isDestroyed) continue;
                var c = (Component)Activator.CreateInstance(component.GetType(), true);
                c.owner = copy;
                copy.components.Add(c);
                map[component] = c;
            }
            foreach (var child in source.transform.children) CopyStructure(child.gameObject, t, map);
        }

        internal static Object CopyAsset(Object original)
        {
            var copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            return copy;
        }

        internal static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var field in SerializedFields(from.GetType()))
                field.SetValue(to, CopyValue(field.GetValue(from), field.GetValue(to), map, 0));
        }

        static object CopyValue(object value, object fallback, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
            }
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum) return value;
            if (depth > 8) return fallback;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), null, map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value) list.Add(CopyValue(item, null, map, depth + 1));
                return list;
            }
            if (!type.IsSerializable || typeof(Delegate).IsAssignableFrom(type)) return fallback;
            var fields = SerializedFields(type);
            if (type.IsValueType && fields.All(f => f.FieldType.IsPrimitive || f.FieldType.IsEnum)) return value;
            var instance = type.IsValueType ? value : Activator.CreateInstance(type, true);
            foreach (var field in fields)
                field.SetValue(instance, CopyValue(field.GetValue(value), field.GetValue(instance), map, depth + 1));
            return instance;
        }
    }
}
