/*
 * Implements a lunar item that moves part of a body's max health into shield, stops that shield
 * from refilling on its own, and refills it from damage the holder deals. An IL hook in
 * RecalculateStats makes the health-to-shield swap. A ServerFixedUpdate hook hides the real shield
 * value from the original update. An OnHitEnemy hook feeds each hit, counted in multiples of the
 * attacker's base damage, into the ReferenceBehavior counter on the server. The counter reaches
 * clients through the SyncDamageCount message, and a HealthBar hook draws its progress as an extra
 * segment after the shield, so Init must register that message before any count is sent.
 */
using BepInEx.Configuration;
using Mono.Cecil.Cil;
using MonoMod.Cil;
using GarviRio;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.UI;
using Spikestrip2_0;
using Spikestrip2_0.Core;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace GarviRio
{
    /// <summary>
    /// Item definition together with its hooks; the stack count is read with GetItemCountEffective
    /// wherever it matters.
    /// </summary>
    class ObligiatoryReference : ItemBase<ObligiatoryReference>
    {

        public override string ItemName => "Imperfect Construct";

        public override string ItemToken => "SHIELDREMOVAL";

        public override string ItemPickup => "Recharge shield by attacking enemies... <color=#FF7F7F>But replace a portion of your health with shield that cannot recharge naturally.</style>";

        public override string ItemDescription => "Gain a <style=cIsHealing>Shield</style> that replaces <style=cIsHealing>40%</style> <style=cStack>(-10% per stack)</style> of your <style=cIsHealing>Max Health</style>. <style=cIsHealing>Recharge 10% of your shield</style> after dealing a total of <style=cIsDamage>7500%</style> <style=cStack>(-15% per stack)</style> of base damage. <style=cIsUtility>Natural shield regeneration is disabled.</style> ";


        public override string ItemLore => "<style=cMono>\n========================================\n====   MyBabel Machine Translator   ====\n====     [Version 12.45.1.009 ]   ======\n========================================\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nTraining… <100000000 cycles>\nUnknown Language Detected\nDisplay partial result? Y/N\nY\n================================</style> \nHollow. \n\n< Disease > spreads. \n\nIt's consuming me. \n\nMy Insides. \n\nHollow. \n\nI fear that I do not have enough time left. \n\nI need to be brave. \n\nI need to be a hero. \n\nThey said we (Drifters) would be heroes. \n\nYet... \n\n... \n\n... \n\n<style=cWorldEvent>The dog</style> leads me. \n\nShould I follow?  \n\n <style=cMono> END OF TRANSLATION </style>";

        public override ItemTag[] ItemTags => new[] { ItemTag.Utility, ItemTag.Damage };

        public override ItemTier Tier => ItemTier.Lunar;

        /// <summary>
        /// ReferenceBehavior is the per-body component that holds the damage counter and the extra
        /// health bar segment.
        /// </summary>
        public override Type ItemBehaviour => typeof(ReferenceBehavior);

        /// <summary>
        /// ReferenceBehavior is also looked up on clients, by SyncDamageCount.OnReceived and by the
        /// health bar hook.
        /// </summary>
        public override bool ServerOnlyBehaviour => false;

        public override Sprite ItemIconSprite => SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("ConstructIcon.png");

        /// <summary>
        /// Fraction of max health moved to shield at one stack; in the RecalculateStats hook each
        /// extra stack multiplies it by 0.9.
        /// </summary>
        public static float Shield = 0.4f;

        public class ReferenceBehavior : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Fraction of fullCombinedHealth restored when the counter crosses the threshold;
            /// ApplyBar also uses it to size the preview segment.
            /// </summary>
            public static float rechargeFraction = 0.1f;
            /// <summary>
            /// Accumulated hit damage in multiples of the attacker's base damage. The server owns
            /// it; clients only receive copies via SyncDamageCount.
            /// </summary>
            public float damageCount = 0;
            /// <summary>
            /// Extra bar segment cloned from the health bar's element prefab; null while the
            /// counter is zero or below.
            /// </summary>
            Image image;

            /// <summary>
            /// 75 base-damage multiples at one stack, times 0.85 per extra stack: 1 stack gives 75,
            /// 2 give 63.75, 3 give about 54.19.
            /// </summary>
            public float damageThreshold
            {
                get
                {
                    return 75f * Mathf.Pow(0.85f, stack - 1);
                }
            }

            /// <summary>
            /// Setter used on the server: it stores the value and broadcasts it to clients, keyed
            /// by this object's netId. Without a NetworkIdentity the value is stored but not sent.
            /// </summary>
            public float NetworkDamageCount
            {
                get
                {
                    return damageCount;
                }
                set
                {
                    damageCount = value;
                    var networkIdentity = GetComponent<NetworkIdentity>();
                    if (networkIdentity)
                    {
                        new SyncDamageCount(value, networkIdentity.netId).Send(NetworkDestination.Clients);
                    }
                }
            }

            /// <summary>
            /// Server-only, and hits are not counted at all while the shield is full. At most one
            /// threshold is consumed per call, so a hit worth more than two thresholds leaves a
            /// remainder above the threshold that pays out on the next counted hit. Example at one
            /// stack: counter 70 plus a 10x hit gives 80, which reaches 75, so 5 remains and the
            /// shield is recharged.
            /// </summary>
            public void AddNetworkDamage(float damage)
            {
                if (NetworkServer.active == false)
                {
                    return;
                }
                if (body.healthComponent.shield >= body.healthComponent.fullShield)
                {
                    return;
                }
                var oldDamageCount = damageCount;
                var newDamageCount = oldDamageCount + damage;
                if (newDamageCount >= damageThreshold)
                {
                    newDamageCount -= damageThreshold;
                    // The refill amount is 10% of fullCombinedHealth, which is health plus shield,
                    // not the shield alone.
                    body.healthComponent.RechargeShield(body.healthComponent.fullCombinedHealth * rechargeFraction);
                }
                // Assigning through the property sends the new value to clients.
                NetworkDamageCount = newDamageCount;
            }

            /// <summary>
            /// Runs before the original UpdateHealthbar. It creates the extra segment once the
            /// counter is positive and removes it when the counter drops to zero or below;
            /// positioning is left to ApplyBar.
            /// </summary>
            public void UpdateBar(HealthBar healthbar)
            {
                // Skips bars whose container is not in a loaded scene, such as a prefab asset, so
                // nothing is instantiated into it.
                if (!healthbar.barAllocator.containerTransform.gameObject.scene.IsValid())
                {
                    return;
                }
                if (damageCount <= 0)
                {
                    if (image)
                    {
                        // Destroy works in play mode; DestroyImmediate handles the edit-mode case.
                        if (Application.isPlaying)
                        {
                            Destroy(image.gameObject);
                        }
                        else
                        {
                            DestroyImmediate(image.gameObject);
                        }
                        image = null;
                    }
                }
                else
                {
                    // Created only once; later calls reuse the same image.
                    if (!this.image)
                    {
                        GameObject imageObject = UnityEngine.Object.Instantiate<GameObject>(healthbar.barAllocator.elementPrefab, healthbar.barAllocator.containerTransform);
                        this.image = imageObject.GetComponent<Image>();
                        imageObject.SetActive(true);
                        healthbar.barAllocator.AllocateElements(0);
                    }
                }
            }

            /// <summary>
            /// Runs after the original update. The segment starts where health plus shield end, and
            /// its width is the share of the bar one recharge would add, scaled by counter
            /// progress. Example with no curse, healthFraction 0.5, shieldFraction 0.2 and counter
            /// 37.5 of 75: bufferFraction is 0.5, the increase is 1 × 0.1 × 0.5 = 0.05, so the
            /// segment spans 0.70 to 0.75.
            /// </summary>
            public void ApplyBar(HealthBar healthBar)
            {
                if (image && healthBar.source)
                {
                    image.type = healthBar.style.shieldBarStyle.imageType;
                    image.sprite = healthBar.style.shieldBarStyle.sprite;
                    var healthBarValues = healthBar.source.GetHealthBarValues();
                    // Void-shield tint when the source reports void shields, otherwise the regular
                    // shield tint.
                    image.color = healthBarValues.hasVoidShields ? SpikestripUtil.ColorRGB(127, 88, 140, 1f) : SpikestripUtil.ColorRGB(88, 113, 140, 1f);
                    var startFraction = healthBarValues.healthFraction + healthBarValues.shieldFraction;
                    var bufferFraction = damageCount / damageThreshold;

                    // Actual math magic stuff
                    var numberOfHealthBytes = (1f - healthBarValues.curseFraction);
                    // Dividing and then multiplying by fullCombinedHealth gives back the same
                    // value for any nonzero total.
                    var alteredHealthBytes = numberOfHealthBytes / healthBar.source.fullCombinedHealth * healthBar.source.fullCombinedHealth;
                    var computedPercentIncrease = alteredHealthBytes * rechargeFraction * bufferFraction;
                    
                    // Make sure not to draw past the edge
                    var endFraction = Mathf.Min(startFraction + computedPercentIncrease, 1f - healthBarValues.curseFraction);
                    SetRectPosition((RectTransform)this.image.transform, startFraction, endFraction, 1f /*fill*/);
                }
            }

            /// <summary>
            /// Anchors the rect horizontally from xMin to xMax of its parent and over its full
            /// height, centred. sizeDelta adds a margin: with 1 the rect grows 1.5 units in width
            /// and 2 in height beyond the anchors.
            /// </summary>
            public static void SetRectPosition(RectTransform rectTransform, float xMin, float xMax, float sizeDelta)
            {
                rectTransform.anchorMin = new Vector2(xMin, 0f);
                rectTransform.anchorMax = new Vector2(xMax, 1f);
                rectTransform.anchoredPosition = Vector2.zero;
                rectTransform.sizeDelta = new Vector2(sizeDelta * 0.5f + 1f, sizeDelta + 1f);
            }

            /// <summary>
            /// Removes the segment together with the behaviour so it does not outlive it on the
            /// health bar.
            /// </summary>
            public void OnDestroy()
            {
                if (image)
                {
                    if (Application.isPlaying)
                    {
                        Destroy(image.gameObject);
                    }
                    else
                    {
                        DestroyImmediate(image.gameObject);
                    }
                }
            }
            /// <summary>
            /// Server-to-client message carrying the new counter and the netId of the object whose
            /// ReferenceBehavior it belongs to.
            /// </summary>
            public class SyncDamageCount : INetMessage, ISerializableObject
            {
                private float NewDamageCount;
                private NetworkInstanceId GameObjectID;

                /// <summary>
                /// Empty constructor for the receiving side, which fills the fields through
                /// Deserialize.
                /// </summary>
                public SyncDamageCount()
                {
                }

                public SyncDamageCount(float newDamageCount, NetworkInstanceId gameObjectID)
                {
                    NewDamageCount = newDamageCount;
                    GameObjectID = gameObjectID;
                }

                /// <summary>
                /// Field order here must match Deserialize: the float first, then the netId.
                /// </summary>
                public void Serialize(NetworkWriter writer)
                {
                    writer.Write(NewDamageCount);
                    writer.Write(GameObjectID);
                }

                public void Deserialize(NetworkReader reader)
                {
                    NewDamageCount = reader.ReadSingle();
                    GameObjectID = reader.ReadNetworkId();
                }

                public void OnReceived()
                {
                    // The server already holds the value it sent, so only pure clients apply it; a
                    // host returns here.
                    if (NetworkServer.active)
                    {
                        return;
                    }
                    var ghost = Util.FindNetworkObject(GameObjectID);
                    if (ghost)
                    {
                        var behavior = ghost.GetComponent<ReferenceBehavior>();
                        if (behavior)
                        {
                            // Written to the field, not to NetworkDamageCount, so receiving the
                            // value does not send it again.
                            behavior.damageCount = NewDamageCount;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Registers the sync message and installs the four hooks.
        /// </summary>
        public override void Init()
        {
            base.Init();
            NetworkingAPI.RegisterMessageType<ReferenceBehavior.SyncDamageCount>();
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            IL.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
            On.RoR2.HealthComponent.ServerFixedUpdate += HealthComponent_ServerFixedUpdate;
            On.RoR2.UI.HealthBar.UpdateHealthbar += HealthBar_UpdateHealthbar;
        }

        /// <summary>
        /// For holders, the shield is set to maxShield while the original update runs and is then
        /// put back to the saved value, so any change the original makes to shield in that call is
        /// discarded. Shield still rises through calls made elsewhere, such as RechargeShield in
        /// AddNetworkDamage.
        /// </summary>
        private void HealthComponent_ServerFixedUpdate(On.RoR2.HealthComponent.orig_ServerFixedUpdate orig, HealthComponent self, float deltaTime)
        {
            // Null means nothing was saved and nothing needs restoring.
            float? shield = null;
            Inventory inventory = self.body.inventory;
            int count = 0;
            if (inventory)
            {
                count = inventory.GetItemCountEffective(ItemDef);
            }
            if (count > 0)
            {
                shield = self.shield;
                self.shield = self.body.maxShield;
            }
            orig.Invoke(self, deltaTime);
            if (shield != null)
            {
                self.shield = shield.Value;
            }
        }

        /// <summary>
        /// Runs the original first, then on the server credits the attacker with the hit's damage
        /// divided by its base damage. Hits with no proc coefficient, rejected hits and hits
        /// without an attacker are ignored. Example: a 36-damage hit from a body with base damage
        /// 12 adds 3 to the counter.
        /// </summary>
        private void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            orig.Invoke(self, damageInfo, victim);
            if (damageInfo.procCoefficient <= 0f || damageInfo.rejected || !NetworkServer.active || damageInfo.attacker == null)
            {
                return;
            }

            ReferenceBehavior behavior = damageInfo.attacker.GetComponent<ReferenceBehavior>();
            CharacterBody attackerBody = damageInfo.attacker.GetComponent<CharacterBody>();
            // Both components are needed: the behaviour for the counter and the body for the
            // base-damage divisor.
            if (behavior != null && attackerBody != null)
            {
                behavior.AddNetworkDamage((damageInfo.damage / attackerBody.damage));
            }
        }

        /// <summary>
        /// Finds the HasBuff(AffixBlue) check, then the next set_maxShield after it, and inserts a
        /// call right after that store, so the swap works on maxHealth and maxShield as already set
        /// by the code before it. If either pattern is not found, nothing is inserted and an error
        /// is logged.
        /// </summary>
        private void CharacterBody_RecalculateStats(ILContext il)
        {
            ILCursor cursor = new ILCursor(il);
            if (cursor.TryGotoNext(MoveType.After,
				   x => x.MatchLdarg(0),
				   x => x.MatchLdsfld(typeof(RoR2.RoR2Content.Buffs).GetField(nameof(RoR2.RoR2Content.Buffs.AffixBlue))),
				   x => x.MatchCall<CharacterBody>(nameof(CharacterBody.HasBuff))
				) && cursor.TryGotoNext(MoveType.After,
				x => x.MatchCall<CharacterBody>("set_maxShield")
				))
            {

                cursor.Emit(OpCodes.Ldarg_0);
                cursor.EmitDelegate<Action<CharacterBody>>(body =>
                {
                    if (body.inventory) {
                        int count = body.inventory.GetItemCountEffective(ItemDef);
                        if (count > 0)
                        {
                            // Example: maxHealth 110 at 2 stacks swaps 110 × 0.4 × 0.9 = 39.6,
                            // leaving 70.4 health and adding 39.6 shield. Each stack shrinks the
                            // share by 10% of the previous share, not by 10 points.
                            float swap = body.maxHealth * Shield * Mathf.Pow(0.9f, count - 1);
                            body.maxHealth = body.maxHealth - swap;
                            body.maxShield = body.maxShield + swap;
                        }
                    }
                });
            }
            else
            {
                Log.Error("Imperfect Construct: RecalculateStats IL hook failed");
            }
        }

        /// <summary>
        /// UpdateBar runs before the original so the segment exists when the bar updates; ApplyBar
        /// runs after it to size and color the segment from current values.
        /// </summary>
        private void HealthBar_UpdateHealthbar(On.RoR2.UI.HealthBar.orig_UpdateHealthbar orig, HealthBar self, float deltaTime)
        {
            ReferenceBehavior behavior = null;
            if (self.source)
            {
                behavior = self.source.GetComponent<ReferenceBehavior>();
                if (behavior)
                {
                    behavior.UpdateBar(self);
                }
            }
            orig(self, deltaTime);
            if (behavior)
            {
                behavior.ApplyBar(self);
            }
        }

        /// <summary>
        /// The pickup model is the bundle prefab with its shader updated, scaled to 0.6. The
        /// display model carries no renderers of its own; its ItemFollower spawns the pickup model
        /// and moves it toward the display object with damped motion.
        /// </summary>
        public override void AssignItemModels()
        {
            GameObject itemModel = SpikestripContent.TalberiaBundle.LoadAsset<GameObject>("construct.prefab");
            ItemPickupModel = itemModel.UpdateGameObjectShader(true);
            ItemPickupModel.transform.localScale = new Vector3(0.6f, 0.6f, 0.6f);

            ItemDisplayModel = SpikestripUtil.EmptyPrefab("DisplayDrone", false);
            var display = ItemDisplayModel.AddComponent<ItemDisplay>();
            // Empty renderer list, because the visible mesh comes from the follower and not from
            // this object.
            display.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
            var follower = ItemDisplayModel.AddComponent<ItemFollower>();
            follower.targetObject = ItemDisplayModel;
            follower.followerPrefab = ItemPickupModel;
            follower.distanceDampTime = 0.3f;
            follower.distanceMaxSpeed = 200f;
        }

        /// <summary>
        /// Every rule parents the follower display to the body's "Base" child. Most bodies share
        /// one offset; Toolbot, Treebot, Croco, Captain, Bandit2, VoidSurvivor, Scav and EngiTurret
        /// use their own.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
            itemDisplayRuleDict.Add("mdlHuntress", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlToolbot", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.3254252f, -1.176906f, 10.97546f),
                localAngles = new Vector3(280.542f, 269.3459f, 270.4126f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlEngi", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlMage", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlMerc", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            // Treebot uses scale 0.15 instead of 0.1.
            itemDisplayRuleDict.Add("mdlTreebot", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.08086045f, -1.005496f, -3.60588f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.15f
            }
            });
               
            itemDisplayRuleDict.Add("mdlLoader", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlCroco", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.3120657f, -0.391496f, 12.23377f),
                localAngles = new Vector3(88.46455f, 204.9254f, 204.9175f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlCaptain", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.4896604f, -1.397709f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlBandit2", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.4029122f, 0.1019522f, -1.26003f),
                localAngles = new Vector3(343.5631f, 269.9999f, 90.00006f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlRailGunner", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.04960986f, -0.38856f, -1.25984f),
                localAngles = new Vector3(270f, 0f, 0f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(-0.1302771f, 0.7202961f, 1.013406f),
                localAngles = new Vector3(60.33562f, 57.1818f, 50.21627f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
               
            // Scav gets triple the usual scale, 0.3.
            itemDisplayRuleDict.Add("mdlScav", new[] {new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(0.05534f, -6.033611f, 14.71212f),
                localAngles = new Vector3(87.22279f, 232.1215f, 230.3829f),
                localScale = new Vector3(1f, 1f, 1f) * 0.3f
            }
            });

            // Engineer turrets get their own entry, separate from mdlEngi.
            itemDisplayRuleDict.Add("mdlEngiTurret", new[] { new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Base",
                localPos = new Vector3(1.609668f, 4.901429f, 1.037993f),
                localAngles = new Vector3(359.6393f, 12.06022f, 359.9229f),
                localScale = new Vector3(1f, 1f, 1f) * 0.1f
            }
            });
        }
    }
}
