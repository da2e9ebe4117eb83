/*
 * Defines a common damage item that stores a count of the holder's non-critical hits and converts
 * it into extra critical-strike damage, spent on the next critical hit. Init hooks the stat
 * recalculation and builds the static impact effect, and both must be ready before any hit is
 * processed. The per-body BraceletBehaviourServer keeps the hit count; each change to it marks the
 * body's stats dirty, so the stat hook re-reads the count and stack size. The remaining overrides
 * supply the pickup model and the per-character attachment rules.
 */
using RoR2;
using RoR2.Items;
using Spikestrip2_0.Core;
using UnityEngine;
using System;
using R2API;
using UnityEngine.Networking;
using HG;

namespace DralaTo.Content {
    public class Bracelet : ItemBase<Bracelet> {
        /// <summary>
        /// Shared prefab built once in Init and spawned by every BraceletBehaviourServer when a
        /// critical hit spends stored hits.
        /// </summary>
        public static GameObject impactEffect;

        public override string ItemToken => "BRACELET";

        public override string ItemName => "Pewter Bracelet";

        public override string ItemPickup => "Boost your next 'Critical Strike' with each hit.";

        public override string ItemDescription => "Boost the damage of your next <style=cIsDamage>Critical Strike</style> by <style=cIsDamage>10%</style> <style=cStack>(+10% per stack)</style> on hit.";

        public override string ItemLore => "\"Balance. Balance is essential. What is taken must be returned. What is returned may freely be taken. Freedom is power. Master freedom.\n\nMetal. The metal must be perfect. This metal is perfect. Alloy without deviation. This is perfect.\n\nKnowledge. Knowledge is strength. This will be strength. This will be knowledge.\"\n\n- Unidentifed Manuscript";

        public override ItemTier Tier => ItemTier.Tier1;

        public override ItemTag[] ItemTags => new ItemTag[] { ItemTag.Damage };

        public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texBraceleteIcon.png");

        public override Type ItemBehaviour => typeof( BraceletBehaviourServer );
        public override bool ServerOnlyBehaviour => true;

        public override void Init()
        {
            base.Init();

            // The handler is attached once here; it only finds something to add on bodies that
            // carry BraceletBehaviourServer.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            // Clones the engineer turret's impact effect under a new name, with registration left
            // off, so the edits below change only the copy.
            impactEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/ImpactEngiTurret"), "BraceletImpact", false);
            // Remap texture loaded by its addressable asset key; it replaces the ring's colour
            // ramp below.
            Texture remap = SpikestripUtil.AddressablesLoad<Texture>("aaa1e96a308d0114d8b33961d925fbcf");
            Transform turretRing = impactEffect.transform.Find("Ring");
            turretRing.localScale = Vector3.one *2 ;
            ParticleSystemRenderer turretRingPsr = turretRing.GetComponent<ParticleSystemRenderer>();
            // The material is copied before editing, so the texture, tint and keyword changes land
            // on the clone's own material.
            Material turretRingMat = UnityEngine.Object.Instantiate(turretRingPsr.material);
            turretRingMat.SetTexture("_RemapTex", remap);
            turretRingMat.SetColor("_TintColor", SpikestripUtil.ColorRGB(169, 177, 178));
            turretRingMat.DisableKeyword("VERTEXCOLOR");
            turretRingPsr.material = turretRingMat;
            // The flame and flash children are removed immediately, leaving the enlarged ring as
            // the only visual part of the clone.
            UnityEngine.Object.DestroyImmediate(impactEffect.transform.Find("Flames").gameObject);
            UnityEngine.Object.DestroyImmediate(impactEffect.transform.Find("Flash").gameObject);
            EffectComponent ec = impactEffect.GetComponent<EffectComponent>();
            ec.soundName = "Play_lunar_golem_attack1_explode";
            VFXAttributes vfxAttributes = impactEffect.GetComponent<VFXAttributes>();
            vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Medium;
            // Registers the finished prefab as effect content, which
            // EffectManager.SimpleImpactEffect needs in order to spawn it.
            ContentAddition.AddEffect(impactEffect);
        }

        /// <summary>
        /// Adds to the crit damage multiplier in proportion to both stored hits and stacks. For
        /// example, 5 stored hits with 2 stacks add 5 * 2 * 0.10 = 1.0. Stack is read at
        /// recalculation time, so gaining a stack also scales hits already stored.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            BraceletBehaviourServer braceletBehaviour = sender.GetComponent<BraceletBehaviourServer>();
            // Bodies without the behaviour get no component back and receive no bonus.
            if (braceletBehaviour)
            {
                args.critDamageMultAdd += braceletBehaviour.StoredHitAmount * braceletBehaviour.stack * 0.10f;
            }
        }

        public override void AssignItemModels()
        {
            // The prefab's shader is updated with additive set before the renderer is read, so the
            // keyword and rotation below act on the updated material.
            ItemPickupModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("Bracelet.prefab"), additive: true);
            MeshRenderer mr = ItemPickupModel.GetComponentInChildren<MeshRenderer>();
            mr.material.EnableKeyword("FORCE_SPEC");
            mr.transform.Rotate(Vector3.forward + Vector3.right, 30f);
            // Pickup and display share one object, so the ItemDisplay added next is also present
            // on the pickup model.
            ItemDisplayModel = ItemPickupModel;
            ItemDisplay id = ItemDisplayModel.AddComponent<ItemDisplay>();
            // Renderer infos are generated after the shader update, so they capture the updated
            // renderers.
            id.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel);

        }

        /// <summary>
        /// Registers one parented placement per character model name. Most attach to the right
        /// lower arm; Treebot uses FlowerBase, VoidSurvivor ForeArmL, Scav LowerArmL and EngiTurret
        /// Neck. The negative x scale in each rule mirrors the model.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.01296f, 0.24017f, 0.00526f), localAngles = new Vector3(296.3238f, 318.3338f, 118.7911f), localScale = new Vector3(-0.06544f, 0.06544f, 0.06544f)}
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(0.00115f, 0.18716f, 0.01183f), localAngles = new Vector3(295.7848f, 303.1091f, 117.5068f), localScale = new Vector3(-0.04198f, 0.04198f, 0.04198f)}
            });
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.05534f, 2.73487f, -0.02675f), localAngles = new Vector3(60.15063f, 241.5285f, 322.095f), localScale = new Vector3(-0.48151f, 0.48151f, 0.48151f)}
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.00512f, 0.17752f, 0.00714f), localAngles = new Vector3(61.34073f, 38.02362f, 311.2928f), localScale = new Vector3(-0.08298f, 0.08298f, 0.08298f)}
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(0.01251f, 0.12581f, -0.00238f), localAngles = new Vector3(301.2477f, 110.9512f, 125.8598f), localScale = new Vector3(-0.10286f, 0.10286f, 0.10286f)}
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.00369f, 0.17648f, -0.04642f), localAngles = new Vector3(301.4718f, 339.5358f, 128.8567f), localScale = new Vector3(-0.07139f, 0.07139f, 0.07139f)}
            });
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "FlowerBase", localPos = new Vector3(0.87026f, -0.22491f, -0.68869f), localAngles = new Vector3(49.40244f, 52.55454f, 20.06599f), localScale = new Vector3(-0.12984f, 0.12984f, 0.12984f)}
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.00548f, 0.21343f, 0.00553f), localAngles = new Vector3(292.8608f, 268.1949f, 131.9294f), localScale = new Vector3(-0.05568f, 0.05568f, 0.05568f)}
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(0.1771f, 2.02554f, -0.13919f), localAngles = new Vector3(302.9836f, 196.5584f, 126.9992f), localScale = new Vector3(-0.70847f, 0.70847f, 0.70847f)}
            });
            // Unlike the other rules, this scale is not uniform: the y value differs from x and z.
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.00668f, 0.25148f, -0.00859f), localAngles = new Vector3(294.4885f, 318.7417f, 117.3321f), localScale = new Vector3(-0.06895f, 0.0721f, 0.06895f)}
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(0.00795f, 0.14443f, -0.00136f), localAngles = new Vector3(301.3001f, 191.1591f, 160.5972f), localScale = new Vector3(-0.06286f, 0.06286f, 0.06286f)}
            });
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmR", localPos = new Vector3(-0.00676f, 0.12313f, -0.00958f), localAngles = new Vector3(302.8572f, 298.891f, 140.0498f), localScale = new Vector3(-0.03564f, 0.03564f, 0.03564f)}
            });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "ForeArmL", localPos = new Vector3(-0.00505f, 0.22645f, 0.00544f), localAngles = new Vector3(295.0421f, 257.7892f, 126.0312f), localScale = new Vector3(-0.06972f, 0.06972f, 0.06972f)}
            });
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "LowerArmL", localPos = new Vector3(0.11453f, 2.38999f, 0.02713f), localAngles = new Vector3(303.8772f, 102.5493f, 149.8182f), localScale = new Vector3(-0.74277f, 0.74277f, 0.74277f)}
            });
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule{ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Neck", localPos = new Vector3(0.008f, 0.07348f, -0.00554f), localAngles = new Vector3(57.76626f, 227.158f, 320.98f), localScale = new Vector3(-0.28215f, 0.28215f, 0.28215f)}
            });
        }
        /// <summary>
        /// Counts qualifying hits per body. The count lives only on this component instance and
        /// resets to zero whenever a critical hit is reported.
        /// </summary>
        public class BraceletBehaviourServer : CharacterBody.ItemBehavior, IOnDamageDealtServerReceiver
        {
            private int _storedHitAmount;
            /// <summary>
            /// Every assignment, including setting 0 when the count is already 0, marks all stats
            /// dirty so the crit multiplier hook runs again with the new count.
            /// </summary>
            public int StoredHitAmount { get { return _storedHitAmount; }
                set { _storedHitAmount = value;
                    body.MarkAllStatsDirty();
                }
            }

            /// <summary>
            /// A critical hit spends the stored count and a non-critical hit adds one to it. Hits
            /// with a proc coefficient of 0 (for example some damage-over-time ticks) neither add
            /// nor spend.
            /// </summary>
            public void OnDamageDealtServer(DamageReport damageReport)
            {
                if (damageReport.damageInfo.crit)
                {
                    // The effect plays only when something was actually stored. It faces against
                    // the hit's force, and the final true asks EffectManager to transmit it to
                    // clients.
                    if (StoredHitAmount > 0)
                        EffectManager.SimpleImpactEffect(impactEffect, damageReport.damageInfo.position, -damageReport.damageInfo.force, true);
                    // The bonus stays in the body's stats until this reset; after the reset the
                    // hook recalculates to zero extra crit damage.
                    StoredHitAmount = 0;
                }
                else if (damageReport.damageInfo.procCoefficient > 0)
                {
                    // Goes through the property setter, so each counted hit triggers a stat
                    // recalculation.
                    StoredHitAmount++;
                }
            }
        }
    }


}
