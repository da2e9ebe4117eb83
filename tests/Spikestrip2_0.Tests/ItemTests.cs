/*
 * Checks item stats, buff stacking, a void item's debuff absorption and config loading against a
 * live game. The stat tests spawn a body, give copies and compare the computed stats with
 * hand-worked formulas. SeedWhoseFirstRollIs searches for a Unity Random seed so that a percent
 * roll can be forced to pass or fail. The config test writes a settings file and reads the output
 * of a separate host run.
 */
using System.Collections.Generic;
using System.IO;
using GarviRio;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI.LogBook;
using Spikestrip2_0.Core;
using UnityEngine;
using Xunit;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class ItemTests : GameTest
    {
        [Fact]
        public void BlessingRaisesEveryStatPerCopyAndHasNoLogbookEntry()
        {
            var body = Spawn("LoaderBody", TeamIndex.Player, new Vector3(0, 0, 1000));
            body.level = 5;
            Give(body, Def<BLESSING>(), 2);

            // Loader at level 5 has 4 levels of growth: 160 + 48 × 4 = 352 health, and two copies
            // multiply that by 1.06 to about 373.1.
            Assert.Equal((160 + 48 * 4) * 1.06f, body.maxHealth, 3);
            Assert.Equal((12 + 2.4f * 4) * 1.06f, body.damage, 3);
            Assert.Equal(1.06f, body.attackSpeed, 3);
            Assert.Equal(7 * 1.06f, body.moveSpeed, 3);
            Assert.Equal(1 + 6f, body.crit, 3);
            Assert.Equal(1 + 0.2f * 4 + 0.06f * 5, body.regen, 3);
            Assert.Equal(20 + 20 * 0.06f, body.armor, 3);
            var availability = new Dictionary<ExpansionDef, bool> { [SpikestripContent.ExpansionDef] = true };
            // The expansion is marked available, so only the item itself can hide BLESSING's
            // logbook entry while Wool's stays selectable.
            Assert.False(LogBookController.CanSelectItemEntry(Def<BLESSING>(), availability));
            Assert.True(LogBookController.CanSelectItemEntry(Def<Wool>(), availability));
        }

        [Fact]
        public void BloodyMaskStacksInCombatUpToItsCapAndResetsOnAHit()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(1000, 0, 0));
            var enemy = Spawn("GolemBody", TeamIndex.Monster, new Vector3(1000, 0, 5));
            Give(holder, Def<BloodyMask>(), 2);
            GameLoop.Run(10);
            Assert.Equal(0, holder.GetBuffCount(BloodyMask.bloody));

            for (int second = 0; second < 20; second++)
            {
                Hit(enemy, holder, 1);
                GameLoop.Run(1);
            }
            // Twenty hits, one a second, stop at 8 stacks for two copies. The 40 bleed chance
            // works out to 5 per stack.
            Assert.Equal(8, holder.GetBuffCount(BloodyMask.bloody));
            Assert.Equal(40, holder.bleedChance, 3);

            // Hitting itself keeps the holder's stacks. Only the enemy's hit clears them and
            // starts bloodycd.
            Hit(holder, holder, 1);
            Assert.Equal(8, holder.GetBuffCount(BloodyMask.bloody));
            Hit(holder, enemy, 1);
            Assert.Equal(0, holder.GetBuffCount(BloodyMask.bloody));
            Assert.True(holder.HasBuff(BloodyMask.bloodycd));
            // While bloodycd lasts, about 5 s, attacks add nothing; the first stack returns just
            // after.
            GameLoop.Run(4.9f);
            Hit(enemy, holder, 1);
            Assert.Equal(0, holder.GetBuffCount(BloodyMask.bloody));
            GameLoop.Run(0.2f);
            Assert.Equal(1, holder.GetBuffCount(BloodyMask.bloody));
        }

        [Fact]
        public void WoolGivesArmorPerCopyForEachEnemyWithin20m()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(-1000, 0, 0));
            // The enemies at 5, 10 and 19.5 m count, while the one at 25 m and the nearby ally do
            // not. That gives 3 stacks, and 3 × 2 copies × 5 = 30 armor.
            foreach (var offset in new[] { 5f, 10f, 19.5f, 25f })
                Spawn("LemurianBody", TeamIndex.Monster, new Vector3(-1000 + offset, 0, 0));
            Spawn("CommandoBody", TeamIndex.Player, new Vector3(-1000, 0, 3));
            Give(holder, Def<Wool>(), 2);
            GameLoop.Run(0.2f);

            Assert.Equal(3, holder.GetBuffCount(Wool.MyAgonyInABuff));
            Assert.Equal(30, holder.armor, 3);
        }

        [Fact]
        public void AbyssalCartridgeAbsorbsTenDebuffsThenIsSpent()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(0, 0, -1000));
            var enemy = Spawn("LemurianBody", TeamIndex.Monster, new Vector3(0, 0, -990));
            Give(holder, RoR2Content.Items.Medkit);
            Give(holder, Def<Voiditem>());
            // Voiditem takes over Medkit: with one of each given, Medkit's effective count is 0
            // and Voiditem's is 2.
            Assert.Equal(0, holder.inventory.GetItemCountEffective(RoR2Content.Items.Medkit));
            Assert.Equal(2, holder.inventory.GetItemCountEffective(Def<Voiditem>()));

            // A roll at or under 10 blocks the bleed and also grants one BLESSING.
            Random.InitState(SeedWhoseFirstRollIs(hit: true));
            holder.AddTimedBuff(RoR2Content.Buffs.Bleeding, 5);
            Assert.False(holder.HasBuff(RoR2Content.Buffs.Bleeding));
            Assert.Equal(1, holder.inventory.GetItemCountEffective(Def<BLESSING>()));

            // A missed roll still blocks the bleed DoT but grants no second BLESSING.
            Random.InitState(SeedWhoseFirstRollIs(hit: false));
            DotController.InflictDot(holder.gameObject, enemy.gameObject, DotController.DotIndex.Bleed, 3);
            Assert.Null(DotController.FindDotController(holder.gameObject));
            Assert.Equal(1, holder.inventory.GetItemCountEffective(Def<BLESSING>()));

            // bloodycd goes through untouched, so it is not one of the absorbed debuffs.
            holder.AddTimedBuff(BloodyMask.bloodycd, 5);
            Assert.True(holder.HasBuff(BloodyMask.bloodycd));
            for (int i = 0; i < 8; i++) holder.AddTimedBuff(RoR2Content.Buffs.Bleeding, 5, 3);
            GameLoop.Tick();
            // One bleed, one DoT and eight more bleeds make ten absorbed, which turns one copy
            // into VoidItemConsumed.
            Assert.Equal(1, holder.inventory.GetItemCountEffective(Def<Voiditem>()));
            Assert.Equal(1, holder.inventory.GetItemCountEffective(Def<VoidItemConsumed>()));
        }

        /// <summary>
        /// Reseeds from 0 upward until the first Random.Range(0, 100) roll lands on the requested
        /// side of 10. The relational test binds before ==, so it reads (roll &lt;= 10) == hit.
        /// Callers reseed with the returned seed because the search leaves Random advanced.
        /// </summary>
        static int SeedWhoseFirstRollIs(bool hit)
        {
            for (int seed = 0; ; seed++)
            {
                Random.InitState(seed);
                if (Random.Range(0f, 100f) <= 10 == hit) return seed;
            }
        }

        [Fact]
        public void ConfigBindsOneEntryPerPieceAndSkipsDisabledPiecesAndTheirDependants()
        {
            var config = GameFixture.TempFolder("config");
            File.WriteAllText(Path.Combine(config, Main.PluginGUID + ".cfg"), "[Items]\nAbyssal Cartridge = false\nBox of Agony = nope\n");

            var output = new IsolatedGame().RunHost(IsolatedGame.PluginFolderWithout(), config);

            Assert.Contains("ITEM_ARMORWOOL (Wool), Tier1", output);
            // Disabling Abyssal Cartridge also leaves out Blessing. The unparsable Box of Agony
            // value falls back to enabled, so the item still loads as Lunar.
            Assert.DoesNotContain("Abyssal Cartridge", output);
            Assert.DoesNotContain("Blessing", output);
            Assert.Contains("Config value of setting \"Items.Box of Agony\" could not be parsed", output);
            Assert.Contains("ITEM_PAINBOX (Box of Agony), Lunar", output);
            // The rewritten file keeps the user's false, fills in defaults for the other items,
            // and replaces the bad value with true.
            var written = File.ReadAllText(Path.Combine(config, Main.PluginGUID + ".cfg"));
            Assert.Contains("Abyssal Cartridge = false", written);
            Assert.Contains("Wool = true", written);
            Assert.Contains("Bloody Surgical Mask = true", written);
            Assert.Contains("Box of Agony = true", written);
        }
    }
}
