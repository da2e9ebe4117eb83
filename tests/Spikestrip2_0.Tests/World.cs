// Test helpers on the stand-in game: spawn bodies with their masters, deal damage, and clean up
// what a test spawned when it ends.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test and calls Dispose after it, so each test's spawned
    /// objects are removed before the next test starts.
    /// </summary>
    [Collection("Game")]
    public abstract class GameTest : IDisposable
    {
        readonly List<GameObject> spawned = new List<GameObject>();

        /// <summary>
        /// Reads the ItemDef from the singleton instance of an ItemBase&lt;T&gt; piece.
        /// </summary>
        protected static ItemDef Def<T>() where T : Spikestrip2_0.Core.ItemBase<T> => Spikestrip2_0.Core.ItemBase<T>.instance.ItemDef;

        /// <summary>
        /// The master comes from the CharacterMasters prefabs, CommandoMonsterMaster by default,
        /// and gets the named body prefab and the team. Both objects are tracked, and one tick lets
        /// the new body start.
        /// </summary>
        protected CharacterBody Spawn(string bodyName, TeamIndex team, Vector3 position = default, string masterName = "CommandoMonsterMaster")
        {
            var master = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/" + masterName)).GetComponent<CharacterMaster>();
            master.bodyPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyName);
            master.teamIndex = team;
            var body = master.SpawnBody(position, Quaternion.identity);
            spawned.Add(master.gameObject);
            spawned.Add(body.gameObject);
            GameLoop.Tick();
            return body;
        }

        /// <summary>Objects the test made that are removed when it ends.</summary>
        protected void Track(params GameObject[] objects) => spawned.AddRange(objects);

        protected static void Give(CharacterBody body, ItemDef item, int count = 1)
        {
            body.inventory.GiveItemPermanent(item, count);
            GameLoop.Tick();
        }

        /// <summary>
        /// A null attacker gives damage with no source; the hit lands at the victim's core
        /// position.
        /// </summary>
        protected static void Hit(CharacterBody victim, CharacterBody attacker, float damage) =>
            victim.healthComponent.TakeDamage(new DamageInfo { attacker = attacker ? attacker.gameObject : null, damage = damage, position = victim.corePosition });

        public void Dispose()
        {
            // Unity carries out Destroy later rather than at the call, so a tick follows.
            foreach (var go in spawned) Object.Destroy(go);
            GameLoop.Tick();
        }
    }
}
