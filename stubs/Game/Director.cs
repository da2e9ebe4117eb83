// Stand-in for the game's director: spawn cards and their spawning, director cards, card category
// selections and their pools, the stage's spawn pools (ClassicStageInfo, built afresh for every
// stage), the stage's navigation graphs, and DirectorCore spawning a request where its placement rule puts it.
using System;
using System.Linq;
using RoR2.Navigation;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Navigation
{
    [Flags] public enum NodeFlags : byte { None = 0, NoCharacterSpawn = 4, NoChestSpawn = 8 }

    public class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground }
    }

    /// <summary>A stage's navigation points, each with the largest hull that fits there; the nearest fitting one is found.</summary>
    public class NodeGraph : ScriptableObject
    {
        public struct NodeIndex
        {
            public int nodeIndex;
            public NodeIndex(int nodeIndex) { this.nodeIndex = nodeIndex; }
            public static readonly NodeIndex invalid = new NodeIndex(-1);
            public static bool operator ==(NodeIndex a, NodeIndex b) => a.nodeIndex == b.nodeIndex;
            public static bool operator !=(NodeIndex a, NodeIndex b) => a.nodeIndex != b.nodeIndex;
            public override bool Equals(object obj) => obj is NodeIndex other && other == this;
            public override int GetHashCode() => nodeIndex;
        }

        public Vector3[] positions = Array.Empty<Vector3>();
        public HullClassification[] hulls = Array.Empty<HullClassification>();

        public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity)
        {
            var best = NodeIndex.invalid;
            for (int i = 0; i < positions.Length; i++)
                if (hulls[i] >= hullClassification && (positions[i] - position).magnitude <= maxDistance && (best == NodeIndex.invalid || (positions[i] - position).magnitude < (positions[best.nodeIndex] - position).magnitude))
                    best = new NodeIndex(i);
            return best;
        }

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            bool valid = nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < positions.Length;
            position = valid ? positions[nodeIndex.nodeIndex] : Vector3.zero;
            return valid;
        }
    }
}

namespace RoR2
{
    public class SpawnCard : ScriptableObject
    {
        public enum EliteRules { Default }

        public struct SpawnResult
        {
            public GameObject spawnedInstance;
        }

        public GameObject prefab;
        public bool sendOverNetwork, occupyPosition;
        public HullClassification hullSize;
        public MapNodeGroup.GraphType nodeGraphType;
        public NodeFlags requiredFlags, forbiddenFlags;
        public int directorCreditCost;
        public EliteRules eliteRules;

        public virtual SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            var spawned = Instantiate(prefab, position, rotation);
            if (sendOverNetwork) NetworkServer.Spawn(spawned);
            return new SpawnResult { spawnedInstance = spawned };
        }
    }

    public class CharacterSpawnCard : SpawnCard
    {
        public bool noElites, forbiddenAsBoss;

        // The master joins its summoner's team (monsters when there is none) and its body spawns at the place.
        public override SpawnResult DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest spawnRequest)
        {
            var result = base.DoSpawn(position, rotation, spawnRequest);
            var master = result.spawnedInstance.GetComponent<CharacterMaster>();
            master.teamIndex = spawnRequest.summonerBodyObject ? TeamComponent.GetObjectTeam(spawnRequest.summonerBodyObject) : TeamIndex.Monster;
            master.SpawnBody(position, rotation);
            // A summoned character's AI follows its summoner.
            var ai = result.spawnedInstance.GetComponent<CharacterAI.BaseAI>();
            if (ai && spawnRequest.summonerBodyObject) ai.leader.gameObject = spawnRequest.summonerBodyObject;
            return result;
        }
    }

    public class InteractableSpawnCard : SpawnCard
    {
        public bool orientToFloor, slightlyRandomizeOrientation, skipSpawnWhenSacrificeArtifactEnabled;
    }

    public class DirectorCard
    {
        public SpawnCard spawnCard;
        public int selectionWeight, minimumStageCompletions;
        public bool preventOverhead;
        public DirectorCore.MonsterSpawnDistance spawnDistance;
    }

    public class DirectorCardCategorySelection : ScriptableObject
    {
        [Serializable]
        public struct Category
        {
            public string name;
            public DirectorCard[] cards;
        }

        public Category[] categories = Array.Empty<Category>();

        public int AddCategory(string name, float selectionWeight)
        {
            // The selection weight is dropped in this stub; the game's category keeps it, and the
            // director uses it to pick among categories.
            categories = categories.Append(new Category { name = name, cards = Array.Empty<DirectorCard>() }).ToArray();
            return categories.Length - 1;
        }

        public int AddCard(int categoryIndex, DirectorCard card)
        {
            categories[categoryIndex].cards = categories[categoryIndex].cards.Append(card).ToArray();
            return categories[categoryIndex].cards.Length - 1;
        }

        public int FindCategoryIndexByName(string categoryName) => Array.FindIndex(categories, c => c.name == categoryName);
    }

    public class DccsPool : ScriptableObject
    {
        [Serializable]
        public class PoolEntry
        {
            public DirectorCardCategorySelection dccs;
        }

        [Serializable]
        public class Category
        {
            public PoolEntry[] alwaysIncluded;
        }

        public Category[] poolCategories;
    }

    /// <summary>The stage's spawn pools, rebuilt from the game's categories and cards when the stage loads.</summary>
    public class ClassicStageInfo : MonoBehaviour
    {
        public static ClassicStageInfo instance { get; private set; }
        public DccsPool monsterDccsPool, interactableDccsPool;

        protected void Awake()
        {
            instance = this;
            RebuildCards();
        }

        public void RebuildCards() => global::On.RoR2.ClassicStageInfo.rebuildCards.Chain<global::On.RoR2.ClassicStageInfo.orig_RebuildCards>(self =>
        {
            self.monsterDccsPool = Pool("Basic Monsters", "LemurianMaster", "BeetleMaster", "Minibosses", "GolemMaster", "Champions", "Special");
            self.interactableDccsPool = Pool("Chests", "Chest/Chest1", "Barrels", "Shrines", "Shrines/ShrineChance", "Drones", "Misc", "Rare", "Duplicator");
        }, (h, o) => s => h(o, s))(this);

        // Names with a slash are the game's interactables, names ending in "Master" its monsters; the others start a category.
        static DccsPool Pool(params string[] categoriesAndCards)
        {
            var dccs = ScriptableObject.CreateInstance<DirectorCardCategorySelection>();
            foreach (var name in categoriesAndCards)
            {
                if (!name.Contains('/') && !name.EndsWith("Master")) dccs.AddCategory(name, 1);
                else dccs.AddCard(dccs.categories.Length - 1, new DirectorCard { selectionWeight = 1, spawnCard = GameSpawnCard(name) });
            }
            var pool = ScriptableObject.CreateInstance<DccsPool>();
            pool.poolCategories = new[] { new DccsPool.Category { alwaysIncluded = new[] { new DccsPool.PoolEntry { dccs = dccs } } } };
            return pool;
        }

        static SpawnCard GameSpawnCard(string prefab)
        {
            bool monster = prefab.EndsWith("Master");
            var card = monster ? (SpawnCard)LegacyResourcesAPI.Load<CharacterSpawnCard>("SpawnCards/CharacterSpawnCards/csc" + prefab.Replace("Master", ""))
                : LegacyResourcesAPI.Load<InteractableSpawnCard>("SpawnCards/InteractableSpawnCard/isc" + prefab.Split('/').Last());
            card.prefab = LegacyResourcesAPI.Load<GameObject>((monster ? "Prefabs/CharacterMasters/" : "Prefabs/NetworkedObjects/") + prefab);
            card.sendOverNetwork = true;
            return card;
        }
    }

    /// <summary>The stage's navigation graphs.</summary>
    public class SceneInfo : MonoBehaviour
    {
        public static SceneInfo instance { get; private set; }
        public NodeGraph groundNodes, airNodes;
        protected void OnEnable() => instance = this;
        protected void OnDisable() { if (instance == this) instance = null; }
    }

    public class DirectorPlacementRule
    {
        public enum PlacementMode { Direct, Approximate }
        public PlacementMode placementMode;
        public float minDistance, maxDistance;
        public Transform spawnOnTarget;
        public Vector3 position;
        public Vector3 targetPosition => spawnOnTarget ? spawnOnTarget.position : position;
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;
        public GameObject summonerBodyObject;
        public Action<SpawnCard.SpawnResult> onSpawnedServer;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    public class DirectorCore : MonoBehaviour
    {
        public enum MonsterSpawnDistance { Standard }
        public static DirectorCore instance { get; private set; }

        protected void OnEnable() => instance = this;
        protected void OnDisable() { if (instance == this) instance = null; }

        /// <summary>Spawns the request's card at its target, or for Approximate at a random spot between the rule's distances around it.</summary>
        public GameObject TrySpawnObject(DirectorSpawnRequest directorSpawnRequest)
        {
            var rule = directorSpawnRequest.placementRule;
            var position = rule.targetPosition;
            // In this stub, placement ignores node graphs, the card's flags and occupied spots,
            // and never fails. Approximate takes a random point on a flat ring around the target,
            // so a spawn can end up in the air or inside a wall. The game's director places on a
            // node of the card's graph and can return null.
            if (rule.placementMode == DirectorPlacementRule.PlacementMode.Approximate)
            {
                float angle = directorSpawnRequest.rng.RangeFloat(0f, 2 * Mathf.PI), distance = directorSpawnRequest.rng.RangeFloat(rule.minDistance, rule.maxDistance);
                position += new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * distance;
            }
            var result = directorSpawnRequest.spawnCard.DoSpawn(position, Quaternion.identity, directorSpawnRequest);
            directorSpawnRequest.onSpawnedServer?.Invoke(result);
            return result.spawnedInstance;
        }
    }
}
