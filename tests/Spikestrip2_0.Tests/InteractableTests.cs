/*
 * Checks the lunar vault and the shrine of tribulation in a live run, and which stage card pools
 * they join. Helpers collect a stage's interactable cards by category, spawn a card at an exact
 * point through DirectorCore with the run's RNG, and find pickups within 20 m. The behaviour tests
 * begin a seeded run far from the origin, advance the fixed-step loop by seconds, and check
 * interactability, objectives and drops before destroying what they made.
 */
using System;
using System.Linq;
using DralaTo.Content;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    /// <summary>
    /// Runs one test at a time with the other "Game" tests, since they all drive the same live
    /// game.
    /// </summary>
    [Collection("Game")]
    public class InteractableTests : GameTest
    {
        /// <summary>
        /// Only always-included pool entries are searched. Category names match ignoring case, so
        /// "chests" and "Chests" find the same category, and an unknown name gives an empty array.
        /// </summary>
        static DirectorCard[] Cards(string category) => ClassicStageInfo.instance.interactableDccsPool.poolCategories
            .SelectMany(c => c.alwaysIncluded).SelectMany(e => e.dccs.categories)
            .Where(c => string.Equals(c.name, category, StringComparison.OrdinalIgnoreCase)).SelectMany(c => c.cards).ToArray();

        static GameObject Place(SpawnCard card, Vector3 position) =>
            DirectorCore.instance.TrySpawnObject(new DirectorSpawnRequest(card, new DirectorPlacementRule { position = position }, Run.instance.runRNG));

        static GenericPickupController[] PickupsNear(Vector3 position) =>
            Object.FindObjectsOfType<GenericPickupController>().Where(p => (p.transform.position - position).magnitude < 20).ToArray();

        [Fact]
        public void LunarVaultChargesNinetySecondsHoldingWhileLockedThenDropsOneCoin()
        {
            Run.Begin(1);
            var position = new Vector3(3000, 0, 0);
            var player = Spawn("CommandoBody", TeamIndex.Player, position, "PlayerMaster");
            var vault = Place(LunarVault.instance.InteractableSpawnCard, position + Vector3.forward * 3);
            var purchase = vault.GetComponent<PurchaseInteraction>();
            var vaultState = vault.GetComponent<LunarVault.LunarVaultBehaviour>();

            player.GetComponent<Interactor>().AttemptInteraction(vault);
            Assert.Equal(Interactability.Disabled, purchase.GetInteractability(null));
            GameLoop.Run(1 + 45);
            Assert.Equal("Open the <style=cLunarObjective>Lunar Vault</style> (49%)", Assert.Single(ObjectivePanelController.GetObjectiveStrings(player.master)));

            // Any non-null lockGameObject counts as locked. For the 10 s it is set, the percent
            // must stay at 49, so locked time does not count toward the charge.
            purchase.lockGameObject = vault;
            GameLoop.Run(10);
            Assert.Equal(49, vaultState.currentPercent);
            Assert.True(vaultState.locked);
            purchase.lockGameObject = null;
            GameLoop.Run(44.9f);
            // After 46 + 44.9 s of unlocked charging there is still no droplet, which confirms the
            // 10 locked seconds were not counted.
            Assert.Empty(Object.FindObjectsOfType<PickupDropletController>());

            GameLoop.Run(4);
            // Four more seconds let the charge finish and its droplet land as a single lunar coin,
            // after which the objective clears.
            Assert.Equal(PickupCatalog.FindPickupIndex("LunarCoin.Coin0"), Assert.Single(PickupsNear(position)).pickupIndex);
            Assert.Empty(ObjectivePanelController.GetObjectiveStrings(player.master));
            // Once it has paid out, interacting again does nothing: the purchase stays unavailable
            // and the state machine rests in Idle.
            player.GetComponent<Interactor>().AttemptInteraction(vault);
            Assert.False(purchase.available);
            Assert.IsType<EntityStates.Idle>(vault.GetComponent<EntityStateMachine>().state);
            Object.Destroy(vault);
            Object.Destroy(PickupsNear(position)[0].gameObject);
        }

        [Fact]
        public void ShrineOfTribulationFailsOnMostRollsAndOtherwiseDropsARedItem()
        {
            // The first roll on the run's treasure generator: below 0.95 with seed 0, above with seed 44.
            foreach (var (seed, pays) in new[] { (0UL, false), (44UL, true) })
            {
                Run.Begin(seed);
                // Offsetting z by the seed puts the two rounds 44 units apart, beyond
                // PickupsNear's 20 m, so one round's drop can't be counted in the other.
                var position = new Vector3(-3000, 0, seed);
                var player = Spawn("CommandoBody", TeamIndex.Player, position);
                var shrine = Place(ShrineAegis.instance.InteractableSpawnCard, position + Vector3.forward * 5);

                player.GetComponent<Interactor>().AttemptInteraction(shrine);
                GameLoop.Run(6);
                var drops = PickupsNear(position);
                Assert.Equal(pays ? 1 : 0, drops.Length);
                // With no drops Assert.All passes trivially, so the red-tier check only applies on
                // the paying seed. Either way, the shrine is disabled after its one use.
                Assert.All(drops, drop => Assert.Equal(ItemTier.Tier3, PickupCatalog.GetPickupDef(drop.pickupIndex).itemTier));
                Assert.Equal(Interactability.Disabled, shrine.GetComponent<PurchaseInteraction>().GetInteractability(null));
                Object.Destroy(shrine);
                foreach (var drop in drops) Object.Destroy(drop.gameObject);
            }
        }

        [Fact]
        public void TheVaultJoinsEveryStagesChestsAndEachShrineItsStagesRare()
        {
            // On goolake the shrine appears only as its sandy card, and the base card must be
            // absent from Rare.
            Run.Begin(0, "goolake");
            Assert.Contains(LunarVault.instance.DirectorCard, Cards("chests"));
            Assert.Contains(ShrineAegis.SandyDirectorCard, Cards("Rare"));
            Assert.DoesNotContain(ShrineAegis.instance.DirectorCard, Cards("Rare"));

            Run.instance.AdvanceStage(SceneCatalog.FindSceneDef("snowyforest"));
            Assert.Contains(LunarVault.instance.DirectorCard, Cards("Chests"));
            // Assert.Equal on the arrays requires snowyforest's Rare category to hold the snowy
            // card and nothing else.
            Assert.Equal(new[] { ShrineAegis.SnowyDirectorCard }, Cards("Rare"));

            Run.instance.AdvanceStage(SceneCatalog.FindSceneDef("golemplains"));
            Assert.Contains(ShrineAegis.instance.DirectorCard, Cards("Rare"));
            // On golemplains the base card is used, and it must carry the same spawn card the
            // placement test spawns from.
            Assert.Equal(ShrineAegis.instance.InteractableSpawnCard, ShrineAegis.instance.DirectorCard.spawnCard);
        }
    }
}
