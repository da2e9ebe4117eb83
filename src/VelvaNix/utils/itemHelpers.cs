/*
 * Adds shield during a stat recalculation, as a percentage of health that grows with item count.
 */
using MonoMod.Cil;
using RoR2;
using R2API;


namespace VelvaNix.utils
{
    class ItemHelpers
    {
        
        public static void AddMaxShieldHelper(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args, int inventoryCount, float baseStackHPPercent, float addStackHPPercent)
        {
            if (inventoryCount > 0)
            {
                // With ShieldOnly, a total is rebuilt from raw stats: base health plus level
                // growth, plus 40 per Knurl and the infusion bonus. That sum is multiplied by 1
                // plus 0.1 per BoostHp, Pearl and ShinyPearl, divided by CutHp plus 1, and
                // multiplied by 10 with InvadingDoppelganger.
                if (sender.inventory.GetItemCountEffective(RoR2Content.Items.ShieldOnly) > 0)
                {
                    float healthMultiplier = 1f + sender.inventory.GetItemCountEffective(RoR2Content.Items.BoostHp) * 0.1f + (sender.inventory.GetItemCountEffective(RoR2Content.Items.Pearl) + sender.inventory.GetItemCountEffective(RoR2Content.Items.ShinyPearl)) * 0.1f;
                    float shieldTotal = (sender.baseMaxHealth + sender.levelMaxHealth * (sender.level - 1f) + sender.inventory.GetItemCountEffective(RoR2Content.Items.Knurl) * 40f + (sender.inventory.GetItemCountEffective(RoR2Content.Items.Infusion) <= 0 ? 0u : sender.inventory.infusionBonus)) * healthMultiplier / (sender.inventory.GetItemCountEffective(RoR2Content.Items.CutHp) + 1) * (sender.inventory.GetItemCountEffective(RoR2Content.Items.InvadingDoppelganger) > 0 ? 10 : 1);

                    // The first stack gives the base percent and each further stack the add
                    // percent. Example: a total of 200, base 0.1, add 0.05 and 3 stacks gives 20 +
                    // 20 = 40.
                    args.baseShieldAdd += ((shieldTotal * baseStackHPPercent) + (shieldTotal * addStackHPPercent * (inventoryCount - 1)));
                }
                else
                {
                    args.baseShieldAdd += ((sender.maxHealth * baseStackHPPercent) + (sender.maxHealth * addStackHPPercent * (inventoryCount - 1)));
                }
            }
        }
        
    }
}
