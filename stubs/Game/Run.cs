// Stand-in for the game's runs and stages: the xoroshiro128+ generator, the run (seed, rngs, stage
// count, drop lists per tier), stages with their start events, scene definitions and the scene
// catalog. Run.Begin and Run.AdvanceStage are the stand-in's entry points to start a run and a stage.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

namespace RoR2
{
    /// <summary>The public-domain xoroshiro128+ generator (Blackman and Vigna), seeded through splitmix64.</summary>
    public class Xoroshiro128Plus
    {
        ulong state0, state1;

        public Xoroshiro128Plus(ulong seed)
        {
            state0 = SplitMix64(ref seed);
            state1 = SplitMix64(ref seed);
        }

        static ulong SplitMix64(ref ulong x)
        {
            ulong z = x += 0x9E3779B97F4A7C15UL;
            z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
            z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
            return z ^ (z >> 31);
        }

        static ulong RotateLeft(ulong x, int k) => (x << k) | (x >> (64 - k));

        public ulong nextUlong
        {
            get
            {
                ulong s0 = state0, s1 = state1, result = s0 + s1;
                s1 ^= s0;
                state0 = RotateLeft(s0, 24) ^ s1 ^ (s1 << 16);
                state1 = RotateLeft(s1, 37);
                return result;
            }
        }

        // The top 24 bits as a float in [0, 1).
        public float nextNormalizedFloat => (nextUlong >> 40) * (1f / (1 << 24));
        public float RangeFloat(float minInclusive, float maxExclusive) => minInclusive + (maxExclusive - minInclusive) * nextNormalizedFloat;
        public int RangeInt(int minInclusive, int maxExclusive) => minInclusive + (int)(nextUlong % (ulong)(maxExclusive - minInclusive));
        public T NextElementUniform<T>(List<T> list) => list[RangeInt(0, list.Count)];
    }

    public class RoR2Application : MonoBehaviour
    {
        public static readonly Xoroshiro128Plus rng = new Xoroshiro128Plus(UnityEngine.Random.NextSeed());
    }

    public partial class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }
        public Xoroshiro128Plus runRNG, treasureRng;
        public int stageClearCount;
        public float teamlessDamageCoefficient = 1f;
        public List<PickupIndex> availableTier1DropList, availableTier2DropList, availableTier3DropList;

        /// <summary>Stand-in entry point: ends the current run, starts a new one with the seed and enters its first stage.</summary>
        public static Run Begin(ulong seed, string firstStage = "golemplains") => Begin<Run>(seed, firstStage);
        public static T Begin<T>(ulong seed, string firstStage = "golemplains") where T : Run
        {
            if (instance) DestroyImmediate(instance.gameObject);
            if (Stage.instance) DestroyImmediate(Stage.instance.gameObject);
            instance = new GameObject("Run").AddComponent<T>();
            instance.runRNG = new Xoroshiro128Plus(seed);
            instance.treasureRng = new Xoroshiro128Plus(instance.runRNG.nextUlong);
            List<PickupIndex> Drops(ItemTier tier) => PickupCatalog.allPickups.Where(p => p.itemTier == tier && !ItemCatalog.GetItemDef(p.itemIndex).hidden).Select(p => p.pickupIndex).ToList();
            instance.availableTier1DropList = Drops(ItemTier.Tier1);
            instance.availableTier2DropList = Drops(ItemTier.Tier2);
            instance.availableTier3DropList = Drops(ItemTier.Tier3);
            instance.OnBegin();
            instance.AdvanceStage(SceneCatalog.FindSceneDef(firstStage));
            return (T)instance;
        }

        partial void OnBegin();

        /// <summary>Leaves the current stage (counting it as cleared) and enters the scene's stage; the stage starts on the next step.</summary>
        public void AdvanceStage(SceneDef nextScene)
        {
            if (Stage.instance)
            {
                stageClearCount++;
                DestroyImmediate(Stage.instance.gameObject);
            }
            // Unlike the game's, which has the server change to the next scene, this only sets the
            // active scene name and builds a bare stage object with its components.
            SceneManager.activeSceneName = nextScene.cachedName;
            var stage = new GameObject("Stage " + nextScene.cachedName);
            stage.AddComponent<Stage>();
            stage.AddComponent<ClassicStageInfo>();
            stage.AddComponent<DirectorCore>();
        }
    }

    public class Stage : NetworkBehaviour
    {
        public static Stage instance { get; private set; }
        public static event Action<Stage> onServerStageBegin;

        protected void OnEnable() => instance = this;
        protected void OnDisable() { if (instance == this) instance = null; }
        protected void Start()
        {
            if (NetworkServer.active) onServerStageBegin?.Invoke(this);
        }
    }

    public class SceneDef : ScriptableObject
    {
        public string cachedName;
    }

    public static class SceneCatalog
    {
        /// <summary>
        /// A fixed list of names, each with a bare definition; the game fills its catalog from its
        /// scene assets, whose definitions carry much more than a name.
        /// </summary>
        static readonly SceneDef[] scenes = new[]
        {
            "ancientloft", "arena", "artifactworld", "blackbeach", "blackbeach2", "dampcavesimple", "foggyswamp", "frozenwall",
            "goldshores", "golemplains", "golemplains2", "goolake", "moon2", "rootjungle", "shipgraveyard", "skymeadow",
            "snowyforest", "sulfurpools", "voidstage", "wispgraveyard", "itancientloft", "itgoolake", "itskymeadow",
            "drybasin", "FBLScene", "forgottenhaven",
        }.Select(name =>
        {
            var def = ScriptableObject.CreateInstance<SceneDef>();
            def.name = def.cachedName = name;
            return def;
        }).ToArray();

        public static IEnumerable<SceneDef> allSceneDefs => scenes;
        public static SceneDef FindSceneDef(string sceneName) => scenes.FirstOrDefault(s => s.cachedName == sceneName);
    }
}
