/*
 * Checks two monsters spawned through the director from their stage card pools, covering their
 * stats, AI, states and attacks. Card finds a monster card by spawn-card name among the current
 * stage's always-included pool entries. SpawnFromCard starts a seeded run on a stage, lays a
 * floor, spawns from the card, hands the objects to Track and sets base damage. HitsOn records
 * every server damage report on a target, and expected damage is derived from the base damage each
 * test passes in.
 */
using System.Collections.Generic;
using System.Linq;
using DralaTo.Content;
using RoR2;
using RoR2.CharacterAI;
using TalneLin.Content.Monsters.States;
using UnityEngine;
using Xunit;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class MonsterTests : GameTest
    {
        /// <summary>
        /// Returns null when no always-included card has that name, which the pot test uses to show
        /// the pot is missing from golemplains.
        /// </summary>
        static SpawnCard Card(string name) => ClassicStageInfo.instance.monsterDccsPool.poolCategories.SelectMany(c => c.alwaysIncluded)
            .SelectMany(e => e.dccs.categories).SelectMany(c => c.cards).FirstOrDefault(c => c.spawnCard.name == name)?.spawnCard;

        // A stage with the pot's card, a floor at the place, and the monster spawned there from its card.
        CharacterBody SpawnFromCard(string stage, string card, Vector3 position, float damage)
        {
            Run.Begin(1, stage);
            // A 100 × 100 floor on the world layer sits just under the spawn point.
            var floor = new GameObject("Floor") { layer = LayerIndex.world.intVal };
            floor.AddComponent<BoxCollider>().size = new Vector3(100, 1, 100);
            floor.transform.position = position + Vector3.down * 0.5f;
            var master = DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(Card(card), new DirectorPlacementRule { position = position }, Run.instance.runRNG));
            var body = master.GetComponent<CharacterMaster>().GetBody();
            Track(floor, master, body.gameObject);
            body.baseDamage = damage;
            // RecalculateStats applies the new base damage at once.
            body.RecalculateStats();
            GameLoop.Tick();
            return body;
        }

        // What the monster dealt to the target, with the proc coefficient each hit had.
        static List<DamageInfo> HitsOn(CharacterBody target)
        {
            var hits = new List<DamageInfo>();
            // Each report whose victim is the target adds its DamageInfo, so damage, type,
            // inflictor and proc coefficient can all be checked.
            GlobalEventManager.onServerDamageDealt += report => { if (report.victimBody == target) hits.Add(report.damageInfo); };
            return hits;
        }

        [Fact]
        public void LivelyPotSpawnsOnItsStagesWithItsStatsDriversSpawnStateAndEliteDisplays()
        {
            Run.Begin(1, "golemplains");
            Assert.Null(Card("cscLivelyPot"));
            var pot = SpawnFromCard("goolake", "cscLivelyPot", new Vector3(-6000, 0, 6000), 12);
            pot.level = 10;
            pot.RecalculateStats();
            Assert.Equal(444, pot.maxHealth);
            Assert.Equal(18, pot.moveSpeed);
            // The AI's skill drivers must appear in exactly this order.
            Assert.Equal(new[] { "SuicideLowHealthOffNodeGraph", "BlastJump", "ChaseIgnoreNodeGraph", "SpeedUpMidRange", "PathFromAfar" },
                pot.master.GetComponent<BaseAI>().skillDrivers.Select(d => d.customName));
            var machine = EntityStateMachine.FindByCustomName(pot.gameObject, "Body");
            Assert.IsType<PotMobileSkills.PotMobileSpawn>(machine.state);
            // The pot starts in its spawn state and reaches the main state by 2.1 s.
            GameLoop.Run(2.1f);
            Assert.IsType<EntityStates.GenericCharacterMain>(machine.state);

            // Giving an elite affix adds two horn displays, each parented to the pot's base mesh.
            pot.inventory.SetEquipmentIndex(EquipmentCatalog.FindEquipmentIndex("AffixRed"));
            GameLoop.Tick();
            var horns = pot.modelLocator.modelTransform.GetComponent<CharacterModel>().parentedPrefabDisplays;
            Assert.Equal(2, horns.Count);
            Assert.All(horns, horn => Assert.Equal("PotMobileBaseMesh", horn.instance.transform.parent.name));
        }

        [Fact]
        public void LivelyPotBelowThreeQuartersHealthBlastJumpsAtItsTarget()
        {
            var position = new Vector3(-6200, 0, 6000);
            var pot = SpawnFromCard("goolake", "cscLivelyPot", position, 12);
            var target = Spawn("GolemBody", TeamIndex.Player, position + Vector3.right * 0.3f);
            var hits = HitsOn(target);
            // Losing 40% of its health puts it below three quarters but not below half.
            Hit(pot, null, pot.maxHealth * 0.4f);
            GameLoop.Run(2.5f);
            // Exactly one ClayGoo hit at proc 1 lands, for 36 = 3 × 12, and the pot ends up more
            // than 2 units above the ground.
            Assert.Equal(36, Assert.Single(hits, h => h.damageType == DamageType.ClayGoo && h.procCoefficient == 1).damage);
            Assert.True(pot.transform.position.y > 2);
        }

        [Fact]
        public void LivelyPotBelowHalfHealthBlowsItselfUpAndItsDeathBlastHitsAround()
        {
            var position = new Vector3(-6400, 0, 6000);
            var pot = SpawnFromCard("goolake", "cscLivelyPot", position, 12);
            var target = Spawn("GolemBody", TeamIndex.Player, position + Vector3.right * 0.3f);
            var hits = HitsOn(target);
            // Losing 60% of its health puts it below half.
            Hit(pot, null, pot.maxHealth * 0.6f);
            GameLoop.Run(2.1f);
            // By 2.1 s the pot is dead, but its object remains until the death charge ends. The
            // blast then hits once at proc 2 for 60 = 5 × 12, and the object is gone.
            Assert.False(pot.healthComponent.alive);
            Assert.True(pot);
            GameLoop.Run(EntityStates.Destructible.ExplosivePotDeath.chargeDuration);
            Assert.Equal(60, Assert.Single(hits, h => h.procCoefficient == 2).damage);
            Assert.False(pot);
        }

        [Fact]
        public void LivelyPotChasesIntoContactDamageAndLeavesAGooTrailThatHurtsEveryFifthOfASecond()
        {
            var position = new Vector3(-6600, 0, 6000);
            var pot = SpawnFromCard("goolake", "cscLivelyPot", position, 12);
            var target = Spawn("GolemBody", TeamIndex.Player, position + Vector3.right * 12);
            var hits = new List<(float time, float damage, bool contact)>();
            GlobalEventManager.onServerDamageDealt += report =>
            {
                // A hit counts as contact when its inflictor is the pot itself; every other hit is
                // counted as trail.
                if (report.victimBody == target) hits.Add((Time.fixedTime, report.damageInfo.damage, report.damageInfo.inflictor == pot.gameObject));
            };
            GameLoop.Run(4);
            var trail = hits.Where(h => !h.contact).ToList();
            // The checks require more than three trail hits of 3 × 12 × 0.2 = 7.2 each, spaced 0.2
            // s apart, and at least one contact hit of 3 × 12 × 0.25 = 9.
            Assert.True(trail.Count > 3);
            Assert.All(trail, hit => Assert.Equal(3 * 12 * 0.2f, hit.damage, 3));
            Assert.All(trail.Zip(trail.Skip(1), (a, b) => b.time - a.time), gap => Assert.Equal(0.2f, gap, 3));
            Assert.Contains(hits, hit => hit.contact && Mathf.Abs(hit.damage - 3 * 12 * 0.25f) < 1e-3f);
        }

        [Fact]
        public void SigmaConstructIsArmouredWhileClosedAndOpensWhenHit()
        {
            var construct = SpawnFromCard("golemplains", "cscSigmaConstruct", new Vector3(-6800, 0, 6000), 12);
            var shell = EntityStateMachine.FindByCustomName(construct.gameObject, "Shell");
            Assert.IsType<Closed>(shell.state);
            Assert.Equal(400, construct.armor);
            // While closed, its 400 armor cuts a 100 hit to 100 × 100 / 500 = 20, leaving 280 of
            // 300. Once it opens, the next 100 lands in full.
            Hit(construct, null, 100);
            Assert.Equal(280, construct.healthComponent.health, 3);
            GameLoop.Run(0.1f);
            Assert.IsType<Opened>(shell.state);
            Hit(construct, null, 100);
            Assert.Equal(180, construct.healthComponent.health, 3);
            // The shell closes again within 7.1 s of opening.
            GameLoop.Run(7.1f);
            Assert.IsType<Closed>(shell.state);
        }

        [Fact]
        public void SigmaBeamHitsAlongEachMuzzleAndItsLaserEndsWhereTheSphereCastStops()
        {
            var position = new Vector3(-7000, 0, 6000);
            // Base damage 20 makes each beam hit deal 16.
            var construct = SpawnFromCard("golemplains", "cscSigmaConstruct", position, 20);
            var muzzle = position + Vector3.up;
            var wall = new GameObject("Wall") { layer = LayerIndex.world.intVal };
            wall.AddComponent<BoxCollider>().size = new Vector3(4, 4, 1);
            // The wall stands 11 m ahead of the muzzle, and the target is 10 m out at 120 degrees
            // around.
            wall.transform.position = muzzle + Vector3.forward * 11;
            Track(wall);
            var target = Spawn("CommandoBody", TeamIndex.Player, muzzle + Quaternion.Euler(0, 120, 0) * Vector3.forward * 10);
            var hits = HitsOn(target);
            GameLoop.Run(2);
            var beam = Assert.IsType<SigmaBeam>(EntityStateMachine.FindByCustomName(construct.gameObject, "Weapon").state);
            Assert.NotEmpty(hits);
            Assert.All(hits, hit => Assert.Equal(16, hit.damage, 3));
            // The first laser ends at 12.5, near the wall, and the third at 40.
            Assert.Equal(12.5f, beam.laserEffectInstance1.GetComponent<LineRenderer>().GetPosition(1).y, 3);
            Assert.Equal(40, beam.laserEffectInstance3.GetComponent<LineRenderer>().GetPosition(1).y, 3);
        }
    }
}
