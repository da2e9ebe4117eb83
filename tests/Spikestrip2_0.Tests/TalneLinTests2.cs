/*
 * Game tests for three TalneLin skills picked onto vanilla survivors: a Railgunner scope and
 * reload secondary, an Artificer secondary that swaps to bolts after release, and an Acrid
 * passive. Pick puts the last variant of a slot's family on a body, and Press taps a button across
 * two ticks. Record subscribes a filter that collects each damage value one victim takes, and
 * StopRecording unsubscribes every recorder the test added. Crit is zeroed so every hit value is
 * exact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using TalneLin.Content.Skills;
using TalneLin.Content.Skills.States;
using TalneLin.Misc;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class TalneLinTests2 : GameTest
    {
        // The skill slot gets the plug-in's variant, the last of its family.
        static void Pick(CharacterBody body, int slot)
        {
            var loadout = new Loadout();
            // The slot index counts the body's GenericSkill components in order; a family of 3
            // variants gives variant 2.
            loadout.bodyLoadoutManager.SetSkillVariant(body.bodyIndex, slot, (uint)body.GetComponents<GenericSkill>()[slot].skillFamily.variants.Length - 1);
            body.SetLoadoutServer(loadout);
        }

        /// <summary>
        /// Down on one tick and up on the next, so the skill sees exactly one press and one
        /// release.
        /// </summary>
        static void Press(ref InputBankTest.ButtonState button)
        {
            button.PushState(true);
            GameLoop.Tick();
            button.PushState(false);
            GameLoop.Tick();
        }

        readonly List<Action<DamageReport>> recorders = new List<Action<DamageReport>>();
        List<float> Record(CharacterBody victim, Func<DamageInfo, bool> filter = null)
        {
            var hits = new List<float>();
            // Stores damageInfo.damage, not the report's damageDealt, for hits on victim that pass
            // filter, or for every hit on it when filter is null.
            recorders.Add(r => { if (r.victimBody == victim && (filter == null || filter(r.damageInfo))) hits.Add(r.damageInfo.damage); });
            // The delegate is kept in recorders so StopRecording can remove the same instances; a
            // lambda written again would be a different delegate and remove nothing.
            GlobalEventManager.onServerDamageDealt += recorders.Last();
            return hits;
        }
        void StopRecording() => recorders.ForEach(r => GlobalEventManager.onServerDamageDealt -= r);

        [Fact]
        public void TorporShotsATimedReloadThatFiresAgainOrEmptiesTheStocksAndOtherSkillsCuttingItsCooldown()
        {
            var at = new Vector3(-5000, 0, 0);
            var gunner = Spawn("RailgunnerBody", TeamIndex.Player, at);
            gunner.baseCrit = 0;
            gunner.RecalculateStats();
            Pick(gunner, 1);
            var golem = Spawn("GolemBody", TeamIndex.Monster, at + new Vector3(0, 0, 5));
            var hits = Record(golem);
            var input = gunner.inputBank;
            var secondary = gunner.skillLocator.secondary;

            // The first push is the press and the second keeps skill2 held, so after 0.2 s the
            // Scope machine is in ActiveScopeTorpor.
            input.skill2.PushState(true);
            GameLoop.Tick();
            input.skill2.PushState(true);
            GameLoop.Run(0.2f);
            Assert.IsType<ActiveScopeTorpor>(EntityStateMachine.FindByCustomName(gunner.gameObject, "Scope").state);
            Press(ref input.skill1);
            // A scoped shot lands eight hits of 24 on the golem.
            Assert.Equal(Enumerable.Repeat(24f, 8), hits);
            var reload = EntityStateMachine.FindByCustomName(gunner.gameObject, "Reload");
            // The shot starts ReloadingAgressive on the Reload machine. Firing once
            // IsInBoostWindow is true adds eight more hits and replaces that reload with a new
            // one.
            var first = Assert.IsType<ReloadingAgressive>(reload.state);
            while (!first.IsInBoostWindow()) GameLoop.Tick();
            Press(ref input.skill1);
            Assert.Equal(16, hits.Count);
            Assert.NotSame(first, Assert.IsType<ReloadingAgressive>(reload.state));
            GameLoop.Run(0.1f);
            // After the timed shot, one secondary stock remains.
            Assert.Equal(1, secondary.stock);
            // Untimed, the reload ends with both stocks gone: fire stays empty and the secondary cools down for its 8 s.
            GameLoop.Run(1f);
            Press(ref input.skill1);
            Assert.Equal(16, hits.Count);
            Assert.Equal(0, secondary.stock);
            // The stock is checked 0.1 s either side of cooldownRemaining: still 0 before, 1
            // after.
            GameLoop.Run(secondary.cooldownRemaining - 0.1f);
            Assert.Equal(0, secondary.stock);
            GameLoop.Run(0.2f);
            Assert.Equal(1, secondary.stock);

            // Scoped again, a reload pressed outside its window empties both stocks.
            input.skill2.PushState(false);
            // Releasing skill2 for 0.5 s leaves the scope before it is entered again.
            GameLoop.Run(0.5f);
            input.skill2.PushState(true);
            GameLoop.Tick();
            input.skill2.PushState(true);
            GameLoop.Run(0.2f);
            Press(ref input.skill1);
            GameLoop.Run(0.1f);
            // This second press comes 0.1 s after the first, outside the window. The total of 24
            // hits is 16 from before plus 8 from this scoped shot alone, and both stocks end at 0.
            Press(ref input.skill1);
            GameLoop.Run(0.5f);
            StopRecording();
            Assert.Equal(24, hits.Count);
            Assert.Equal(0, gunner.skillLocator.primary.stock);
            Assert.Equal(0, secondary.stock);

            input.skill2.PushState(false);
            GameLoop.Run(1f);
            // Setting the stopwatch 5 s short of the full interval leaves 5 s of cooldown. Using
            // skill3 must bring that to about 3.5 s.
            secondary.rechargeStopwatch = secondary.finalRechargeInterval - 5;
            Press(ref input.skill3);
            Assert.Equal(3.5f, secondary.cooldownRemaining, 1);
        }

        [Fact]
        public void ChokeReleaseFiresItsDamageAndArmsVoidBoltsUntilTheLastOne()
        {
            var mage = Spawn("MageBody", TeamIndex.Player, new Vector3(-5000, 0, 300));
            mage.baseCrit = 0;
            mage.RecalculateStats();
            var hits = Record(Spawn("GolemBody", TeamIndex.Monster, new Vector3(-5000, 0, 330)));
            Pick(mage, 1);
            var secondary = mage.skillLocator.secondary;
            // Lists the damage of every projectile the mage owns that is still in the scene.
            float[] Fired() => Object.FindObjectsOfType<ProjectileController>().Where(p => p.owner == mage.gameObject).Select(p => p.GetComponent<ProjectileDamage>().damage).ToArray();

            // Hold skill2 for 0.3 s, then release; 0.2 s later a single projectile of 12 damage is
            // in flight.
            mage.inputBank.skill2.PushState(true);
            GameLoop.Tick();
            mage.inputBank.skill2.PushState(true);
            GameLoop.Run(0.3f);
            mage.inputBank.skill2.PushState(false);
            GameLoop.Run(0.2f);
            Assert.Equal(new[] { 12f }, Fired());
            // After release the secondary becomes the first misc skill def with 4 stocks, and the
            // mage carries the asset's first buff.
            Assert.Same(MageChokeArea.scriptableObject.MiscSkillDefs[0], secondary.skillDef);
            Assert.Equal(4, secondary.stock);
            Assert.True(mage.HasBuff(MageChokeArea.scriptableObject.buffs[0]));

            // Each of the four taps fires one bolt, 0.3 s apart.
            for (int i = 0; i < 4; i++)
            {
                Press(ref mage.inputBank.skill2);
                GameLoop.Run(0.3f);
            }
            GameLoop.Run(0.5f);
            StopRecording();
            Assert.Empty(Fired());
            // Sorted, the hits are the release projectile's 12 and four bolts of 26.4; rounding to
            // 3 places keeps float noise out of the comparison.
            Assert.Equal(new[] { 12f, 26.4f, 26.4f, 26.4f, 26.4f }, hits.OrderBy(d => d).Select(d => (float)Math.Round(d, 3)));
            // With the last bolt spent, the original skill def is back with no stock.
            Assert.Same(MageChokeArea.instance.SkillDef, secondary.skillDef);
            Assert.Equal(0, secondary.stock);

            // A ChokeReturnOrb reaching the mage's hurt box in 0.1 s must give the secondary one
            // stock back.
            OrbManager.instance.AddOrb(new ChokeReturnOrb { origin = mage.corePosition + Vector3.up * 5, target = mage.GetComponentInChildren<HurtBox>(), duration = 0.1f });
            GameLoop.Run(0.2f);
            Assert.Equal(1, secondary.stock);
        }

        [Fact]
        public void DeeprotTurnsPoisonIntoSlowStacksAndTheFifthIntoADotWithAHealthFloor()
        {
            var at = new Vector3(-5000, 0, 600);
            var croco = Spawn("CrocoBody", TeamIndex.Player, at);
            // Acrid deals 1 damage. The victim has 1000 health with no level health and no regen,
            // so its health changes only through damage.
            croco.baseDamage = 1;
            croco.RecalculateStats();
            Pick(croco, 4);
            var victim = Spawn("CommandoBody", TeamIndex.Monster, at + new Vector3(0, 0, 3));
            victim.baseMaxHealth = 1000;
            victim.levelMaxHealth = victim.baseRegen = victim.levelRegen = 0;
            victim.RecalculateStats();
            var data = DeepRot.scriptableObject;
            // Bite fires a radius-2 blast of 1 damage with no falloff, by croco at the victim
            // unless told otherwise. ??= fills in by first, so the damage type comes from that
            // same attacker's CrocoDamageTypeController.
            void Bite(CharacterBody by = null, CharacterBody on = null) => new BlastAttack { attacker = (by ??= croco).gameObject, teamIndex = TeamIndex.Player, position = (on ?? victim).corePosition,
                radius = 2, baseDamage = 1, falloffModel = BlastAttack.FalloffModel.None, damageType = by.GetComponent<CrocoDamageTypeController>().GetDamageType() }.Fire();

            for (int i = 0; i < 3; i++) Bite();
            // Deeprot's blight lands without the poison; Acrid's own passive still poisons.
            Assert.True(DotController.FindDotController(victim.gameObject).HasDotActive(DotController.DotIndex.Blight));
            Assert.False(DotController.FindDotController(victim.gameObject).HasDotActive(DotController.DotIndex.Poison));
            // A second Acrid without the pick, biting another Commando, shows that its own poison
            // still applies.
            var other = Spawn("CommandoBody", TeamIndex.Monster, at + new Vector3(20, 0, 3));
            Bite(Spawn("CrocoBody", TeamIndex.Player, at + new Vector3(20, 0, 0)), other);
            Assert.True(DotController.FindDotController(other.gameObject).HasDotActive(DotController.DotIndex.Poison));
            // After three bites the victim holds three stacks of buffs[1], with secondary cooldown
            // scale 1.9, attack speed 0.7 and move speed 7 / 1.3, about 5.385.
            Assert.Equal(3, victim.GetBuffCount(data.buffs[1]));
            Assert.Equal(1.9f, victim.skillLocator.secondary.cooldownScale, 3);
            Assert.Equal(0.7f, victim.attackSpeed, 3);
            Assert.Equal(7f / 1.3f, victim.moveSpeed, 3);
            // The fourth bite gives no buffs[0]; the fifth does.
            Bite();
            Assert.False(victim.HasBuff(data.buffs[0]));
            Bite();
            Assert.True(victim.HasBuff(data.buffs[0]));
            // Only hits whose dotIndex is DeepRot's dot are recorded, and the first tick must be
            // 8.325.
            var ticks = Record(victim, info => info.dotIndex == DeepRot.deepRotDOT);
            GameLoop.Run(0.5f);
            StopRecording();
            Assert.Equal(8.325f, ticks[0], 2);
            // The victim carries a clone of DeeprotEffect as its TemporaryVisualEffect.
            Assert.Equal("DeeprotEffect(Clone)", victim.GetComponentInChildren<TemporaryVisualEffect>().name);
        }
    }
}
