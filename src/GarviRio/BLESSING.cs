/*
 * Gives a void tier-1 item that raises several of a body's stats by 3% per stack and keeps its
 * logbook entry from being selected. Init hooks stat recalculation and the logbook's item-entry
 * check. The stat hook reads the body's effective item count and adds to the stat coefficients.
 */
using Spikestrip2_0.Core;
using R2API;
using RoR2;
using System;
using UnityEngine;
using On.RoR2.UI.LogBook;

namespace GarviRio
{
    class BLESSING : ItemBase<BLESSING>
    {
        public override string ItemName => "Blessing";

        public override string ItemToken => "BLESSING_NAME";

        public override string ItemPickup => "Stare into the abyss for long enough, and soon it starts to stare back...";
        public override string ItemDescription => "Stare into the abyss for long enough, and soon it starts to stare back...";
        public override string ItemLore => null;

        public override System.Type DependsOn => typeof(Voiditem);

        public override ItemTier Tier => ItemTier.VoidTier1;

        public override Sprite ItemIconSprite => SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("texBlessingIcon.png");

        public override bool CanRemove => false;

        public override void Init()
        {
            base.Init();
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            LogBookController.CanSelectItemEntry += LogBookController_CanSelectItemEntry;
        }

        private bool LogBookController_CanSelectItemEntry(LogBookController.orig_CanSelectItemEntry orig, ItemDef itemDef, System.Collections.Generic.Dictionary<RoR2.ExpansionManagement.ExpansionDef, bool> expansionAvailability)
        {
            // The && makes this return false for this item's def without calling orig. Every other
            // item gets orig's answer unchanged.
            return itemDef != ItemDef && orig(itemDef, expansionAvailability);
        }

        internal void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // A body with no inventory counts as zero stacks and gets no bonus.
            int count = sender.inventory ? sender.inventory.GetItemCountEffective(ItemDef) : 0;
            if (count > 0)
            {
                // With 2 stacks m is 0.06. That gives +6% health, move speed, damage and attack
                // speed, +6 crit chance (m * 100), and regen of 0.06 times the body's level.
                float m = 0.03f * count;
                args.healthMultAdd += m;
                args.moveSpeedMultAdd += m;
                args.damageMultAdd += m;
                args.attackSpeedMultAdd += m;
                args.critAdd += m * 100;
                args.baseRegenAdd += m * sender.level;
                // The bonus is m times the armor the body has at its current level from base plus
                // per-level growth. At level 1 this is just baseArmor * m.
                args.armorAdd += (sender.baseArmor + (sender.level - 1f) * (sender.levelArmor)) * m;
            }
        }

        public override void AssignItemModels() { }

        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict) { }
    }
}
