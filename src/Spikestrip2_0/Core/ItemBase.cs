/*
 * Builds and registers an ItemDef from the abstract text, tier and model properties. It also
 * registers the language text, any corruption links and the display rules. For items with a
 * behaviour type, it keeps a per-body behaviour component in step with the item count. Init fills
 * idrs through PopulateItemDisplayRules, creates the ItemDef and, if ItemBehaviour is set,
 * registers the item with ItemBehaviourUpdater. That updater hooks
 * CharacterBody.OnInventoryChanged once for all items. After each inventory change it calls every
 * registered item, which adds, updates or removes its component to match the effective count.
 */
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace Spikestrip2_0.Core
{
    public abstract class ItemBase<T> : ContentBase<T>, ItemBehaviourUpdater.IItem where T : ItemBase<T>
    {
        public ItemDef ItemDef;
        /// <summary>
        /// Starts empty, so Init always hands a non-null dictionary to PopulateItemDisplayRules.
        /// </summary>
        public ItemDisplayRuleDict idrs = new ItemDisplayRuleDict(Array.Empty<ItemDisplayRule>());
        public GameObject ItemPickupModel, ItemDisplayModel;

        public abstract string ItemName { get; }
        public abstract string ItemToken { get; }
        public abstract string ItemPickup { get; }
        public abstract string ItemDescription { get; }
        public abstract string ItemLore { get; }
        public abstract ItemTier Tier { get; }
        public abstract Sprite ItemIconSprite { get; }
        public override string ConfigName => ItemName;
        public override string ConfigSection => "Items";

        /// <summary>
        /// Override this to use a custom <see cref="ItemTierDef"/> instead of the <see cref="Tier"/> enum. The enum must be set to <see cref="ItemTier.AssignedAtRuntime"/>.
        /// </summary>
        public virtual ItemTierDef OverrideTierDef => null;
        /// <summary>
        /// Override and return false to have your item not be able to be scrapped/cleansed
        /// </summary>
        public virtual bool CanRemove => true;
        /// <summary>
        /// Override and return true to have your item not be dropped as a pickup-able item
        /// </summary>
        public virtual bool Hidden => false;
        /// <summary>
        /// Override this to use specific itemdefs as items that this item corrupts when it is picked up.
        /// </summary>
        public virtual ItemDef[] ItemsToCorrupt => Array.Empty<ItemDef>();
        /// <summary>
        /// Override this to gate the item behind an unlockable def.
        /// </summary>
        public virtual UnlockableDef UnlockableDef => null;
        /// <summary>
        /// Override this to assign tags to your item.
        /// </summary>
        public virtual ItemTag[] ItemTags => Array.Empty<ItemTag>();
        /// <summary>
        /// Override this with a type that inherits from <see cref="CharacterBody.ItemBehavior"/> to add custom behavior to your item.
        /// </summary>
        public virtual System.Type ItemBehaviour => null;
        /// <summary>
        /// Override this to only apply item behavior on the server.
        /// </summary>
        public virtual bool ServerOnlyBehaviour => false;

        public abstract void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict);

        /// <summary>
        /// AddItemBehavior tells behaviours deriving from this class about stack changes; plain
        /// ItemBehavior subclasses only see their stack field change.
        /// </summary>
        public class EnhancedItemBehaviour : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Invoked whenever the stack of this behaviour is modified.
            /// </summary>
            /// <param name="increase">Bool defining if the stack increases or not.</param>
            public virtual void OnStackChanged(bool increase)
            {
            }
        }

        /// <summary>
        /// Required for basic item functionality
        /// </summary>
        public abstract void AssignItemModels();
        /// <summary>
        /// Populates the ItemDef, adds the item to the itemAPI, adds item behavior, and assigns language tokens.
        /// </summary>
        public override void Init()
        {
            // Models are assigned first because ItemPickupModel is copied into the ItemDef below.
            AssignItemModels();
            PopulateItemDisplayRules(this.idrs);

            ItemDef = ScriptableObject.CreateInstance<ItemDef>();
            // All tokens share one prefix. ItemToken "FOO" gives the name ITEM_FOO and the tokens
            // ITEM_FOO_NAME, ITEM_FOO_PICKUP and so on, and the same tokens are keyed in
            // LanguageAPI below.
            ItemDef.name = "ITEM_" + ItemToken;
            ItemDef.nameToken = "ITEM_" + ItemToken + "_NAME";
            ItemDef.pickupToken = "ITEM_" + ItemToken + "_PICKUP";
            ItemDef.descriptionToken = "ITEM_" + ItemToken + "_DESCRIPTION";
            ItemDef.loreToken = "ITEM_" + ItemToken + "_LORE";
            ItemDef.pickupIconSprite = ItemIconSprite;
            ItemDef.pickupModelPrefab = ItemPickupModel;
            ItemDef.canRemove = CanRemove;
            ItemDef.hidden = Hidden;
            ItemDef.tags = ItemTags;

            // This uses Unity's object truth test. With no override, the Tier enum is used; the
            // override path leaves deprecatedTier unset.
            if (OverrideTierDef)
            {
                ItemDef._itemTierDef = OverrideTierDef;
            }
            else
            {
                ItemDef.deprecatedTier = Tier;
            }
            
            ItemDef.unlockableDef = UnlockableDef;
            ItemDef.requiredExpansion = RequiredExpansionHolder;

            ItemAPI.Add(new CustomItem(ItemDef, idrs));

            LanguageAPI.Add(ItemDef.nameToken, ItemName);
            LanguageAPI.Add(ItemDef.pickupToken, ItemPickup);
            LanguageAPI.Add(ItemDef.descriptionToken, ItemDescription);

            // Lore is optional; a null or empty string leaves the lore token without text.
            if (!string.IsNullOrEmpty(ItemLore))
            {
                LanguageAPI.Add(ItemDef.loreToken, ItemLore);
            }

            if (ItemsToCorrupt.Length > 0)
            {
                var corruptionProvider = ScriptableObject.CreateInstance<ItemRelationshipProvider>();
                corruptionProvider.name = ItemDef.name + "_CORRUPTS";
                // Each pair names the item to be replaced first and this item second. With two
                // entries in ItemsToCorrupt, the provider holds two pairs that both point at this
                // ItemDef.
                corruptionProvider.relationshipType = LegacyResourcesAPI.Load<ItemRelationshipType>("ItemRelationships/ContagiousItem");
                corruptionProvider.relationships = new ItemDef.Pair[ItemsToCorrupt.Length];

                for (int i = 0; i < ItemsToCorrupt.Length; i++)
                {
                    corruptionProvider.relationships[i] = new ItemDef.Pair
                    {
                        itemDef1 = ItemsToCorrupt[i],
                        itemDef2 = ItemDef
                    };
                }

                ContentAddition.AddItemRelationshipProvider(corruptionProvider);
            }

            if (ItemBehaviour != null)
            {
                // Only items with a behaviour type are registered, so AddItemBehavior never runs
                // with a null ItemBehaviour.
                ItemBehaviourUpdater.Register(this);
            }
        }

        /// <summary>
        /// Adds item behavior to a character body, assigning a stack count. Resets the stack and destroys the behavior if the count is zero.
        /// </summary>
        /// <param name="characterBody">The character body to add/remove item behavior from.</param>
        public void AddItemBehavior(CharacterBody characterBody)
        {
            // The effective count is compared with the component's stored stack to decide whether
            // to add, update or remove the component.
            var itemCount = characterBody.inventory.GetItemCountEffective(ItemDef);

            var component = characterBody.GetComponent(ItemBehaviour) as CharacterBody.ItemBehavior;

            if (itemCount > 0)
            {
                if (!component)
                {
                    component = characterBody.gameObject.AddComponent(ItemBehaviour) as CharacterBody.ItemBehavior;
                    component.body = characterBody;
                    component.enabled = true;
                }

                var stack = component.stack;
                // The old stack is kept so the change can be reported. A new component's stack
                // starts at 0, so a count of 3 gives OnStackChanged(true). A drop from 3 to 2
                // gives OnStackChanged(false), and an unchanged count calls nothing.
                component.stack = itemCount;

                if (component is EnhancedItemBehaviour enhancedItemBehaviour && stack != itemCount)
                {
                    enhancedItemBehaviour.OnStackChanged(itemCount > stack);
                }
            }
            else if (component)
            {
                // The stack is zeroed and the change reported before Destroy, because Unity
                // removes the component only at the end of the frame.
                component.stack = 0;

                (component as EnhancedItemBehaviour)?.OnStackChanged(false);

                UnityEngine.Object.Destroy(component);
            }
        }

        void ItemBehaviourUpdater.IItem.UpdateBehaviour(CharacterBody body)
        {
            // On a client with ServerOnlyBehaviour set, no component is added or removed.
            if (NetworkServer.active || !ServerOnlyBehaviour)
            {
                AddItemBehavior(body);
            }
        }
    }

    public static class ItemBehaviourUpdater
    {
        private static readonly List<IItem> items = new List<IItem>();

        internal static void Register(IItem item)
        {
            // The hook is added only when the first item registers, so it is installed once
            // however many items register.
            if (items.Count == 0) On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;

            items.Add(item);
        }

        private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
        {
            // orig runs first, so the inventory change is fully applied before any behaviour is
            // added or removed.
            orig(self);

            // Every registered item is called on every inventory change, in registration order,
            // even when the change did not involve that item.
            foreach (var item in items)
            {
                item.UpdateBehaviour(self);
            }
        }


        public interface IItem
        {
            void UpdateBehaviour(CharacterBody body);
        }
    }
}
