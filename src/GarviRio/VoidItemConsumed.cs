/*
 * Defines the tierless item that replaces an Abyssal Cartridge after its tenth prevented debuff.
 * It has no behaviour, model or display rules of its own and only marks the spent state, so it is
 * registered as depending on the cartridge item type.
 */
using R2API;
using RoR2;
using Spikestrip2_0.Core;
using UnityEngine.Networking;
using UnityEngine;
using R2API.Networking.Interfaces;

namespace GarviRio
{
    class VoidItemConsumed : ItemBase<VoidItemConsumed>
    {
        public override string ItemName => "Spent Cartridge";
        /// <summary>
        /// Voiditem's behaviour is what gives this item, so that type is named as the dependency.
        /// </summary>
        public override System.Type DependsOn => typeof(Voiditem);
        public override string ItemToken => "CARTRIDGECONSUMED";
        public override string ItemPickup => "He wanted to be an artist...";
        public override string ItemDescription => "He wanted to be an artist...";
        public override string ItemLore => null;
        public override ItemTier Tier => ItemTier.NoTier;
        public override ItemTag[] ItemTags => new[] { ItemTag.BrotherBlacklist, ItemTag.Cleansable };

        public override Sprite ItemIconSprite => SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("CartridgeConsumed.png");
        public override bool CanRemove => false;


        public void GenerateMethod()
        {
        }

        public override void AssignItemModels()
        {
        }

        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
        }
    }
}
