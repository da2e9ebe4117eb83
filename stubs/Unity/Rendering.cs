// Stand-in for Unity's rendering, particles, lights, animation and small engine helpers: the
// Renderer family (material instancing as Unity does), MeshFilter, ParticleSystem with its main
// module, Light, Animator, AnimationCurve, Application, ColorUtility, Gizmos, TextArea, the
// post-processing stack's volume/profile/parameters, and the Decal and DynamicBone asset components.
// Also gives blank placeholder assets their Unity shape (concrete types, indexed list counts).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        [SerializeField] Material[] slots;
        // Materials this renderer owns: instanced by reading material(s), or assigned through them.
        readonly HashSet<Material> owned = new HashSet<Material>();

        Material[] Slots()
        {
            if (slots != null) return slots;
            int count = 0;
            if (gameObject.placeholder)
                count = transform.root.gameObject.placeholderCounts?.TryGetValue(typeof(Material), out int n) == true ? n : 1;
            return slots = Enumerable.Range(0, count).Select(i => new Material { name = i == 0 ? name : name + " " + i }).ToArray();
        }

        Material Own(Material m)
        {
            if (m == null || owned.Contains(m)) return m;
            var copy = new Material(m) { name = m.name + " (Instance)" };
            owned.Add(copy);
            return copy;
        }

        public Material sharedMaterial
        {
            get => Slots().FirstOrDefault();
            set { if (Slots().Length == 0) slots = new[] { value }; else slots[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])Slots().Clone(); set => slots = (Material[])value.Clone(); }
        public Material material
        {
            get => Slots().Length == 0 ? null : slots[0] = Own(slots[0]);
            set { sharedMaterial = value; owned.Add(value); }
        }
        public Material[] materials
        {
            get
            {
                var m = Slots();
                for (int i = 0; i < m.Length; i++) m[i] = Own(m[i]);
                return (Material[])m.Clone();
            }
            set { slots = (Material[])value.Clone(); owned.UnionWith(value); }
        }
        public void SetSharedMaterials(Material[] materials, int count) => slots = materials.Take(count).ToArray();
        public void SetMaterials(List<Material> materials) => this.materials = materials.ToArray();
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }
    public class ParticleSystemRenderer : Renderer
    {
        public Mesh mesh;
        public Material trailMaterial;
        public float minParticleSize, maxParticleSize = 0.5f;
    }
    public class TrailRenderer : Renderer
    {
        public float time = 5, startWidth = 1, endWidth = 1, widthMultiplier = 1;
        public Color startColor = Color.white, endColor = Color.white;
    }
    public class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] positions = { Vector3.zero, Vector3.forward };
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position)
        {
            if (index < positions.Length) positions[index] = position;
            else Debug.LogError("LineRenderer.SetPosition index out of bounds!");
        }
        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unity's mesh getter gives the filter its own copy of the shared mesh on first read. Here
        /// it returns the shared mesh itself, so edits reach every user of that mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public sealed class Light : Behaviour
    {
        public Color color = Color.white;
        public float intensity = 1, range = 10;
    }

    public enum ParticleSystemScalingMode { Hierarchy, Local }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] MinMaxGradient startColor = Color.white;
        [SerializeField] float simulationSpeed = 1;
        [SerializeField] ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;

        public MainModule main => new MainModule(this);

        // Module structs write through to their system, as in Unity.
        public struct MainModule
        {
            readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public float simulationSpeed { get => system.simulationSpeed; set => system.simulationSpeed = value; }
            public ParticleSystemScalingMode scalingMode { get => system.scalingMode; set => system.scalingMode = value; }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient { color = color };
        }
    }

    public sealed class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        readonly List<string> layers = new List<string>();
        internal readonly Dictionary<int, string> states = new Dictionary<int, string>();

        T Get<T>(string name) => parameters.TryGetValue(name, out var v) && v is T t ? t : default;
        /// <summary>
        /// Any name is stored, and GetFloat reads 0 unless a float was stored under it, while Unity
        /// warns and ignores a parameter its controller lacks.
        /// </summary>
        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => Get<float>(name);
        // A blank controller gives each layer that is asked for the next index.
        public int GetLayerIndex(string layerName)
        {
            // Unity gives -1 for a layer its controller lacks. Here each new name is appended, so
            // the first name asked for gets 0 and the next gets 1.
            if (!layers.Contains(layerName)) layers.Add(layerName);
            return layers.IndexOf(layerName);
        }
        /// <summary>
        /// Only records the state name per layer, readable through states, while Unity starts
        /// playing that state.
        /// </summary>
        public void Play(string stateName, int layer) => states[layer] = stateName;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] Keyframe[] keyframes;
        public AnimationCurve() : this(new Keyframe[0]) { }
        public AnimationCurve(params Keyframe[] keys) { keyframes = keys; }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve(new Keyframe(timeStart, valueStart, 0, 0), new Keyframe(timeEnd, valueEnd, 0, 0));

        // Cubic Hermite between neighbouring keys, held at the end values outside them.
        public float Evaluate(float time)
        {
            var k = keyframes;
            if (k.Length == 0) return 0;
            if (time <= k[0].time) return k[0].value;
            if (time >= k[k.Length - 1].time) return k[k.Length - 1].value;
            int i = 0;
            while (time > k[i + 1].time) i++;
            Keyframe a = k[i], b = k[i + 1];
            float dt = b.time - a.time, s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * a.outTangent * dt + (3 * s2 - 2 * s3) * b.value + (s3 - s2) * b.inTangent * dt;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGBA(Color color)
        {
            Color32 c = color;
            return $"{c.r:X2}{c.g:X2}{c.b:X2}{c.a:X2}";
        }
    }

    public static class Gizmos
    {
        public static Matrix4x4 matrix;
        public static Color color;
        /// <summary>
        /// Draws nothing, while Unity draws the cube in the editor's scene view.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute(int minLines, int maxLines) { } }

    // The Unity-side shape of blank game assets; PlaceholderAssets runs this before its first asset.
    internal static class UnityAssetShapes
    {
        internal static void Register()
        {
            GameObject.RegisterConcreteType(typeof(Renderer), typeof(MeshRenderer));
            GameObject.RegisterConcreteType(typeof(Collider), typeof(SphereCollider));
            // Lists the plug-in indexes: renderer material slots and component lists.
            PlaceholderAssets.SetCount("prefabs/projectileghosts/SawmerangGhost", typeof(Material), 2);
            PlaceholderAssets.SetCount("prefabs/effects/LevelUpEffect", typeof(Material), 2);
            PlaceholderAssets.SetCount("prefabs/networkedobjects/LogPickup", typeof(Material), 2);
            PlaceholderAssets.SetCount("Prefabs/Effects/MuzzleFlashes/MuzzleflashMageLightningLarge", typeof(ParticleSystemRenderer), 4);
            PlaceholderAssets.SetCount("6d0dc1abdc7493b4d8875a220e487de4", typeof(UI.Image), 8);
            PlaceholderAssets.SetCount("6d0dc1abdc7493b4d8875a220e487de4", typeof(RoR2.UI.ActiveReloadBarController), 1);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public sealed class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile;
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            settings.Add(effect);
            return effect;
        }
    }

    [Serializable]
    public class PostProcessEffectSettings : ScriptableObject
    {
        public BoolParameter enabled = new BoolParameter();
    }

    [Serializable] public class ParameterOverride<T> { public bool overrideState; public T value; }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
}

namespace ThreeEyedGames
{
    public class Decal : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Material Material;
    }
}

public class DynamicBone : UnityEngine.MonoBehaviour
{
    public UnityEngine.Transform m_Root;
    public float m_UpdateRate, m_Damping, m_Elasticity, m_Stiffness;
    public UnityEngine.Vector3 m_Gravity;
}
