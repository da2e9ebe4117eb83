/*
 * Game tests for the TalneLin content merged into the plug-in: the loader's lookup tables and
 * bundle material, the Impulse Frost Shield equipment and the Weave primary. Damage is measured by
 * subscribing Record to GlobalEventManager.onServerDamageDealt only around the moments under test,
 * so setup hits stay out of the totals. Each test places its bodies at its own distant
 * coordinates.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using TalneLin.Content.Equipment;
using TalneLin.Content.Skills;
using TalneLin.Core;
using UnityEngine;
using Xunit;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class TalneLinTests : GameTest
    {
        /// <summary>
        /// Total damage dealt to each victim while Record is subscribed; a body never hit has no
        /// key, which the tests check with ContainsKey.
        /// </summary>
        readonly Dictionary<CharacterBody, float> dealt = new Dictionary<CharacterBody, float>();
        /// <summary>
        /// GetValueOrDefault starts a new victim at 0, so hits of 10 and then 5 leave 15.
        /// </summary>
        void Record(DamageReport report) => dealt[report.victimBody] = dealt.GetValueOrDefault(report.victimBody) + report.damageDealt;

        [Fact]
        public void LoaderHoldsTheDataAssetsUnderTheirNames()
        {
            Assert.Same(ImpulseFrostShield.scriptableObject, SyneRelPlugin.equipBaseScriptableObjects["Impulse Frost Shield"]);
            Assert.Same(Weave.scriptableObject, SyneRelPlugin.skillBaseScriptableObjects["「Weave」"]);
            // The material from the bundle is expected to use the game's addressable shader under
            // that key, with the USE_CLOUDS keyword enabled.
            var clouds = SyneRelPlugin.bundle.LoadAsset<Material>("StubbedShader/fx/hgcloudremap");
            Assert.Same(UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("bbffe49749c91724d819563daf91445d").WaitForCompletion(), clouds.shader);
            Assert.True(clouds.IsKeywordEnabled("USE_CLOUDS"));
        }

        [Fact]
        public void FrostShieldFreezesAndHitsATargetThatFoughtWithinThreeQuartersOfASecond()
        {
            (CharacterBody holder, CharacterBody target) Pair(Vector3 at)
            {
                // Each pair is a Commando holding the shield and, 10 units ahead, a Lemurian with
                // 500 base health and 100 shield. MarkAllStatsDirty makes the new bases count.
                var holder = Spawn("CommandoBody", TeamIndex.Player, at);
                holder.inventory.SetEquipmentIndex(ImpulseFrostShield.instance.EquipmentDef.equipmentIndex);
                var target = Spawn("LemurianBody", TeamIndex.Monster, at + new Vector3(0, 0, 10));
                target.baseMaxHealth = 500;
                target.baseMaxShield = 100;
                target.MarkAllStatsDirty();
                return (holder, target);
            }
            var fresh = Pair(new Vector3(-4000, 0, 0));
            var stale = Pair(new Vector3(-4000, 0, 300));
            // The stale target is hit for zero and 1.5 s then pass. The fresh one is hit 0.5 s
            // before activation, inside the 0.75 s window, so only it has fought recently.
            Hit(stale.target, null, 0);
            GameLoop.Run(1.5f);
            Hit(fresh.target, null, 0);
            GameLoop.Run(0.5f);
            // Recording starts only now, so the zero-damage setup hits never register.
            GlobalEventManager.onServerDamageDealt += Record;
            foreach (var pair in new[] { fresh, stale })
            {
                // Each holder activates its equipment for one frame: press, tick, release.
                pair.holder.inputBank.activateEquipment.PushState(true);
                GameLoop.Tick();
                pair.holder.inputBank.activateEquipment.PushState(false);
            }
            // One more tick lets the shield's hit land before recording stops.
            GameLoop.Tick();
            GlobalEventManager.onServerDamageDealt -= Record;

            // The fresh target takes 60 and sits in FrozenState for 4 s; the stale target takes
            // nothing and is not frozen.
            Assert.Equal(60f, dealt[fresh.target], 3);
            var frozen = Assert.IsType<FrozenState>(EntityStateMachine.FindByCustomName(fresh.target.gameObject, "Body").state);
            Assert.Equal(4f, frozen.freezeDuration);
            Assert.False(dealt.ContainsKey(stale.target));
            Assert.IsNotType<FrozenState>(EntityStateMachine.FindByCustomName(stale.target.gameObject, "Body").state);
        }

        [Fact]
        public void WeaveHitEntanglesAndSendsTheHitToOtherEntangledEnemiesOnly()
        {
            var at = new Vector3(-4000, 0, -300);
            var shooter = Spawn("CommandoBody", TeamIndex.Player, at);
            // Base damage 20 with no crit makes the damage fixed: the 10 each hit below deals is
            // half of it.
            shooter.baseDamage = 20;
            shooter.baseCrit = 0;
            shooter.MarkAllStatsDirty();
            var loadout = new Loadout();
            var primaries = Weave.instance.SkillFamilies[0];
            // Slot 0 is the primary, and the last variant of its family is the plug-in's Weave.
            loadout.bodyLoadoutManager.SetSkillVariant(BodyCatalog.FindBodyIndex("CommandoBody"), 0, (uint)primaries.variants.Length - 1);
            shooter.SetLoadoutServer(loadout);
            var target = Spawn("LemurianBody", TeamIndex.Monster, at + new Vector3(0, 0, 10));
            var enemy = Spawn("LemurianBody", TeamIndex.Monster, at + new Vector3(30, 0, 0));
            var ally = Spawn("CommandoBody", TeamIndex.Player, at + new Vector3(-30, 0, 0));
            // The first buff of Weave's data asset marks an entangled body; both the enemy and the
            // ally carry it before the shot.
            var entangled = Weave.scriptableObject.buffs[0];
            enemy.AddTimedBuff(entangled, 10);
            ally.AddTimedBuff(entangled, 10);
            GlobalEventManager.onServerDamageDealt += Record;

            shooter.inputBank.skill1.PushState(true);
            GameLoop.Tick();
            shooter.inputBank.skill1.PushState(false);
            GameLoop.Tick();
            // Right after the shot only the target has taken its 10 and become entangled, and the
            // other entangled enemy is still untouched.
            Assert.Equal(10f, dealt[target], 3);
            Assert.True(target.HasBuff(entangled));
            Assert.False(dealt.ContainsKey(enemy));
            // Within 0.25 s the entangled enemy takes the same 10, while the entangled ally on the
            // shooter's team takes none.
            GameLoop.Run(0.25f);
            GlobalEventManager.onServerDamageDealt -= Record;
            Assert.Equal(10f, dealt[enemy], 3);
            Assert.False(dealt.ContainsKey(ally));
        }
    }
}
