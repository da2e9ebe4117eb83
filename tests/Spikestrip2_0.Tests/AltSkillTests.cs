/*
 * Tests for the Loader's Conduit alternate secondary skill: how it is registered in the skill
 * family and catalogs, how it is unlocked, how it is locked and reset while the plug-in's
 * expansion rule is off, and how it fires and cools down. SignInAsLoader builds the local user,
 * network user, master and Loader body that the unlock and lobby tests need, and hands back an
 * action that tears them down again. Every test sits in the "Game" collection, and each puts its
 * bodies at its own point along x = 3000.
 */
using System.Collections.Generic;
using System.Linq;
using DralaTo;
using DralaTo.Content;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using RoR2.UI;
using Spikestrip2_0.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class AltSkillTests : GameTest
    {
        static LoaderVoidBeam Conduit => LoaderVoidBeam.instance;
        static SkillFamily LoaderSecondaries => LegacyResourcesAPI.Load<SkillFamily>("SkillDefs/LoaderBody/LoaderBodySecondaryFamily");
        static BodyIndex Loader => BodyCatalog.FindBodyIndex("LoaderBody");
        /// <summary>
        /// Conduit is taken to be the last variant of the Loader's secondary family. With three
        /// variants, for example, it is index 2, and the same index picks its button in the loadout
        /// panel below.
        /// </summary>
        static uint ConduitVariant => (uint)LoaderSecondaries.variants.Length - 1;

        /// <summary>Signs a user in with a network user whose master has a Loader body; the returned action signs it out again.</summary>
        static (UserProfile profile, NetworkUser networkUser, System.Action signOut) SignInAsLoader(Vector3 position)
        {
            // The user and network user are linked both ways here. The lobby test relies on a
            // change to the profile's loadout showing up in networkUser.networkLoadout.
            var user = LocalUserManager.AddUser(new UserProfile { name = "tester" });
            var networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            networkUser.localUser = user;
            user.currentNetworkUser = networkUser;
            var master = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/PlayerMaster")).GetComponent<CharacterMaster>();
            networkUser.masterObject = master.gameObject;
            master.bodyPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/LoaderBody");
            var body = master.SpawnBody(position, Quaternion.identity);
            GameLoop.Tick();
            return (user.userProfile, networkUser, () =>
            {
                // The local user is removed before the body, master and network user are
                // destroyed, and a tick follows. Each later call to SignInAsLoader makes a new
                // profile, so nothing unlocked earlier carries over.
                LocalUserManager.RemoveUser(user);
                foreach (var go in new[] { body.gameObject, master.gameObject, networkUser.gameObject }) Object.Destroy(go);
                GameLoop.Tick();
            });
        }

        [Fact]
        public void ConduitIsALoaderSecondaryVariantBehindItsAchievement()
        {
            // Conduit must be locked behind the void unlockable while the family's default stays
            // variant 0. Its entity state must be in the R2API content pack, and the achievement's
            // reward identifier must resolve to the very unlockable on the variant.
            var variant = LoaderSecondaries.variants[ConduitVariant];
            Assert.Same(Conduit.SkillDef, variant.skillDef);
            Assert.Same(Conduit.VoidUnlockableDef, variant.unlockableDef);
            Assert.Equal(0u, LoaderSecondaries.defaultVariantIndex);
            Assert.Equal("「Conduit」", Language.GetString("SPIKESTRIPSKILL_VOIDBEAM_NAME"));
            Assert.Contains("500% damage per second", Language.GetString("SPIKESTRIPSKILL_VOIDBEAM_DESCRIPTION"));
            Assert.Contains(typeof(LoaderVoidBeam.VoidBeam), ContentManager.allLoadedContentPacks.Single(p => p.identifier == "R2API").entityStateTypes);
            var achievement = AchievementManager.GetAchievementDef("SpikestripLoaderDefeatVoid");
            Assert.Equal("SpikestripSkills.Loader.「Conduit」", achievement.unlockableRewardIdentifier);
            Assert.Same(variant.unlockableDef, UnlockableCatalog.GetUnlockableDef(achievement.unlockableRewardIdentifier));
        }

        [Fact]
        public void Wave50OrTheVoidEndingOnTheLoaderUnlocksConduit()
        {
            var (profile, _, signOut) = SignInAsLoader(new Vector3(3000, 0, 0));
            var run = Run.Begin<InfiniteTowerRun>(1, "itgoolake");
            for (int wave = 1; wave < 50; wave++)
            {
                run.BeginNextWave();
                GameLoop.Tick();
            }
            Assert.False(profile.HasUnlockable(Conduit.VoidUnlockableDef));
            // A living monster is spawned before the 50th wave begins. Reaching wave 50 alone must
            // not unlock Conduit; the unlock comes only once that monster dies.
            var monster = Spawn("LemurianBody", TeamIndex.Monster, new Vector3(3000, 0, 50));
            run.BeginNextWave();
            GameLoop.Tick();
            Assert.False(profile.HasUnlockable(Conduit.VoidUnlockableDef));
            monster.healthComponent.Suicide();
            GameLoop.Tick();
            Assert.True(profile.HasUnlockable(Conduit.VoidUnlockableDef));
            Assert.True(profile.HasAchievement("SpikestripLoaderDefeatVoid"));
            signOut();

            (profile, _, signOut) = SignInAsLoader(new Vector3(3000, 0, 100));
            // A game over with no ending grants nothing. Only the void ending unlocks Conduit for
            // the freshly signed-in profile.
            run.BeginGameOver(null);
            Assert.False(profile.HasUnlockable(Conduit.VoidUnlockableDef));
            run.BeginGameOver(DLC1Content.GameEndings.VoidEnding);
            Assert.True(profile.HasUnlockable(Conduit.VoidUnlockableDef));
            signOut();
            Object.DestroyImmediate(run.gameObject);
        }

        [Fact]
        public void WithTheExpansionOffConduitIsLockedResetAndGreyedOut()
        {
            var (profile, networkUser, signOut) = SignInAsLoader(new Vector3(3000, 0, 200));
            profile.GrantUnlockable(Conduit.VoidUnlockableDef);
            var lobby = new GameObject("Lobby").AddComponent<PreGameController>();
            var panel = new GameObject("LoadoutPanel").AddComponent<LoadoutPanelController>();
            panel.SetDisplayedBodyIndex(Loader);
            GameLoop.Tick();
            // The button is found by position: under the panel's second child, in ButtonContainer,
            // at Conduit's variant index. A change to the panel layout or to the variant order
            // breaks this lookup.
            var button = panel.transform.GetChild(1).Find("ButtonContainer").GetChild((int)ConduitVariant).GetComponent<HGButton>();
            var tooltip = button.GetComponent<TooltipProvider>();
            Assert.NotNull(button.GetComponent<LockSkillFromExpansion>());
            Assert.False(button.disablePointerClick);
            Assert.Equal(SpikestripVoidAltSkillsBase<LoaderVoidBeam>.voidSkillColor, tooltip.titleColor);

            var loadout = new Loadout();
            // Skill slot 1 is the secondary. The network loadout must follow the profile at once.
            loadout.bodyLoadoutManager.SetSkillVariant(Loader, 1, ConduitVariant);
            profile.SetLoadout(loadout);
            Assert.Equal(ConduitVariant, networkUser.networkLoadout.bodyLoadoutManager.GetSkillVariant(Loader, 1));

            // Switching the expansion off in the lobby resets a saved Conduit choice to variant 0
            // in both the profile and the network loadout. It also disables the button, swaps in
            // the locked icon and turns the tooltip title grey.
            lobby.ApplyChoice(RuleCatalog.FindChoiceDef("Expansions.Spikestrip2_0.Off").globalIndex);
            GameLoop.Tick();
            var current = new Loadout();
            profile.CopyLoadout(current);
            Assert.Equal(0u, current.bodyLoadoutManager.GetSkillVariant(Loader, 1));
            Assert.Equal(0u, networkUser.networkLoadout.bodyLoadoutManager.GetSkillVariant(Loader, 1));
            Assert.True(button.disablePointerClick);
            Assert.Same(LoadoutPanelController.lockedIcon, ((Image)button.targetGraphic).sprite);
            Assert.Equal(Color.gray, tooltip.titleColor);

            // Once the run starts, the lobby controller is gone and the run's rule book still
            // lacks the expansion. Setting Conduit again is still reset to 0.
            var run = Run.Begin(2);
            Assert.False(PreGameController.instance);
            Assert.False(run.ruleBook.IsChoiceActive(SpikestripContent.ExpansionDef.enabledChoice));
            profile.SetLoadout(loadout);
            profile.CopyLoadout(current);
            Assert.Equal(0u, current.bodyLoadoutManager.GetSkillVariant(Loader, 1));

            // A fresh RuleBook brings the expansion back. The same loadout then sticks, and after
            // a tick the button and tooltip colour are restored.
            run.SetRuleBook(new RuleBook());
            profile.SetLoadout(loadout);
            Assert.Equal(ConduitVariant, networkUser.networkLoadout.bodyLoadoutManager.GetSkillVariant(Loader, 1));
            GameLoop.Tick();
            Assert.False(button.disablePointerClick);
            Assert.Equal(SpikestripVoidAltSkillsBase<LoaderVoidBeam>.voidSkillColor, tooltip.titleColor);
            Object.Destroy(panel.gameObject);
            Object.DestroyImmediate(run.gameObject);
            signOut();
        }

        [Fact]
        public void ConduitBeamsWhileHeldThenBlastsAndOnlyThenCoolsDown()
        {
            var loader = Spawn("LoaderBody", TeamIndex.Player, new Vector3(3000, 0, 300));
            var golem = Spawn("GolemBody", TeamIndex.Monster, new Vector3(3000, 0, 310));
            // With no crit, every hit has a fixed damage, so the exact values asserted below hold.
            loader.baseCrit = 0;
            loader.RecalculateStats();
            var loadout = new Loadout();
            loadout.bodyLoadoutManager.SetSkillVariant(Loader, 1, ConduitVariant);
            loader.SetLoadoutServer(loadout);
            var secondary = loader.skillLocator.secondary;
            var hits = new List<float>();
            System.Action<DamageReport> record = report => { if (report.victimBody == golem) hits.Add(report.damageInfo.damage); };
            GlobalEventManager.onServerDamageDealt += record;

            loader.inputBank.skill2.PushState(true);
            GameLoop.Run(1);
            Assert.InRange(hits.Count, 4, 6);
            Assert.All(hits, damage => Assert.Equal(9f, damage, 3));
            Assert.Equal(0, secondary.stock);
            // While the key is held, the beam deals 9 per hit, about five times a second, with the
            // stock spent. The cooldown sits at its full 5 seconds rather than counting down.
            Assert.Equal(5f, secondary.cooldownRemaining, 3);

            // Releasing the key fires a blast of 96 within 0.04 s, and only from there does the
            // 5-second cooldown run. The stock is still 0 at 4.94 s and back to 1 by 5.14 s.
            loader.inputBank.skill2.PushState(false);
            GameLoop.Run(0.04f);
            GlobalEventManager.onServerDamageDealt -= record;
            Assert.Equal(96f, hits.Last(), 3);
            GameLoop.Run(4.9f);
            Assert.Equal(0, secondary.stock);
            GameLoop.Run(0.2f);
            Assert.Equal(1, secondary.stock);
        }
    }
}
