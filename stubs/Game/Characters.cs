// Stand-in for the game's own characters: their body and master prefabs are the blank assets under
// their keys, given the components and base stats of the game's bodies (monsters: death rewards
// naming their log) when first loaded; and the body and master catalogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    internal static partial class GameCharacters
    {
        internal sealed class Info
        {
            public string name, token;
            public float health, levelHealth, damage, levelDamage, armor, speed = 7, regen = 1;
            public bool player;
            public string[] modelChildren = Array.Empty<string>();
        }

        internal static readonly Info[] bodies =
        {
            new Info { name = "CommandoBody", token = "COMMANDO_BODY_NAME", health = 110, levelHealth = 33, damage = 12, levelDamage = 2.4f, player = true },
            new Info { name = "MageBody", token = "MAGE_BODY_NAME", health = 110, levelHealth = 33, damage = 12, levelDamage = 2.4f, player = true },
            new Info { name = "LoaderBody", token = "LOADER_BODY_NAME", health = 160, levelHealth = 48, damage = 12, levelDamage = 2.4f, armor = 20, player = true, modelChildren = new[] { "MuzzleLeft" } },
            new Info { name = "CrocoBody", token = "CROCO_BODY_NAME", health = 160, levelHealth = 48, damage = 15, levelDamage = 3, armor = 20, player = true },
            new Info { name = "RailgunnerBody", token = "RAILGUNNER_BODY_NAME", health = 110, levelHealth = 33, damage = 12, levelDamage = 2.4f, player = true },
            new Info { name = "LemurianBody", token = "LEMURIAN_BODY_NAME", health = 80, levelHealth = 24, damage = 11, levelDamage = 2.2f, speed = 6, regen = 0, modelChildren = new[] { "LemurianMesh" } },
            new Info { name = "BeetleBody", token = "BEETLE_BODY_NAME", health = 80, levelHealth = 24, damage = 12, levelDamage = 2.4f, speed = 6, regen = 0 },
            new Info { name = "GolemBody", token = "GOLEM_BODY_NAME", health = 480, levelHealth = 144, damage = 20, levelDamage = 4, armor = 20, speed = 5, regen = 0, modelChildren = new[] { "Eye" } },
        };

        static readonly Dictionary<string, string> masters = new Dictionary<string, string>
        {
            ["CommandoMonsterMaster"] = "CommandoBody",
            ["LemurianMaster"] = "LemurianBody",
            ["BeetleMaster"] = "BeetleBody",
            ["GolemMaster"] = "GolemBody",
            ["PlayerMaster"] = "CommandoBody",
        };

        [ModuleInitializer]
        internal static void Register()
        {
            foreach (var info in bodies)
                PlaceholderAssets.Build("Prefabs/CharacterBodies/" + info.name, () => BuildBody(info));
            foreach (var master in masters)
                PlaceholderAssets.Build("Prefabs/CharacterMasters/" + master.Key, () => BuildMaster(master.Key, master.Value));
        }

        internal static GameObject BodyPrefab(string name) => LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + name);

        static GameObject BuildBody(Info info)
        {
            var go = new GameObject(info.name, false);
            go.AddComponent<NetworkIdentity>();
            var body = go.AddComponent<CharacterBody>();
            body.baseNameToken = info.token;
            body.baseMaxHealth = info.health;
            body.levelMaxHealth = info.levelHealth;
            body.baseDamage = info.damage;
            body.levelDamage = info.levelDamage;
            body.baseArmor = info.armor;
            body.baseMoveSpeed = info.speed;
            body.baseRegen = info.regen;
            body.levelRegen = info.regen * 0.2f;
            if (info.player) go.AddComponent<Interactor>();
            go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>();
            // A monster's death rewards name its monster log.
            if (!info.player) go.AddComponent<DeathRewards>().logUnlockableDef = LogUnlockable(info.name);
            BuildBodyParts(go, info);
            BuildModel(go, info);
            BuildDeathAndSounds(go);
            return go;
        }

        static partial void BuildDeathAndSounds(GameObject body);

        static partial void BuildBodyParts(GameObject body, Info info);
        static partial void BuildModel(GameObject body, Info info);

        static UnlockableDef LogUnlockable(string bodyName)
        {
            var def = ScriptableObject.CreateInstance<UnlockableDef>();
            def.cachedName = "Logs." + bodyName;
            return def;
        }

        static GameObject BuildMaster(string name, string bodyName)
        {
            var go = new GameObject(name, false);
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<Inventory>();
            var master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = BodyPrefab(bodyName);
            if (name == "PlayerMaster")
            {
                go.AddComponent<PlayerCharacterMasterController>();
                master.destroyOnBodyDeath = false;
            }
            BuildMasterParts(go, name);
            return go;
        }

        static partial void BuildMasterParts(GameObject master, string name);
    }

    /// <summary>
    /// This stub only holds the log unlockable; the game's DeathRewards also gives gold and
    /// experience to the killer's side when the body dies.
    /// </summary>
    public class DeathRewards : MonoBehaviour
    {
        public UnlockableDef logUnlockableDef;
    }

    public static partial class BodyCatalog
    {
        static GameObject[] bodyPrefabs = Array.Empty<GameObject>();
        public static IEnumerable<GameObject> allBodyPrefabs => bodyPrefabs;
        public static readonly ResourceAvailability availability = new ResourceAvailability();

        internal static void Init(IEnumerable<GameObject> modBodies)
        {
            bodyPrefabs = GameCharacters.bodies.Select(b => GameCharacters.BodyPrefab(b.name)).Concat(modBodies).Distinct().ToArray();
            for (int i = 0; i < bodyPrefabs.Length; i++) bodyPrefabs[i].FindComponent<CharacterBody>().bodyIndex = (BodyIndex)i;
            availability.MakeAvailable();
        }

        public static GameObject GetBodyPrefab(BodyIndex index) => index >= 0 && (int)index < bodyPrefabs.Length ? bodyPrefabs[(int)index] : null;
        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, b => b.name == bodyName);
        public static BodyIndex FindBodyIndex(GameObject bodyObject) => bodyObject && bodyObject.TryGetComponent(out CharacterBody body) ? body.bodyIndex : BodyIndex.None;
    }

    /// <summary>Calls the callbacks once the resource is available, at once if it already is.</summary>
    public class ResourceAvailability
    {
        event Action onAvailable;
        public bool available { get; private set; }
        public void CallWhenAvailable(Action callback)
        {
            if (available) callback();
            else onAvailable += callback;
        }
        public void MakeAvailable()
        {
            available = true;
            var callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}
