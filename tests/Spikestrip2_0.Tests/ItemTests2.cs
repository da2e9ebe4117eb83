/*
 * Checks hit, stat and skill-use items using helpers that stand in for the game's own paths.
 * Target spawns a monster with 10000 base health so that repeated hits leave it alive. Strike
 * applies damage and then the on-hit event, in the order an attack would, and returns the health
 * lost. UseSpecial swaps a throwaway skill into the special slot and presses it for one tick. Each
 * test derives its expected numbers from base stats, copy counts and item multipliers.
 */
using System;
using System.Linq;
using DralaTo.Content;
using EntityStates;
using R2API.Networking;
using RoR2;
using RoR2.PostProcessing;
using RoR2.Skills;
using RoR2.UI;
using Spikestrip2_0.Core;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class ItemTests2 : GameTest
    {
        CharacterBody Target(string bodyName, Vector3 position)
        {
            var body = Spawn(bodyName, TeamIndex.Monster, position);
            body.baseMaxHealth = 10000;
            // The raised base health only takes effect once stats are recalculated, which the tick
            // allows before the body is used.
            body.MarkAllStatsDirty();
            GameLoop.Tick();
            return body;
        }

        /// <summary>A hit as attacks deal it (damage, then the on-hit effects); returns the health it took.</summary>
        static float Strike(CharacterBody victim, CharacterBody attacker, float damage, bool crit = false, float procCoefficient = 1)
        {
            float before = victim.healthComponent.health;
            var info = new DamageInfo { attacker = attacker.gameObject, damage = damage, crit = crit, procCoefficient = procCoefficient, position = victim.corePosition };
            victim.healthComponent.TakeDamage(info);
            // On-hit item effects run from OnHitEnemy, which TakeDamage alone does not trigger, so
            // both are called in attack order.
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GameLoop.Tick();
            return before - victim.healthComponent.health;
        }

        [Fact]
        public void AlarmRaisesTheStatOfTodayAndShowsItsPopup()
        {
            var holder = Spawn("LoaderBody", TeamIndex.Player, new Vector3(3000, 0, 0));
            var enemy = Target("LemurianBody", new Vector3(3000, 0, 5));
            var day = DateTime.Now.DayOfWeek;
            // Each weekday picks the stat the alarm should raise. On Tuesday that is the duration
            // of a fresh bleed on the enemy, and Sunday falls through to attack speed. Each run of
            // the test covers only the current day.
            Func<float> stat = day switch
            {
                DayOfWeek.Monday => () => holder.jumpPower,
                DayOfWeek.Tuesday => () =>
                {
                    DotController.InflictDot(enemy.gameObject, holder.gameObject, DotController.DotIndex.Bleed, 4);
                    return DotController.FindDotController(enemy.gameObject).dotStackList.Last().totalDuration;
                },
                DayOfWeek.Wednesday => () => holder.moveSpeed,
                DayOfWeek.Thursday => () => holder.armor,
                DayOfWeek.Friday => () => holder.damage,
                DayOfWeek.Saturday => () => holder.regen,
                _ => () => holder.attackSpeed,
            };
            float before = stat();
            GameLoop.Run(1);
            Give(holder, Def<Calendar>(), 2);

            // Two copies multiply the day's stat by 1.26.
            Assert.Equal(before * 1.26f, stat(), 3);
            var popup = Object.FindObjectsOfType<Calendar.CalendarEffectController>().Single();
            // The popup's token is the day name in upper case, for example
            // ITEM_CALENDAR_BONUS_MONDAY on a Monday.
            Assert.Equal("ITEM_CALENDAR_BONUS_" + day.ToString().ToUpper(), popup.GetComponent<LanguageTextMeshController>().token);
        }

        [Fact]
        public void BraceletStoresNonCritHitsForTheNextCritThenResets()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(3000, 0, 1000));
            var enemy = Target("LemurianBody", new Vector3(3000, 0, 1005));
            Give(holder, Def<Bracelet>(), 3);
            for (int i = 0; i < 5; i++) Strike(enemy, holder, 10);
            // A hit with proc coefficient 0 is not stored.
            Strike(enemy, holder, 10, procCoefficient: 0);

            // A crit of 10 doubles to 20 and adds 15 from the five stored 10-damage hits, for 35.
            // The next crit takes only 20, so the store was emptied.
            Assert.Equal(35, Strike(enemy, holder, 10, crit: true), 3);
            Assert.Equal(20, Strike(enemy, holder, 10, crit: true), 3);
        }

        [Fact]
        public void BoxOfAgonyAddsArmorHidesHealthAndHealsToFullWhenLost()
        {
            var holder = Spawn("LoaderBody", TeamIndex.Player, new Vector3(3000, 0, 2000));
            var bar = new GameObject("HealthBar").AddComponent<HealthBar>();
            bar.source = holder.healthComponent;
            var screen = new GameObject("Camera").AddComponent<ScreenDamage>();
            screen.cameraRigController = screen.gameObject.AddComponent<CameraRigController>();
            screen.cameraRigController.targetBody = holder;
            var music = new GameObject("Music").AddComponent<MusicController>();
            music.target = holder.gameObject;
            holder.baseRegen = 0;
            holder.MarkAllStatsDirty();
            // Loader's 20 armor cuts the 96 hit to 96 × 100 / 120 = 80, leaving 80 of 160 health.
            // With regen at zero, the bar, screen effect and music all read half.
            Hit(holder, null, 96);
            GameLoop.Tick();
            Assert.Equal("80", bar.currentHealthText.text);
            Assert.Equal(0.5f, bar.barInfoCollection.healthBarInfo.normalizedXMax, 3);
            Assert.Equal(0.5f, screen.strength, 3);
            Assert.Equal(50, music.rtpcPlayerHealthValue.value, 3);

            Give(holder, Def<PainBox>(), 3);
            // Three copies add 60 to Loader's 20 armor.
            Assert.Equal(80, holder.armor, 3);
            // While the box is held, the bar shows ??? at full width with the box's own sprite,
            // and the screen effect and music read full health. Actual health stays at 80.
            Assert.Equal("???", bar.currentHealthText.text);
            Assert.Equal(1, bar.barInfoCollection.healthBarInfo.normalizedXMax, 3);
            Assert.Same(PainBox.instance.painBoxHealthbarSprite, bar.barInfoCollection.trailingOverHealthbarInfo.sprite);
            Assert.Equal(0, screen.strength, 3);
            Assert.Equal(100, music.rtpcPlayerHealthValue.value, 3);
            Assert.Equal(80, holder.healthComponent.health, 3);

            holder.inventory.RemoveItemPermanent(Def<PainBox>(), 3);
            GameLoop.Tick();
            // Losing the boxes heals the holder to the full 160, and armor returns to 20.
            Assert.Equal(160, holder.healthComponent.health, 3);
            Assert.Equal(20, holder.armor, 3);
            foreach (var part in new Component[] { bar, screen, music }) Object.Destroy(part.gameObject);
        }

        [Fact]
        public void CodexMultipliesDamageAgainstMonstersInTheLocalPlayersLog()
        {
            // The codex reads the local player's logbook, so the holder is tied to a NetworkUser
            // with a local profile, which then gets the Lemurian's log unlock.
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(3000, 0, 3000), "PlayerMaster");
            var profile = new UserProfile();
            var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            user.localUser = LocalUserManager.AddUser(profile);
            user.masterObject = holder.master.gameObject;
            holder.master.playerCharacterMasterController.networkUser = user;
            var logged = Target("LemurianBody", new Vector3(3000, 0, 3005));
            var unlogged = Target("BeetleBody", new Vector3(3005, 0, 3000));
            profile.GrantUnlockable(logged.GetComponent<DeathRewards>().logUnlockableDef);
            Give(holder, Def<InfinityCodex>(), 3);

            // Three copies turn 100 damage into 250 against the logged Lemurian, while the
            // unlogged Beetle takes a plain 100.
            Assert.Equal(250, Strike(logged, holder, 100), 3);
            Assert.Equal(100, Strike(unlogged, holder, 100), 3);
            LocalUserManager.RemoveUser(user.localUser);
            Object.Destroy(user.gameObject);
        }

        [Fact]
        public void BloodOrangeInflictsItsDotOnHitsOfFourTimesDamageAndItsTicksCanCrit()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(3000, 0, 4000));
            var enemy = Target("LemurianBody", new Vector3(3000, 0, 4005));
            holder.baseCrit = 100;
            Give(holder, Def<DotProcs>());

            // Commando's 12 base damage × 3.99 falls just under the four-times threshold and
            // inflicts nothing. 12 × 4 = 48 is enough.
            Strike(enemy, holder, 12 * 3.99f);
            Assert.Null(DotController.FindDotController(enemy.gameObject));
            float before = enemy.healthComponent.health;
            Strike(enemy, holder, 12 * 4);
            var stack = DotController.FindDotController(enemy.gameObject).dotStackList.Single();
            Assert.Equal(DotProcs.bloodOrangeDotIndex, stack.dotIndex);
            // The DoT runs 3 s, so the 4 s that follow cover all of its ticks.
            Assert.Equal(3, stack.totalDuration, 3);
            GameLoop.Run(4);
            // The hit, then 12 critical ticks of 0.5 × 12 from the first: 600% doubled.
            Assert.Equal(12 * 4 + 12 * 6 * 2, before - enemy.healthComponent.health, 3);
        }

        class Windup : EntityState
        {
            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // Returns to the main state after 1 s, which gives a skill that ends a second
                // after it starts.
                if (fixedAge >= 1) outer.SetNextStateToMain();
            }
        }

        /// <summary>Gives the special slot a skill with the state and cooldown, and presses it.</summary>
        static void UseSpecial(CharacterBody body, Type state, float cooldown, bool cooldownOnEnd = false)
        {
            var skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.activationState = new SerializableEntityStateType(state);
            skill.baseRechargeInterval = cooldown;
            skill.beginSkillCooldownOnSkillEnd = cooldownOnEnd;
            // Replacement priority makes the special slot run this skill. Pressing skill4 for one
            // tick and then releasing it fires the skill once.
            body.skillLocator.special.SetSkillOverride(body, skill, GenericSkill.SkillOverridePriority.Replacement);
            body.inputBank.skill4.PushState(true);
            GameLoop.Tick();
            body.inputBank.skill4.PushState(false);
        }

        [Fact]
        public void SmoothieHealsOnSkillsWithCooldownsOverHalfASecond()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(3000, 0, 5000));
            holder.baseMaxHealth = 500;
            holder.baseRegen = 0;
            Give(holder, Def<HealOnSkillUse>(), 2);
            // 200 damage leaves 300 of 500 health. Regen is zeroed, so only the item heals.
            Hit(holder, null, 200);
            var health = holder.healthComponent;

            UseSpecial(holder, typeof(Idle), 4);
            // A 4 s cooldown heals 14, while a 0.5 s one heals nothing, so the cooldown must
            // exceed half a second.
            Assert.Equal(314, health.health, 3);
            UseSpecial(holder, typeof(Idle), 0.5f);
            Assert.Equal(314, health.health, 3);
            // When the cooldown starts at skill end, the heal waits for Windup to finish at 1 s:
            // nothing by 0.9 s, then 14 more by 1.1 s.
            UseSpecial(holder, typeof(Windup), 4, cooldownOnEnd: true);
            GameLoop.Run(0.9f);
            Assert.Equal(314, health.health, 3);
            GameLoop.Run(0.2f);
            Assert.Equal(328, health.health, 3);

            // A heal message sent straight to the server with 1000 still heals 14, the same as a
            // real skill use.
            new HealOnSkillUse.HealOnSkillUseBehaviour.SkillUseHealServer(1000, holder.netId).Send(NetworkDestination.Server);
            Assert.Equal(342, health.health, 3);
        }
    }
}
