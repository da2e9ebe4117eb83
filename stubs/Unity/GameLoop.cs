// Stand-in for Unity's player loop and Time: Awake/OnEnable when a component joins a live, active
// object, Start before its first update, FixedUpdate/Update/LateUpdate each step, coroutines,
// OnDisable/OnDestroy, and Destroy carried out at the end of the step.
// GameLoop.Run is the stand-in-only entry point that steps time; the example and the tests call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double now;
        /// <summary>
        /// time and fixedTime read one clock here; in Unity time is the current frame's start and
        /// fixedTime the latest fixed step's, so they can differ.
        /// </summary>
        public static float time => (float)now;
        public static float fixedTime => (float)now;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Always the fixed step in this stub; outside FixedUpdate, Unity's deltaTime is the
        /// duration of the frame itself.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static int frameCount { get; internal set; }
    }

    public static class GameLoop
    {
        sealed class Pending { public double due; public Object target; }

        static readonly List<Component> live = new List<Component>();
        static readonly HashSet<Component> awoken = new HashSet<Component>();
        static readonly HashSet<Component> started = new HashSet<Component>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Pending> destroys = new List<Pending>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Steps the game by the given time, in fixed steps of Time.fixedDeltaTime.</summary>
        public static void Run(float seconds)
        {
            int steps = (int)Math.Round(seconds / Time.fixedDeltaTime);
            for (int i = 0; i < steps; i++) Tick();
        }

        /// <summary>One fixed step: Start, FixedUpdate, Update, coroutines, LateUpdate, then the destroys that are due.</summary>
        public static void Tick()
        {
            Time.now += Time.fixedDeltaTime;
            // This counts fixed steps, while Unity's frameCount counts rendered frames, which need
            // not match the fixed steps.
            Time.frameCount++;
            foreach (var c in Usable())
                if (started.Add(c)) CallMessage(c, "Start");
            // Each step runs FixedUpdate exactly once before Update; Unity runs FixedUpdate zero
            // or more times per frame as elapsed time requires.
            foreach (var c in Usable()) CallMessage(c, "FixedUpdate");
            foreach (var c in Usable()) CallMessage(c, "Update");
            ResumeCoroutines();
            foreach (var c in Usable()) CallMessage(c, "LateUpdate");
            FlushDestroys();
            live.RemoveAll(c => c.isDestroyed);
        }

        internal static void FlushDestroys()
        {
            foreach (var p in destroys.Where(p => p.due <= Time.now + 1e-6).ToArray())
            {
                destroys.Remove(p);
                DestroyNow(p.target);
            }
        }

        static bool Usable(Component c) => c is MonoBehaviour b && !b.isDestroyed && b.enabled && awoken.Contains(b) && b.gameObject.activeInHierarchy && b.gameObject.IsLive;
        static Component[] Usable() => live.Where(Usable).ToArray();

        internal static IEnumerable<Component> LiveComponents() => live.Where(c => !c.isDestroyed && c.gameObject.IsLive).ToArray();

        internal static void CallMessage(object target, string name)
        {
            var type = target.GetType();
            if (!messages.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, name)] = method;
            }
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, null);
                if (result is IEnumerator routine && target is MonoBehaviour mb) StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static void Wake(Component c)
        {
            if (!awoken.Add(c)) return;
            live.Add(c);
            CallMessage(c, "Awake");
            if (c is Behaviour b && b.enabled && !c.isDestroyed && c.gameObject.activeInHierarchy) CallMessage(c, "OnEnable");
        }

        internal static void ComponentAdded(Component c)
        {
            if (c.gameObject.IsLive && c.gameObject.activeInHierarchy) Wake(c);
        }

        internal static void WakeHierarchy(GameObject root)
        {
            if (!root.IsLive) return;
            foreach (var go in root.Hierarchy(false).ToArray())
                foreach (var c in go.components.ToArray()) Wake(c);
        }

        static IEnumerable<GameObject> ActiveBranch(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf)
                    foreach (var g in ActiveBranch(child.gameObject)) yield return g;
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (!go.IsLive) return;
            foreach (var g in ActiveBranch(go).ToArray())
                foreach (var c in g.components.ToArray())
                {
                    if (active && !awoken.Contains(c)) Wake(c);
                    else if (awoken.Contains(c) && c is Behaviour b && b.enabled) CallMessage(c, active ? "OnEnable" : "OnDisable");
                }
            if (!active) coroutines.RemoveAll(co => co.owner.gameObject.transform.IsChildOf(go.transform));
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (awoken.Contains(b) && b.gameObject.activeInHierarchy && b.gameObject.IsLive)
                CallMessage(b, b.enabled ? "OnEnable" : "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (!obj) return;
            destroys.Add(new Pending { due = Time.now + delay, target = obj });
        }

        internal static void DestroyNow(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject go:
                    foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                    foreach (var c in go.components.Skip(1).ToArray()) DestroyNow(c);
                    go.transform.SetParent(null, false);
                    go.transform.isDestroyed = true;
                    awoken.Remove(go.transform);
                    break;
                // Destroying a Transform does nothing here; Unity refuses it with an error,
                // because a Transform goes only with its game object.
                case Transform t:
                    return;
                case Component c:
                    if (awoken.Contains(c))
                    {
                        if (c is Behaviour b && b.enabled && c.gameObject.activeInHierarchy) CallMessage(c, "OnDisable");
                        CallMessage(c, "OnDestroy");
                    }
                    awoken.Remove(c);
                    started.Remove(c);
                    c.gameObject.components.Remove(c);
                    coroutines.RemoveAll(co => co.owner == c);
                    break;
                case ScriptableObject so:
                    CallMessage(so, "OnDestroy");
                    break;
            }
            obj.isDestroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            Advance(co);
            if (!co.done) coroutines.Add(co);
            return co;
        }

        static void Advance(Coroutine co)
        {
            co.waitingOn = null;
            while (co.stack.Count > 0)
            {
                var top = co.stack.Peek();
                if (!top.MoveNext())
                {
                    co.stack.Pop();
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        co.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        co.waitingOn = wait;
                        co.resumeAt = Time.now + wait.seconds;
                        return;
                    default:
                        co.waitingOn = top.Current;
                        return;
                }
            }
            co.done = true;
        }

        static void ResumeCoroutines()
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.done || co.owner.isDestroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                // Any other yield, such as null or WaitForFixedUpdate, resumes after the next
                // step's Update; Unity resumes WaitForFixedUpdate right after FixedUpdate.
                bool ready = co.waitingOn switch
                {
                    WaitForSeconds _ => co.resumeAt <= Time.now + 1e-6,
                    Coroutine other => other.done,
                    _ => true,
                };
                if (ready) Advance(co);
            }
            coroutines.RemoveAll(co => co.done);
        }
    }
}
