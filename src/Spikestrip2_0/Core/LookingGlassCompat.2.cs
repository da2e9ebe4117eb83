/*
 * Supplies stat readouts for this mod's items and equipment to the LookingGlass plugin. Init
 * defers the work until RoR2's item and equipment catalogs are available, so each def's runtime
 * index is set by then. Each entry pairs a list of display lines (label, value type, unit) with a
 * delegate that returns one float per line. AddItem and AddChanceItem store item entries in
 * LookingGlass's item table through Register, while AddEquipment writes to the equipment table
 * itself. Both tables are indexed by catalog index.
 */
namespace Spikestrip2_0.Core;

internal static class LookingGlassCompat
{
    public const string GUID = "droppod.lookingglass";
    /// <summary>
    /// Reads BepInEx's loaded-plugin table, so it only reports plugins the chainloader has already
    /// loaded when the property is read.
    /// </summary>
    public static bool IsLookingGlassInstalled { get => BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey(GUID); }
    
    /// <summary>
    /// Each LookingGlass-facing method is marked NoInlining, so its body is never merged into a
    /// caller. LookingGlass types are then resolved only when that method itself is compiled and
    /// run.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Init()
    {
        // The callbacks wait for catalog availability because the itemIndex and equipmentIndex
        // values used as table slots are only assigned once the catalogs load.
        RoR2.ItemCatalog.availability.CallWhenAvailable(RegisterItemStats);
        RoR2.EquipmentCatalog.availability.CallWhenAvailable(RegisterEquipmentStats);
    }

    /// <summary>
    /// Builds three parallel lists from the lines, so entry i of descriptions, valueTypes and
    /// measurementUnits describes the same row. The values delegate must return its floats in the
    /// same order and count as the lines.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static LookingGlass.ItemStatsNameSpace.ItemStatsDef Create(Line[] lines)
    {
        LookingGlass.ItemStatsNameSpace.ItemStatsDef result = new();
        foreach (Line line in lines)
        {
            result.descriptions.Add(line.description);
            result.valueTypes.Add(line.valueType);
            result.measurementUnits.Add(line.units);
        }
        return result;
    }

    /// <summary>
    /// For stats that depend only on stack count. The delegate receives the count and returns one
    /// value per line.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void AddItem(RoR2.ItemDef item, System.Func<int, System.Collections.Generic.List<float>> values, params Line[] lines)
    {
        LookingGlass.ItemStatsNameSpace.ItemStatsDef def = Create(lines);
        def.calculateValuesFlat = values;
        Register(item, def);
    }

    /// <summary>
    /// For stats that involve a proc roll. Setting hasChance and filling calculateValuesNew passes
    /// luck to the delegate. The proc-chance argument LookingGlass supplies is dropped, so values
    /// depend only on luck and stack count.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void AddChanceItem(RoR2.ItemDef item, System.Func<float, int, System.Collections.Generic.List<float>> values, params Line[] lines)
    {
        LookingGlass.ItemStatsNameSpace.ItemStatsDef def = Create(lines);
        def.hasChance = true;
        def.calculateValuesNew = (luck, stackCount, procChance) => values(luck, stackCount);
        Register(item, def);
    }

    /// <summary>
    /// Equipment has no stack count, so the delegate takes no arguments and the int that
    /// calculateValuesFlat receives is discarded. Unlike items, the entry is written here directly
    /// rather than through Register.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void AddEquipment(RoR2.EquipmentDef equipmentDef, System.Func<System.Collections.Generic.List<float>> values, params Line[] lines)
    {
        // The Unity bool check covers both a null reference (from `instance?.EquipmentDef`) and a
        // destroyed object. EquipmentIndex.None means the def never got a catalog slot, so it has
        // no table index to write to.
        if (!equipmentDef || equipmentDef.equipmentIndex == RoR2.EquipmentIndex.None) return;
        LookingGlass.ItemStatsNameSpace.ItemStatsDef def = Create(lines);
        def.calculateValuesFlat = _ => values();
        // Plain index assignment, so this replaces whatever entry already sat at that equipment
        // index.
        LookingGlass.ItemStatsNameSpace.ItemDefinitions.allEquipmentDefinitions[(int)equipmentDef.equipmentIndex] = def;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Register(RoR2.ItemDef item, LookingGlass.ItemStatsNameSpace.ItemStatsDef def)
    {
        // Same guard as for equipment. A null ItemDef from a missing instance, or an unregistered
        // item, is skipped silently, with no error.
        if (!item || item.itemIndex == RoR2.ItemIndex.None) return;
        // Overwrites any existing definition at this item index.
        LookingGlass.ItemStatsNameSpace.ItemDefinitions.allItemDefinitions[(int)item.itemIndex] = def;
    }

    /// <summary>
    /// Thin alias for SpikestripUtil.StackScaling (initial amount, per-extra-stack amount, stack
    /// count), keeping the readouts on the same scaling helper.
    /// </summary>
    private static float Stack(float initial, float additional, int count) => SpikestripUtil.StackScaling(initial, additional, count);
    /// <summary>
    /// Converts a single-roll chance (a fraction, capped at 1) into the chance of success after
    /// luck rerolls. Positive luck means at least one of luck+1 rolls succeeds. Negative luck means
    /// all of |luck|+1 rolls must succeed. Example with chance 0.1: luck 1 gives 1 - 0.9² = 0.19,
    /// and luck -1 gives 0.1² = 0.01.
    /// </summary>
    private static float ChanceWithLuck(float chance, float luck)
    {
        chance = System.Math.Min(chance, 1f);
        // Fractional luck rounds up. Luck 0.2 counts as 1, and luck -0.5 counts as 0, which leaves
        // the chance unchanged.
        int trueLuck = (int)System.Math.Ceiling(luck);
        if (trueLuck > 0) return 1 - (float)System.Math.Pow(1 - chance, trueLuck + 1);
        if (trueLuck < 0) return (float)System.Math.Pow(chance, -trueLuck + 1);
        return chance;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterItemStats()
    {
        // A single try covers all groups. An exception in one group skips every group after it,
        // but entries already registered stay in place.
        try
        {
            RegisterGrooveItems();
            RegisterGasolines();
            RegisterTalberiaItems();
            RegisterPlasmaItems();
        }
        catch (System.Exception ex)
        {
            // `ex?` cannot be null inside a catch. The message carries the full exception text,
            // including the stack trace.
            Log.Error("Failed to register LookingGlass item stats: " + ex?.ToString());
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterGrooveItems()
    {
        // Example: 3 Bracelets give 0.30. An absent content instance yields a null ItemDef, which
        // Register ignores.
        AddItem(DralaTo.Content.Bracelet.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 0.10f * count }, new Line("Crit Damage per Hit: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        // Both sums are cast to int, which truncates any fractional part of each bonus before it
        // is displayed.
        AddItem(DralaTo.Content.BlueLemurian.instance?.ItemDef, count => new System.Collections.Generic.List<float> { (int)(count * DralaTo.Content.BlueLemurian.damageBonusPerStack + DralaTo.Content.BlueLemurian.damageBonusBase), (int)(count * DralaTo.Content.BlueLemurian.healthBonusPerStack + DralaTo.Content.BlueLemurian.healthBonusBase) }, new Line("Lemurian Bonus Damage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Lemurian Bonus Health: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Healing, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        AddItem(DralaTo.Content.Calendar.instance?.ItemDef, count => new System.Collections.Generic.List<float> { DralaTo.Content.Calendar.bonusPower * count }, new Line("Daily Bonus: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        AddItem(DralaTo.Content.DotProcs.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 0.5f * count }, new Line("DoT Proc Coefficient: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        // The first value stays 4 for every stack count, and only the percent-of-health healing
        // grows, by 0.01 per stack.
        AddItem(DralaTo.Content.HealOnSkillUse.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 4, 0.01f * count }, new Line("Flat Healing: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Healing, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.FlatHealing), new Line("Healing: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Healing, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.PercentHealth));
        AddItem(DralaTo.Content.InfinityCodex.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 0.5f * count }, new Line("Logged Enemy Damage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        AddItem(DralaTo.Content.PainBox.instance?.ItemDef, count => new System.Collections.Generic.List<float> { Stack(40, 10, count) }, new Line("Armor: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Armor, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Number));
        // The per-hit coefficient is scaled by stacks and then multiplied by the hit cap, giving
        // the total a single pile can deal.
        AddItem(DralaTo.Content.PermaSpike.instance?.ItemDef, count => new System.Collections.Generic.List<float> { DralaTo.Content.PermaSpike.maximumHitCount * Stack(DralaTo.Content.PermaSpike.PermaSpikeBehaviourServer.damageCoef, DralaTo.Content.PermaSpike.PermaSpikeBehaviourServer.stackingDamageCoef, count) }, new Line("Max Damage per Pile: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        AddItem(DralaTo.Content.Arson.instance?.ItemDef, count => new System.Collections.Generic.List<float> { Stack(2, 1, count) }, new Line("Gasolines per Stage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Number));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterGasolines()
    {
        // Unlike the other groups, the instance is checked here before use. The lambdas capture it
        // and read its base and stack fields each time LookingGlass evaluates them.
        DralaTo.Content.GasolineFreeze freeze = DralaTo.Content.GasolineFreeze.instance;
        // The proc chance is built as a percent, multiplied by 0.01 into a fraction, and then
        // adjusted for luck. The third value scales the freeze duration from 1.5 with 0.5 per
        // extra stack.
        if (freeze != null) AddChanceItem(freeze.ItemDef, (luck, count) => new System.Collections.Generic.List<float> { ChanceWithLuck(Stack(freeze.ProcChanceBase, freeze.ProcChanceStack, count) * 0.01f, luck), Stack(freeze.RadiusBase, freeze.RadiusStack, count), Stack(1.5f, 0.5f, count) }, new Line("Freeze Chance: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Radius: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Meters), new Line("Freeze Duration: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Seconds));

        DralaTo.Content.GasolinePressure pressure = DralaTo.Content.GasolinePressure.instance;
        if (pressure != null) AddChanceItem(pressure.ItemDef, (luck, count) => new System.Collections.Generic.List<float> { ChanceWithLuck(Stack(pressure.ProcChanceBase, pressure.ProcChanceStack, count) * 0.01f, luck), Stack(pressure.RadiusBase, pressure.RadiusStack, count) }, new Line("Pull Chance: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Radius: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Meters));

        DralaTo.Content.GasolineHeal heal = DralaTo.Content.GasolineHeal.instance;
        // Ally healing is a tenth of a stack-scaled amount that starts at 0.5 and adds 0.25 per
        // stack.
        if (heal != null) AddItem(heal.ItemDef, count => new System.Collections.Generic.List<float> { Stack(heal.RadiusBase, heal.RadiusStack, count), 0.1f * Stack(0.5f, 0.25f, count) }, new Line("Radius: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Meters), new Line("Ally Healing: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Healing, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.PercentHealth));

        DralaTo.Content.GasolineGup gup = DralaTo.Content.GasolineGup.instance;
        // Slow duration starts at 3 and adds 1.5 per extra stack.
        if (gup != null) AddItem(gup.ItemDef, count => new System.Collections.Generic.List<float> { Stack(gup.RadiusBase, gup.RadiusStack, count), Stack(3, 1.5f, count) }, new Line("Radius: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Meters), new Line("Slow Duration: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Seconds));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterTalberiaItems()
    {
        // Example: 4 stacks give 20 armor per enemy.
        AddItem(GarviRio.Wool.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 5 * count }, new Line("Armor per Enemy: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Armor, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Number));
        // Both lines share the same stack cap (5 plus 3 per extra stack). The bleed chance is that
        // cap times 0.05.
        AddItem(GarviRio.BloodyMask.instance?.ItemDef, count => new System.Collections.Generic.List<float> { SpikestripUtil.StackScaling(5, 3, count), 0.05f * SpikestripUtil.StackScaling(5, 3, count) }, new Line("Max Buff Stacks: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Number), new Line("Max Bleed Chance: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        // Both values shrink with stacks because of the count - 1 exponent. One stack gives the
        // full values. Two stacks give 0.9 × Shield and 75 × 0.85 = 63.75.
        AddItem(GarviRio.ObligiatoryReference.instance?.ItemDef, count => new System.Collections.Generic.List<float> { GarviRio.ObligiatoryReference.Shield * UnityEngine.Mathf.Pow(0.9f, count - 1), 75 * UnityEngine.Mathf.Pow(0.85f, count - 1) }, new Line("Health to Shield: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Health, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Damage per Recharge: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        // Neither value depends on stack count. The count is 10 at every count, and the chance is
        // a flat 0.10 adjusted only by luck.
        AddChanceItem(GarviRio.Voiditem.instance?.ItemDef, (luck, count) => new System.Collections.Generic.List<float> { 10, ChanceWithLuck(0.10f, luck) }, new Line("Debuffs Prevented: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Other, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Number), new Line("Blessing Chance: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Other, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
        // Example: 2 stacks give 0.06 to all stats.
        AddItem(GarviRio.BLESSING.instance?.ItemDef, count => new System.Collections.Generic.List<float> { 0.03f * count }, new Line("All Stats: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Other, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterPlasmaItems()
        => AddItem(TalneLin.Content.Items.SunSword.instance?.ItemDef, count => new System.Collections.Generic.List<float> { TalneLin.Misc.SunSwordOrb.sunSwordDamageMult, 0.5f * count, 7 }, new Line("Sun Strike Damage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Marked Burn Damage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage), new Line("Cooldown: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Seconds));

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RegisterEquipmentStats()
    {
        // This has its own try, separate from the item registration, so a failure in one callback
        // does not block the other.
        try
        {
            AddEquipment(DralaTo.Content.DoubleItemsEquip.instance?.EquipmentDef, () => new System.Collections.Generic.List<float> { DralaTo.Content.DoubleItemsEquip.buffDuration }, new Line("Duration: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Seconds));
            AddEquipment(DralaTo.Content.MultiTargetEquip.instance?.EquipmentDef, () => new System.Collections.Generic.List<float> { DralaTo.Content.MultiTargetEquip.damageCoef }, new Line("Damage per Target: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Percentage));
            // Both values are constants: 4 seconds of freeze and 0.10 damage as a fraction of
            // health.
            AddEquipment(TalneLin.Content.Equipment.ImpulseFrostShield.instance?.EquipmentDef, () => new System.Collections.Generic.List<float> { 4, 0.10f }, new Line("Freeze Duration: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Utility, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.Seconds), new Line("Damage: ", LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType.Damage, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits.PercentHealth));
        }
        catch (System.Exception ex)
        {
            Log.Error("Failed to register LookingGlass equipment stats: " + ex?.ToString());
        }
    }

    /// <summary>
    /// One display row. The primary constructor parameters feed same-named public fields, which
    /// Create copies into LookingGlass's parallel lists.
    /// </summary>
    private struct Line(string description, LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType valueType, LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits units)
    {
        public string description = description;
        public LookingGlass.ItemStatsNameSpace.ItemStatsDef.ValueType valueType = valueType;
        public LookingGlass.ItemStatsNameSpace.ItemStatsDef.MeasurementUnits units = units;
    }
}
