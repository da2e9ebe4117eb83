/*
 * Checks the gasoline item family, the spike pile and the lunar ally against a live game. Target
 * spawns a body on a chosen team with 10000 base health so it survives hits, and Kill deals a
 * million damage to set off on-kill effects. Each test places its bodies at its own spot thousands
 * of units out, advances the loop by measured seconds, and checks buffs, health, positions and
 * spawned objects at the edges of each timer.
 */
using System.Collections.Generic;
using System.Linq;
using DralaTo.Content;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI.LogBook;
using Spikestrip2_0.Core;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class ItemTests3 : GameTest
    {
        CharacterBody Target(string bodyName, TeamIndex team, Vector3 position)
        {
            var body = Spawn(bodyName, team, position);
            body.baseMaxHealth = 10000;
            body.MarkAllStatsDirty();
            GameLoop.Tick();
            return body;
        }

        static void Kill(CharacterBody victim, CharacterBody attacker) => Hit(victim, attacker, 1e6f);

        [Fact]
        public void SatchelGivesTwoPlusOnePerStackGasolineItemsOneASecondAtStageStart()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(6000, 0, 0), "PlayerMaster");
            Give(holder, Def<Arson>(), 3);
            int chat = Chat.log.Count;
            // The copies are given before the run restarts, and the grants begin with the new
            // stage.
            Run.Begin(3);
            int Gasoline() => Arson.gasolineItemDefs.Sum(def => holder.inventory.GetItemCountPermanent(def));

            // Items arrive one a second: none by 0.9 s and four by 4.1 s, which is the count for
            // three copies. Each grant is also announced in chat.
            GameLoop.Run(0.9f);
            Assert.Equal(0, Gasoline());
            GameLoop.Run(3.2f);
            Assert.Equal(4, Gasoline());
            Assert.Equal(4, Chat.log.Skip(chat).Count(m => m.StartsWith("PICKUP:" + holder.master.name)));
            Assert.Equal(4, Arson.gasolineItemDefs.Count);
            var availability = new Dictionary<ExpansionDef, bool> { [SpikestripContent.ExpansionDef] = true };
            // Of the four gasoline items, all but the first are hidden from the logbook, while
            // Arson itself stays listed.
            Assert.All(Arson.gasolineItemDefs.Skip(1), def => Assert.False(LogBookController.CanSelectItemEntry(def, availability)));
            Assert.True(LogBookController.CanSelectItemEntry(Def<Arson>(), availability));
            // Two more seconds add nothing, because the grant stops at four.
            GameLoop.Run(2);
            Assert.Equal(4, Gasoline());
        }

        [Fact]
        public void MixtureKillSlowsAndWeakensEnemiesInItsRadiusWithItsOverlay()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(6000, 0, 1000));
            // The victim stands 3 m from the holder; the near Beetle is 5 m from the victim and
            // the far one 17 m.
            var victim = Target("LemurianBody", TeamIndex.Monster, new Vector3(6000, 0, 1003));
            var near = Target("BeetleBody", TeamIndex.Monster, new Vector3(6000, 0, 1008));
            var far = Target("BeetleBody", TeamIndex.Monster, new Vector3(6000, 0, 1020));
            Give(holder, Def<GasolineGup>(), 2);
            var model = near.modelLocator.modelTransform.GetComponent<CharacterModel>();

            Kill(victim, holder);
            GameLoop.Tick();
            Assert.True(near.HasBuff(GasolineGup.gooBuffDef));
            Assert.False(far.HasBuff(GasolineGup.gooBuffDef));
            // The goo halves the Beetle's base speed from 6 to 3, takes 20 off its armor, shows
            // the overlay material and deals some damage.
            Assert.Equal(6 / 2f, near.moveSpeed, 3);
            Assert.Equal(-20, near.armor, 3);
            Assert.Contains(GasolineGup.overlayMaterial, model.currentOverlays.Take(model.activeOverlayCount));
            Assert.True(near.healthComponent.health < near.maxHealth);

            // The buff lasts between 4.4 and 4.6 s. Once it drops, speed returns, and another
            // overlay stays for under 0.7 s before none remain.
            GameLoop.Run(4.4f);
            Assert.True(near.HasBuff(GasolineGup.gooBuffDef));
            GameLoop.Run(0.2f);
            Assert.False(near.HasBuff(GasolineGup.gooBuffDef));
            Assert.Equal(6, near.moveSpeed, 3);
            Assert.Equal(1, model.activeOverlayCount);
            Assert.NotSame(GasolineGup.overlayMaterial, model.currentOverlays[0]);
            GameLoop.Run(0.7f);
            Assert.Equal(0, model.activeOverlayCount);
        }

        [Fact]
        public void OilsKillRegeneratesAlliesButNotEnemies()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(6000, 0, 2000));
            var ally = Target("LemurianBody", TeamIndex.Player, new Vector3(6000, 0, 2010));
            var victim = Target("BeetleBody", TeamIndex.Monster, new Vector3(6000, 0, 2005));
            var enemy = Target("BeetleBody", TeamIndex.Monster, new Vector3(6000, 0, 2008));
            Give(holder, Def<GasolineHeal>(), 2);
            // Both are wounded to 5000 of 10000 so that a heal has room to show.
            Hit(ally, null, 5000);
            Hit(enemy, null, 5000);
            float allyBefore = ally.healthComponent.health, enemyBefore = enemy.healthComponent.health;

            // The ally stands 5 m from the killed Beetle and the enemy 3 m. The expected 750 (7.5%
            // of 10000) is checked with room for tick timing.
            Kill(victim, holder);
            GameLoop.Run(2);
            // 10% of max health a second for 0.75 s: 7.5%.
            Assert.InRange(ally.healthComponent.health - allyBefore, 730, 760);
            Assert.Equal(enemyBefore, enemy.healthComponent.health);
        }

        [Fact]
        public void FluidPullsEnemiesInOnAPassingRollOnly()
        {
            // The first roll: 24.9 with seed 1, 72.6 with seed 0 (out of 100, passing at 50).
            foreach (var (seed, pulls) in new[] { (1, true), (0, false) })
            {
                // Each seed gets its own spot 100 units further along z, so the two rounds don't
                // interact.
                var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(6000, 0, 3000 + seed * 100));
                var victim = Target("LemurianBody", TeamIndex.Monster, new Vector3(6000, 0, 3003 + seed * 100));
                var enemy = Target("BeetleBody", TeamIndex.Monster, new Vector3(6000, 0, 3009 + seed * 100));
                Give(holder, Def<GasolinePressure>());

                UnityEngine.Random.InitState(seed);
                Kill(victim, holder);
                // A passing roll sets the enemy's velocity to exactly 30 toward the victim, which
                // lies on its −z side. A failing roll leaves it still, and the next tick shows
                // whether it moved.
                Assert.Equal(pulls ? new Vector3(0, 0, -30) : Vector3.zero, enemy.characterMotor.velocity);
                GameLoop.Tick();
                Assert.Equal(pulls, enemy.transform.position.z < 3009 + seed * 100);
            }
        }

        [Fact]
        public void PermaSpikeFiresAPileEveryFiveSecondsOverAttackSpeedThatHitsSixteenTimes()
        {
            var origin = new Vector3(6000, 0, 4000);
            // A 400 × 400 floor on the world layer lies under the origin.
            var ground = new GameObject("Ground") { layer = LayerIndex.world.intVal };
            ground.transform.position = origin + Vector3.down * 0.5f;
            ground.AddComponent<BoxCollider>().size = new Vector3(400, 1, 400);
            var holder = Spawn("CommandoBody", TeamIndex.Player, origin);
            holder.baseDamage = 10;
            holder.baseCrit = 0;
            // The enemy starts 300 units away so the early piles can't hit it.
            var enemy = Target("LemurianBody", TeamIndex.Monster, origin + Vector3.right * 300);
            Give(holder, Def<PermaSpike>(), 2);
            PermaSpike.PermaSpikeDotZone[] Piles() => Object.FindObjectsOfType<PermaSpike.PermaSpikeDotZone>();

            // At attack speed 1 the first pile comes at 5 s. Doubling attack speed brings the next
            // pile within 2.6 s (5 / 2 = 2.5).
            GameLoop.Run(4.9f);
            Assert.Empty(Piles());
            GameLoop.Run(0.2f);
            var pile = Assert.Single(Piles());
            holder.baseAttackSpeed = 2;
            holder.MarkAllStatsDirty();
            GameLoop.Run(2.6f);
            var second = Assert.Single(Piles(), p => p != pile);
            holder.inventory.RemoveItemPermanent(Def<PermaSpike>(), 2);
            Object.Destroy(second.gameObject);
            GameLoop.Run(5);
            enemy.transform.position = pile.transform.position;
            float before = enemy.healthComponent.health;
            GameLoop.Run(0.1f);
            // Each hit from the pile deals 17.5 here, with base damage 10 and no crit.
            Assert.Equal(17.5f, before - enemy.healthComponent.health, 3);

            GameLoop.Run(2);
            // Over the next 2 s the pile reaches its 16 hits, 16 × 17.5 = 280 in all, and is
            // destroyed, which Unity's bool check reads as false.
            Assert.Equal(16 * 17.5f, enemy.maxHealth - enemy.healthComponent.health, 2);
            Assert.False(pile);
            Object.Destroy(ground);
            foreach (var other in Piles()) Object.Destroy(other.gameObject);
        }

        [Fact]
        public void CometKeepsOneBoostedAllyThatComesBackTenSecondsAfterDyingAndDropsCoinsOnItsKills()
        {
            Run.Begin(5);
            var origin = new Vector3(6000, 0, 5000);
            var holder = Spawn("CommandoBody", TeamIndex.Player, origin);
            Give(holder, Def<BlueLemurian>(), 2);
            GameLoop.Tick();
            // SingleOrDefault throws if two such allies exist, so each call also checks that there
            // is at most one.
            CharacterMaster Ally() => CharacterMaster.readOnlyInstancesList.SingleOrDefault(m => m.bodyPrefab == BlueLemurian.blueLemurianBodyObject);
            var ally = Ally().GetBody();
            GenericPickupController[] Coins() => Object.FindObjectsOfType<GenericPickupController>()
                .Where(p => p.pickupIndex == PickupCatalog.FindPickupIndex("LunarCoin.Coin0") && (p.transform.position - origin).magnitude < 100).ToArray();

            Assert.Equal(TeamIndex.Player, ally.teamIndex);
            // Two copies give the Lemurian 80 × 5 = 400 health and 11 × 3 = 33 damage.
            Assert.Equal(80 * 5, ally.maxHealth, 3);
            Assert.Equal(11 * 3, ally.damage, 3);
            Assert.Equal(holder.gameObject, ally.master.GetComponent<RoR2.CharacterAI.BaseAI>().leader.gameObject);
            Assert.Equal(1, holder.master.GetDeployableCount(BlueLemurian.BlueLemurianDeployableSlot));

            Kill(Target("BeetleBody", TeamIndex.Monster, origin + Vector3.right * 10), ally);
            Kill(Target("BeetleBody", TeamIndex.Monster, origin + Vector3.left * 10), holder);
            GameLoop.Run(3);
            // Only the ally's kill drops a coin; the holder's kill drops none.
            Assert.Single(Coins());

            Kill(ally, null);
            // After dying, the ally stays gone for 9.9 s and is back by 10.1 s with the same
            // boost, still using one deployable slot.
            GameLoop.Run(9.9f);
            Assert.Null(Ally());
            GameLoop.Run(0.2f);
            Assert.Equal(80 * 5, Ally().GetBody().maxHealth, 3);
            Assert.Equal(1, holder.master.GetDeployableCount(BlueLemurian.BlueLemurianDeployableSlot));
            // Beyond 100 m its leash brings it back to its owner at its speed of 12.
            ally = Ally().GetBody();
            ally.transform.position = origin + Vector3.forward * 150;
            GameLoop.Run(1);
            Assert.Equal(138, (ally.transform.position - origin).magnitude, 0);

            // Removing the copies takes the ally away within 0.1 s.
            holder.inventory.RemoveItemPermanent(Def<BlueLemurian>(), 2);
            GameLoop.Run(0.1f);
            Assert.Null(Ally());
            foreach (var coin in Coins()) Object.Destroy(coin.gameObject);
        }
    }
}
