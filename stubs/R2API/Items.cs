// Stand-in for R2API's ItemAPI, PrefabAPI and RecalculateStatsAPI: custom items with their display
// rules, prefab clones that stay out of the live game (optionally network-registered), and the stat
// hook whose arguments CharacterBody.RecalculateStats applies as R2API documents them.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public class ItemDisplayRuleDict
    {
        public readonly Dictionary<string, ItemDisplayRule[]> Dictionary = new Dictionary<string, ItemDisplayRule[]>();
        /// <summary>
        /// The default rules are dropped in this stub; R2API's ItemDisplayRuleDict keeps them as
        /// its DefaultRules, which serve bodies that have no entry of their own.
        /// </summary>
        public ItemDisplayRuleDict(params ItemDisplayRule[] defaultRules) { }
        public void Add(string bodyPrefabName, params ItemDisplayRule[] rules) => Dictionary[bodyPrefabName] = rules;
    }

    public class CustomItem
    {
        public CustomItem(ItemDef itemDef, ItemDisplayRuleDict itemDisplayRules)
        {
            ItemDef = itemDef;
            ItemDisplayRules = itemDisplayRules;
        }
        public ItemDef ItemDef;
        public ItemDisplayRuleDict ItemDisplayRules;
    }

    public class CustomEquipment
    {
        /// <summary>
        /// The display rules passed in are ignored in this stub, while R2API's CustomEquipment
        /// stores them in its ItemDisplayRules field.
        /// </summary>
        public CustomEquipment(EquipmentDef equipmentDef, ItemDisplayRuleDict itemDisplayRules) => EquipmentDef = equipmentDef;
        public EquipmentDef EquipmentDef;
    }

    public static partial class ItemAPI
    {
        internal static readonly Dictionary<ItemDef, ItemDisplayRuleDict> itemDisplayRules = new Dictionary<ItemDef, ItemDisplayRuleDict>();

        public static bool Add(CustomItem item)
        {
            if (!ContentManager.Add(ContentManager.added.itemDefs, item.ItemDef)) return false;
            itemDisplayRules[item.ItemDef] = item.ItemDisplayRules;
            return true;
        }
    }

    public static class PrefabAPI
    {
        /// <summary>A copy of the object that stays out of the live game, as a prefab; registered as a network prefab when asked.</summary>
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            var clone = (GameObject)ObjectCopier.CopyHierarchy(g)[g];
            clone.name = nameToSet;
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }

        public static void RegisterNetworkPrefab(this GameObject g)
        {
            var identity = g.FindComponent<NetworkIdentity>() ?? g.AddComponent<NetworkIdentity>();
            identity.assetId = NetworkHash128.Parse(g.name);
            ClientScene.RegisterPrefab(g, identity.assetId);
            ContentManager.Add(ContentManager.added.networkedObjectPrefabs, g);
        }
    }

    public static class RecalculateStatsAPI
    {
        public class StatHookEventArgs
        {
            public float baseHealthAdd, levelHealthAdd, healthMultAdd;
            public float baseShieldAdd, levelShieldAdd, shieldMultAdd;
            public float baseRegenAdd, levelRegenAdd, regenMultAdd;
            public float baseMoveSpeedAdd, levelMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd;
            public float baseJumpPowerAdd, levelJumpPowerAdd, jumpPowerMultAdd;
            public float baseDamageAdd, levelDamageAdd, damageMultAdd;
            public float baseAttackSpeedAdd, levelAttackSpeedAdd, attackSpeedMultAdd, attackSpeedReductionMultAdd;
            public float critAdd, levelCritAdd, critDamageMultAdd, bleedChanceAdd;
            public float armorAdd, levelArmorAdd, armorMultAdd;
            public float cooldownMultAdd, cooldownReductionAdd, primaryCooldownMultAdd, secondaryCooldownMultAdd, utilityCooldownMultAdd, specialCooldownMultAdd;
            public float baseCurseAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        internal static StatHookEventArgs Collect(CharacterBody body)
        {
            var args = new StatHookEventArgs();
            GetStatCoefficients?.Invoke(body, args);
            return args;
        }
    }
}
