/*
 * Registers stat readouts for the mod's items and equipment with LookingGlass, waiting until the
 * item and equipment catalogs are available so every def has its final index. Each registration
 * turns a list of Line rows into an ItemStatsDef holding parallel description, value type and unit
 * lists. It attaches a calculator that returns one value per row in the same order, then writes
 * the def into LookingGlass's definition table at the item's or equipment's index. Chance readouts
 * pass through ChanceWithLuck so they reflect luck, and each registration group runs inside a try
 * block so a failure is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using BepInEx.Bootstrap;
using LookingGlass.ItemStatsNameSpace;
using RoR2;
using UnityEngine;

namespace Spikestrip2_0.Core {
    internal static class LookingGlassCompat {
        /// <summary>
        /// Plugin GUID looked up in BepInEx's Chainloader to detect LookingGlass.
        /// </summary>
        public const string GUID = "droppod.lookingglass";

        /// <summary>
        /// True only when BepInEx has loaded a plugin with this GUID; Init does not check this
        /// itself.
        /// </summary>
        public static bool IsLookingGlassInstalled => Chainloader.PluginInfos.ContainsKey(GUID);

        /// <summary>
        /// Kept out of line, like every method that touches LookingGlass types, so those types are
        /// only resolved when such a method is compiled and run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Init() {
            // Deferred to catalog availability because Register and AddEquipment skip any def
            // whose index is still -1.
            ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
            EquipmentCatalog.availability.CallWhenAvailable(RegisterEquipmentStats);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static ItemStatsDef Create(Line[] lines) {
            // Each Line becomes the entry at the same position in all three lists, so the
            // calculator attached later must return its values in the order the lines were passed.
            var def = new ItemStatsDef();

            foreach (var line in lines) {
                def.descriptions.Add(line.description);
                def.valueTypes.Add(line.valueType);
                def.measurementUnits.Add(line.units);
            }

            return def;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddItem(ItemDef item, Func<int, List<float>> values, params Line[] lines) {
            var def = Create(lines);
            // The flat calculator receives the stack count and returns one value per line.
            def.calculateValuesFlat = values;
            Register(item, def);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddChanceItem(ItemDef item, Func<float, int, List<float>> values, params Line[] lines) {
            var def = Create(lines);
            def.hasChance = true;
            // The proc chance argument is dropped; the item's values see only luck and stack
            // count.
            def.calculateValuesNew = (luck, stackCount, procChance) => values(luck, stackCount);
            Register(item, def);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void AddEquipment(EquipmentDef equipmentDef, Func<List<float>> values, params Line[] lines) {
            // A null or destroyed def, or one without an assigned index, is skipped silently; this
            // is how a null instance from the ?. calls below ends up with no entry.
            if (!equipmentDef || (int)equipmentDef.equipmentIndex == -1)
                return;

            var def = Create(lines);
            // Equipment has no stack count, so the count argument is discarded and the values come
            // only from the parameterless delegate.
            def.calculateValuesFlat = _ => values();
            // Writing by index replaces any earlier definition in that slot.
            ItemDefinitions.allEquipmentDefinitions[(int)equipmentDef.equipmentIndex] = def;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void Register(ItemDef item, ItemStatsDef def) {
            if (!item || (int)item.itemIndex == -1)
                return;

            // Writing by index replaces any earlier definition for this item.
            ItemDefinitions.allItemDefinitions[(int)item.itemIndex] = def;
        }

        /// <summary>
        /// Every stack-scaled readout goes through SpikestripUtil.StackScaling with a base amount,
        /// a per-stack amount and the count.
        /// </summary>
        static float Stack(float initial, float additional, int count) => SpikestripUtil.StackScaling(initial, additional, count);

        /// <summary>
        /// Luck is rounded up to whole rolls. Positive luck keeps any success from trueLuck + 1
        /// rolls, and negative luck needs all of -trueLuck + 1 rolls to succeed. With chance 0.1,
        /// luck 1 gives 1 - 0.9^2 = 0.19, luck -1 gives 0.1^2 = 0.01, and luck 0.2 rounds up to 1
        /// and also gives 0.19.
        /// </summary>
        static float ChanceWithLuck(float chance, float luck) {
            // Without the clamp, a stacked chance above 1 would give Pow a negative base; for
            // example 1.5 with luck 1 would show 1 - 0.25 = 0.75 instead of 1.
            chance = Math.Min(chance, 1);
            var trueLuck = (int)Math.Ceiling(luck);

            if (trueLuck > 0)
                return 1 - (float)Math.Pow(1 - chance, trueLuck + 1);
            if (trueLuck < 0)
                return (float)Math.Pow(chance, -trueLuck + 1);
            return chance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterItemStats() {
            // The four groups share one try block, so an exception in one group skips every group
            // after it, while registrations already made stay in place.
            try {
                RegisterGrooveItems();
                RegisterGasolines();
                RegisterNoopItems();
                RegisterPlasmaItems();
            } catch (Exception e) {
                Log.Error("Failed to register LookingGlass item stats: " + e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterGrooveItems() {
            // When the content instance is null, the ?. chain hands a null def to AddItem, and
            // Register then skips it.
            AddItem(DralaTo.Content.Bracelet.instance?.ItemDef,
                count => [0.1f * count],
                new Line("Crit Damage per Hit: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            // The int casts truncate both bonuses to whole numbers before display.
            AddItem(DralaTo.Content.BlueLemurian.instance?.ItemDef,
                count => [(int)(count * DralaTo.Content.BlueLemurian.damageBonusPerStack + DralaTo.Content.BlueLemurian.damageBonusBase), (int)(count * DralaTo.Content.BlueLemurian.healthBonusPerStack + DralaTo.Content.BlueLemurian.healthBonusBase)],
                new Line("Lemurian Bonus Damage: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Lemurian Bonus Health: ", ItemStatsDef.ValueType.Normal, ItemStatsDef.MeasurementUnits.Percentage));

            AddItem(DralaTo.Content.Calendar.instance?.ItemDef,
                count => [DralaTo.Content.Calendar.bonusPower * count],
                new Line("Daily Bonus: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Percentage));

            AddItem(DralaTo.Content.DotProcs.instance?.ItemDef,
                count => [0.5f * count],
                new Line("DoT Proc Coefficient: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            // The flat healing value is a constant 4 whatever the stack count; only the second
            // value scales.
            AddItem(DralaTo.Content.HealOnSkillUse.instance?.ItemDef,
                count => [4, 0.01f * count],
                new Line("Flat Healing: ", ItemStatsDef.ValueType.Normal, ItemStatsDef.MeasurementUnits.MaxHealth),
                new Line("Healing: ", ItemStatsDef.ValueType.Normal, ItemStatsDef.MeasurementUnits.DamageDealt));

            AddItem(DralaTo.Content.InfinityCodex.instance?.ItemDef,
                count => [0.5f * count],
                new Line("Logged Enemy Damage: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            AddItem(DralaTo.Content.PainBox.instance?.ItemDef,
                count => [Stack(40, 10, count)],
                new Line("Armor: ", ItemStatsDef.ValueType.Stat5, ItemStatsDef.MeasurementUnits.NormalizedToTenths));

            // Total for one pile: maximumHitCount multiplied by the stacked per-hit coefficient
            // from the server behaviour's base and stacking fields.
            AddItem(DralaTo.Content.PermaSpike.instance?.ItemDef,
                count => [DralaTo.Content.PermaSpike.maximumHitCount * Stack(DralaTo.Content.PermaSpike.PermaSpikeBehaviourServer.damageCoef, DralaTo.Content.PermaSpike.PermaSpikeBehaviourServer.stackingDamageCoef, count)],
                new Line("Max Damage per Pile: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            AddItem(DralaTo.Content.Arson.instance?.ItemDef,
                count => [Stack(2, 1, count)],
                new Line("Gasolines per Stage: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.NormalizedToTenths));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterGasolines() {
            // The pattern match skips the block when the instance is null and captures the
            // instance, so the lambda reads its base and stack fields each time values are
            // requested.
            if (DralaTo.Content.GasolineFreeze.instance is { } freeze) {
                AddChanceItem(freeze.ItemDef,
                    (luck, count) => [ChanceWithLuck(Stack(freeze.ProcChanceBase, freeze.ProcChanceStack, count) * 0.01f, luck), Stack(freeze.RadiusBase, freeze.RadiusStack, count), Stack(1.5f, 0.5f, count)],
                    new Line("Freeze Chance: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Percentage),
                    new Line("Radius: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.PlainNumber),
                    new Line("Freeze Duration: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Seconds));
            }

            if (DralaTo.Content.GasolinePressure.instance is { } pressure) {
                AddChanceItem(pressure.ItemDef,
                    (luck, count) => [ChanceWithLuck(Stack(pressure.ProcChanceBase, pressure.ProcChanceStack, count) * 0.01f, luck), Stack(pressure.RadiusBase, pressure.RadiusStack, count)],
                    new Line("Pull Chance: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Percentage),
                    new Line("Radius: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.PlainNumber));
            }

            if (DralaTo.Content.GasolineHeal.instance is { } heal) {
                AddItem(heal.ItemDef,
                    count => [Stack(heal.RadiusBase, heal.RadiusStack, count), 0.1f * Stack(0.5f, 0.25f, count)],
                    new Line("Radius: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.PlainNumber),
                    new Line("Ally Healing: ", ItemStatsDef.ValueType.Normal, ItemStatsDef.MeasurementUnits.DamageDealt));
            }

            if (DralaTo.Content.GasolineGup.instance is { } gup) {
                AddItem(gup.ItemDef,
                    count => [Stack(gup.RadiusBase, gup.RadiusStack, count), Stack(3, 1.5f, count)],
                    new Line("Radius: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.PlainNumber),
                    new Line("Slow Duration: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Seconds));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterNoopItems() {
            // Armor grows linearly at 5 per stack.
            AddItem(GarviRio.Wool.instance?.ItemDef,
                count => [5f * count],
                new Line("Armor per Enemy: ", ItemStatsDef.ValueType.Stat5, ItemStatsDef.MeasurementUnits.NormalizedToTenths));

            AddItem(GarviRio.BloodyMask.instance?.ItemDef,
                count => [SpikestripUtil.StackScaling(5, 3, count), 0.05f * SpikestripUtil.StackScaling(5, 3, count)],
                new Line("Max Buff Stacks: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.NormalizedToTenths),
                new Line("Max Bleed Chance: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            AddItem(GarviRio.ObligiatoryReference.instance?.ItemDef,
                count => [GarviRio.ObligiatoryReference.Shield * Mathf.Pow(0.9f, count - 1), 75f * Mathf.Pow(0.85f, count - 1)],
                new Line("Health to Shield: ", ItemStatsDef.ValueType.Stack20, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Damage per Recharge: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

            AddChanceItem(GarviRio.Voiditem.instance?.ItemDef,
                (luck, count) => [10f, ChanceWithLuck(0.1f, luck)],
                new Line("Debuffs Prevented: ", ItemStatsDef.ValueType.Blessing, ItemStatsDef.MeasurementUnits.NormalizedToTenths),
                new Line("Blessing Chance: ", ItemStatsDef.ValueType.Blessing, ItemStatsDef.MeasurementUnits.Percentage));
            
            AddItem(GarviRio.BLESSING.instance?.ItemDef,
                count => [0.03f * count],
                new Line("All Stats: ", ItemStatsDef.ValueType.Blessing, ItemStatsDef.MeasurementUnits.Percentage));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterPlasmaItems() {
            AddItem(TalneLin.Content.Items.SunSword.instance?.ItemDef,
                count => [TalneLin.Misc.SunSwordOrb.sunSwordDamageMult, 0.5f * count, 7f],
                new Line("Sun Strike Damage: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Marked Burn Damage: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage),
                new Line("Cooldown: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Seconds));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void RegisterEquipmentStats() {
            // Equipment registrations have their own try block, so a failure here does not affect
            // the item readouts, and vice versa.
            try {
                AddEquipment(DralaTo.Content.DoubleItemsEquip.instance?.EquipmentDef,
                             () => [DralaTo.Content.DoubleItemsEquip.buffDuration],
                             new Line("Duration: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Seconds));

                AddEquipment(DralaTo.Content.MultiTargetEquip.instance?.EquipmentDef,
                             () => [DralaTo.Content.MultiTargetEquip.damageCoef],
                             new Line("Damage per Target: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.Percentage));

                AddEquipment(TalneLin.Content.Equipment.ImpulseFrostShield.instance?.EquipmentDef,
                             () => [4f, 0.1f],
                             new Line("Freeze Duration: ", ItemStatsDef.ValueType.Multiplier, ItemStatsDef.MeasurementUnits.Seconds),
                             new Line("Damage: ", ItemStatsDef.ValueType.Scaled, ItemStatsDef.MeasurementUnits.DamageDealt));
            } catch (Exception e) {
                Log.Error("Failed to register LookingGlass equipment stats: " + e);
            }
        }

        /// <summary>
        /// One readout row; the position of each Line argument decides which calculator value the
        /// row shows.
        /// </summary>
        readonly struct Line {
            public readonly string description;
            public readonly ItemStatsDef.ValueType valueType;
            public readonly ItemStatsDef.MeasurementUnits units;

            public Line(string description, ItemStatsDef.ValueType valueType, ItemStatsDef.MeasurementUnits units) {
                this.description = description;
                this.valueType = valueType;
                this.units = units;
            }
        }
    }
}
