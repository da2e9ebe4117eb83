// Stand-in for the game's items: ItemDef, tiers and tags, the item catalog, relationships (void
// corruption), inventories with their change events, pickups and pickup notices, and the game's own
// items the plug-in reads (blank assets under their legacy keys).
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier, VoidTier1 }

    public enum ItemTag { Any, Damage, Healing, Utility, OnKillEffect, BrotherBlacklist, Cleansable }

    public class ItemTierDef : ScriptableObject
    {
        public ItemTier tier;
    }

    public class ItemDef : ScriptableObject
    {
        [Serializable]
        public struct Pair
        {
            public ItemDef itemDef1, itemDef2;
        }

        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public bool canRemove = true, hidden;
        public ItemTag[] tags = Array.Empty<ItemTag>();
        public ItemTier deprecatedTier;
        public ItemTierDef _itemTierDef;
        public UnlockableDef unlockableDef;
        public ExpansionDef requiredExpansion;
        [NonSerialized] public ItemIndex itemIndex = ItemIndex.None;

        public ItemTier tier
        {
            get => _itemTierDef ? _itemTierDef.tier : deprecatedTier;
            set => deprecatedTier = value;
        }
    }

    public static class ItemCatalog
    {
        static ItemDef[] itemDefs = Array.Empty<ItemDef>();
        public static int itemCount => itemDefs.Length;
        public static HG.ReadOnlyArray<ItemDef> allItemDefs => itemDefs;

        internal static void Init(IEnumerable<ItemDef> defs)
        {
            itemDefs = defs.Distinct().ToArray();
            for (int i = 0; i < itemDefs.Length; i++) itemDefs[i].itemIndex = (ItemIndex)i;
        }

        public static ItemDef GetItemDef(ItemIndex index) => index >= 0 && (int)index < itemDefs.Length ? itemDefs[(int)index] : null;
    }

    public class ItemRelationshipType : ScriptableObject { }

    public class ItemRelationshipProvider : ScriptableObject
    {
        public ItemRelationshipType relationshipType;
        public ItemDef.Pair[] relationships = Array.Empty<ItemDef.Pair>();
    }

    public static class ItemRelationshipTypes
    {
        public static ItemRelationshipType ContagiousItem => LegacyResourcesAPI.Load<ItemRelationshipType>("ItemRelationships/ContagiousItem");
    }

    /// <summary>The game's void corruption: an item held together with the void item that corrupts it turns into that void item.</summary>
    public static class ContagiousItemManager
    {
        internal static ItemRelationshipProvider[] providers = Array.Empty<ItemRelationshipProvider>();

        internal static void Corrupt(Inventory inventory)
        {
            foreach (var pair in providers.Where(p => p.relationshipType == ItemRelationshipTypes.ContagiousItem).SelectMany(p => p.relationships))
            {
                int count = inventory.GetItemCountPermanent(pair.itemDef1);
                if (count > 0 && inventory.GetItemCountPermanent(pair.itemDef2) > 0)
                {
                    inventory.RemoveItemPermanent(pair.itemDef1, count);
                    inventory.GiveItemPermanent(pair.itemDef2, count);
                    var master = inventory.GetComponent<CharacterMaster>();
                    if (master) CharacterMasterNotificationQueue.PushItemTransformNotification(master, pair.itemDef1.itemIndex, pair.itemDef2.itemIndex, CharacterMasterNotificationQueue.TransformationType.ContagiousVoid);
                }
            }
        }
    }

    public class Inventory : NetworkBehaviour
    {
        int[] itemStacks = Array.Empty<int>();
        public EquipmentIndex currentEquipmentIndex { get; private set; } = EquipmentIndex.None;
        public uint infusionBonus;
        public event Action onInventoryChanged;

        int Count(ItemIndex index) => index >= 0 && (int)index < itemStacks.Length ? itemStacks[(int)index] : 0;

        public int GetItemCountPermanent(ItemDef def) => def ? Count(def.itemIndex) : 0;
        public int GetItemCountEffective(ItemDef def) => def ? Count(def.itemIndex) : 0;
        public int GetTotalItemCount() => itemStacks.Sum();

        public void GiveItemPermanent(ItemDef def, int count = 1) => GiveItemPermanent(def ? def.itemIndex : ItemIndex.None, count);
        public void GiveItemPermanent(ItemIndex index, int count = 1)
        {
            if (index < 0 || count <= 0) return;
            if (itemStacks.Length <= (int)index) Array.Resize(ref itemStacks, ItemCatalog.itemCount);
            itemStacks[(int)index] += count;
            ContagiousItemManager.Corrupt(this);
            onInventoryChanged?.Invoke();
        }

        public void RemoveItemPermanent(ItemDef def, int count = 1) => RemoveItemPermanent(def ? def.itemIndex : ItemIndex.None, count);
        public void RemoveItemPermanent(ItemIndex index, int count = 1)
        {
            if (Count(index) <= 0 || count <= 0) return;
            itemStacks[(int)index] = Math.Max(0, itemStacks[(int)index] - count);
            onInventoryChanged?.Invoke();
        }

        public void SetEquipmentIndex(EquipmentIndex index)
        {
            if (currentEquipmentIndex == index) return;
            currentEquipmentIndex = index;
            onInventoryChanged?.Invoke();
        }
    }

    public enum EquipmentIndex { None = -1 }

    public struct PickupIndex : IEquatable<PickupIndex>
    {
        public static readonly PickupIndex none = new PickupIndex(-1);
        public readonly int value;
        public PickupIndex(int value) { this.value = value; }
        public bool isValid => value >= 0;
        public bool Equals(PickupIndex other) => value == other.value;
        public override bool Equals(object obj) => obj is PickupIndex other && Equals(other);
        public override int GetHashCode() => value;
        public static bool operator ==(PickupIndex a, PickupIndex b) => a.value == b.value;
        public static bool operator !=(PickupIndex a, PickupIndex b) => a.value != b.value;
    }

    public class PickupDef
    {
        public string internalName;
        public PickupIndex pickupIndex;
        public ItemIndex itemIndex = ItemIndex.None;
        public EquipmentIndex equipmentIndex = EquipmentIndex.None;
        public ItemTier itemTier = ItemTier.NoTier;
    }

    public struct UniquePickup
    {
        public PickupIndex pickupIndex;
    }

    /// <summary>Pickups: one per item, one per equipment, and the lunar coin ("LunarCoin.Coin0").</summary>
    public static class PickupCatalog
    {
        static readonly List<PickupDef> pickups = new List<PickupDef>();

        internal static void Init()
        {
            pickups.Clear();
            foreach (var item in ItemCatalog.allItemDefs)
                Add(new PickupDef { internalName = "ItemIndex." + item.name, itemIndex = item.itemIndex, itemTier = item.tier });
            foreach (var equipment in EquipmentCatalog.equipmentDefs)
                Add(new PickupDef { internalName = "EquipmentIndex." + equipment.name, equipmentIndex = equipment.equipmentIndex });
            Add(new PickupDef { internalName = "LunarCoin.Coin0" });
        }

        static void Add(PickupDef def)
        {
            def.pickupIndex = new PickupIndex(pickups.Count);
            pickups.Add(def);
        }

        public static PickupDef GetPickupDef(PickupIndex index) => index.value >= 0 && index.value < pickups.Count ? pickups[index.value] : null;
        public static PickupIndex FindPickupIndex(string name) => pickups.FirstOrDefault(p => p.internalName == name)?.pickupIndex ?? PickupIndex.none;
        public static PickupIndex FindPickupIndex(ItemIndex index) => pickups.FirstOrDefault(p => p.itemIndex == index && index != ItemIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static PickupIndex FindPickupIndex(EquipmentIndex index) => pickups.FirstOrDefault(p => p.equipmentIndex == index && index != EquipmentIndex.None)?.pickupIndex ?? PickupIndex.none;
        public static IEnumerable<PickupDef> allPickups => pickups;
    }

    public partial class GenericPickupController : MonoBehaviour
    {
        /// <summary>
        /// This stub only appends a plain "PICKUP:" line to Chat.log, made of the master's object
        /// name and the pickup's internal name, where the game sends a formatted pickup chat
        /// message naming the item.
        /// </summary>
        public static void SendPickupMessage(CharacterMaster master, UniquePickup pickup) =>
            Chat.AddMessage($"PICKUP:{master.name}:{PickupCatalog.GetPickupDef(pickup.pickupIndex)?.internalName}");
    }

    public static class Chat
    {
        public static readonly List<string> log = new List<string>();
        public static void AddMessage(string message) => log.Add(message);
    }

    /// <summary>The notices shown to a player: item pickups and item transformations.</summary>
    public class CharacterMasterNotificationQueue : MonoBehaviour
    {
        public enum TransformationType { Default, ContagiousVoid }

        public struct NotificationInfo
        {
            public ItemIndex oldIndex, newIndex;
            public TransformationType transformationType;
        }

        public readonly List<NotificationInfo> notifications = new List<NotificationInfo>();

        public static void PushItemTransformNotification(CharacterMaster master, ItemIndex oldIndex, ItemIndex newIndex, TransformationType transformationType)
        {
            var queue = master.gameObject.FindComponent<CharacterMasterNotificationQueue>() ?? master.gameObject.AddComponent<CharacterMasterNotificationQueue>();
            queue.notifications.Add(new NotificationInfo { oldIndex = oldIndex, newIndex = newIndex, transformationType = transformationType });
        }
    }

    public static partial class RoR2Content
    {
        public static class Items
        {
            public static readonly ItemDef Medkit = Def("Medkit", ItemTier.Tier1);
            public static readonly ItemDef IgniteOnKill = Def("IgniteOnKill", ItemTier.Tier1);
            public static readonly ItemDef Infusion = Def("Infusion", ItemTier.Tier2);
            public static readonly ItemDef Behemoth = Def("Behemoth", ItemTier.Tier3);
            public static readonly ItemDef ExtraLife = Def("ExtraLife", ItemTier.Tier3);
            public static readonly ItemDef Knurl = Def("Knurl", ItemTier.Boss);
            public static readonly ItemDef Pearl = Def("Pearl", ItemTier.Boss);
            public static readonly ItemDef ShinyPearl = Def("ShinyPearl", ItemTier.Boss);
            public static readonly ItemDef ShieldOnly = Def("ShieldOnly", ItemTier.Lunar);
            public static readonly ItemDef BoostHp = Def("BoostHp", ItemTier.NoTier);
            public static readonly ItemDef BoostDamage = Def("BoostDamage", ItemTier.NoTier);
            public static readonly ItemDef CutHp = Def("CutHp", ItemTier.NoTier);
            public static readonly ItemDef InvadingDoppelganger = Def("InvadingDoppelganger", ItemTier.NoTier);

            static ItemDef Def(string name, ItemTier tier)
            {
                var def = LegacyResourcesAPI.Load<ItemDef>("ItemDefs/" + name);
                def.tier = tier;
                def.nameToken = "ITEM_" + name.ToUpperInvariant() + "_NAME";
                return def;
            }

            internal static ItemDef[] all => new[] { Medkit, IgniteOnKill, Infusion, Behemoth, ExtraLife, Knurl, Pearl, ShinyPearl, ShieldOnly, BoostHp, BoostDamage, CutHp, InvadingDoppelganger };
        }
    }

    public static class LegacyResourcesAPI
    {
        /// <summary>
        /// This stub loads straight through Unity's Resources.Load with the legacy path, where the
        /// game maps the legacy path to an Addressables asset.
        /// </summary>
        public static T Load<T>(string path) where T : UnityEngine.Object => Resources.Load<T>(path);
    }
}

namespace RoR2.UI.LogBook
{
    using System.Collections.Generic;
    using RoR2.ExpansionManagement;

    public class LogBookController : UnityEngine.MonoBehaviour
    {
        /// <summary>An item has a logbook entry when it is in a tier and its expansion is available.</summary>
        public static bool CanSelectItemEntry(ItemDef itemDef, Dictionary<ExpansionDef, bool> expansionAvailability) =>
            global::On.RoR2.UI.LogBook.LogBookController.canSelectItemEntry.Chain<global::On.RoR2.UI.LogBook.LogBookController.orig_CanSelectItemEntry>(
                (def, availability) => def && def.tier != ItemTier.NoTier && !def.hidden
                    && (!def.requiredExpansion || !availability.TryGetValue(def.requiredExpansion, out var on) || on),
                (hook, orig) => (def, availability) => hook(orig, def, availability))(itemDef, expansionAvailability);
    }
}
