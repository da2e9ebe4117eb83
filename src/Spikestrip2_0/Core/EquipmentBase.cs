/*
 * Builds and registers an EquipmentDef from the abstract text, icon and model properties, with its
 * language text and display rules, in the same way ItemBase does for items. Using the equipment
 * runs OnActivationServer: the game's equipment action is hooked once per equipment and passes every
 * other equipment on. For equipment with a behaviour type, every body holding the equipment carries
 * one component of that type, on clients too, added and removed through ItemBehaviourUpdater as the
 * held equipment changes.
 */
using R2API;
using RoR2;
using System;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public abstract class EquipmentBase<T> : ContentBase<T>, ItemBehaviourUpdater.IItem where T : EquipmentBase<T>
    {
        public EquipmentDef EquipmentDef;
        public GameObject EquipmentPickupModel, EquipmentDisplayModel;

        public abstract string EquipmentName { get; }
        public abstract string EquipmentToken { get; }
        public abstract string EquipmentPickup { get; }
        public abstract string EquipmentDescription { get; }
        public abstract string EquipmentLore { get; }
        public abstract Sprite EquipmentIcon { get; }
        public override string ConfigName => EquipmentName;
        public override string ConfigSection => "Equipment";

        /// <summary>
        /// Seconds before a used charge comes back.
        /// </summary>
        public virtual float Cooldown => 60f;
        /// <summary>
        /// Override with a component type (for example a subclass of <see cref="EquipmentTargetBase"/>) that every body holding the equipment carries.
        /// </summary>
        public virtual Type EquipmentBehaviour => null;
        /// <summary>
        /// Override and return false to keep effects that use random equipment from using this one.
        /// </summary>
        public virtual bool CanBeRandomlyTriggered => true;

        /// <summary>
        /// Assigns the models and anything else Init reads; it runs first in Init.
        /// </summary>
        public abstract void AssignEquipmentValues();
        public abstract void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict);
        /// <summary>
        /// Runs on the server when the equipment is used; returning true spends the charge.
        /// </summary>
        public abstract bool OnActivationServer(EquipmentSlot equipmentSlot);

        /// <summary>
        /// Populates the EquipmentDef, adds it to the ItemAPI with its display rules, assigns language tokens and hooks the equipment's use.
        /// </summary>
        public override void Init()
        {
            AssignEquipmentValues();
            var idrs = new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>());
            PopulateItemDisplayRules(idrs);

            // EquipmentToken "FOO" gives the name EQUIPMENT_FOO and the tokens EQUIPMENT_FOO_NAME,
            // EQUIPMENT_FOO_PICKUP and so on.
            EquipmentDef = ScriptableObject.CreateInstance<EquipmentDef>();
            EquipmentDef.name = "EQUIPMENT_" + EquipmentToken;
            EquipmentDef.nameToken = "EQUIPMENT_" + EquipmentToken + "_NAME";
            EquipmentDef.pickupToken = "EQUIPMENT_" + EquipmentToken + "_PICKUP";
            EquipmentDef.descriptionToken = "EQUIPMENT_" + EquipmentToken + "_DESCRIPTION";
            EquipmentDef.loreToken = "EQUIPMENT_" + EquipmentToken + "_LORE";
            EquipmentDef.pickupIconSprite = EquipmentIcon;
            EquipmentDef.pickupModelPrefab = EquipmentPickupModel;
            EquipmentDef.cooldown = Cooldown;
            EquipmentDef.canBeRandomlyTriggered = CanBeRandomlyTriggered;
            EquipmentDef.requiredExpansion = RequiredExpansionHolder;

            ItemAPI.Add(new CustomEquipment(EquipmentDef, idrs));

            LanguageAPI.Add(EquipmentDef.nameToken, EquipmentName);
            LanguageAPI.Add(EquipmentDef.pickupToken, EquipmentPickup);
            LanguageAPI.Add(EquipmentDef.descriptionToken, EquipmentDescription);

            // Lore is optional; a null or empty string leaves the lore token without text.
            if (!string.IsNullOrEmpty(EquipmentLore))
            {
                LanguageAPI.Add(EquipmentDef.loreToken, EquipmentLore);
            }

            On.RoR2.EquipmentSlot.PerformEquipmentAction += EquipmentSlot_PerformEquipmentAction;

            if (EquipmentBehaviour != null)
            {
                ItemBehaviourUpdater.Register(this);
            }
        }

        private bool EquipmentSlot_PerformEquipmentAction(On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig, EquipmentSlot self, EquipmentDef equipmentDef)
        {
            // Only this equipment's uses are taken; every other equipment keeps its own action.
            return equipmentDef == EquipmentDef ? OnActivationServer(self) : orig(self, equipmentDef);
        }

        void ItemBehaviourUpdater.IItem.UpdateBehaviour(CharacterBody body)
        {
            // Runs on every peer, so clients get the component too. Destroy takes effect at the end
            // of the frame, so a component being dropped can still be used until then.
            var component = body.GetComponent(EquipmentBehaviour);
            bool holds = body.inventory && body.inventory.currentEquipmentIndex == EquipmentDef.equipmentIndex;

            if (holds && !component)
            {
                body.gameObject.AddComponent(EquipmentBehaviour);
            }
            else if (!holds && component)
            {
                UnityEngine.Object.Destroy(component);
            }
        }
    }
}
