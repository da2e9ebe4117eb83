/*
 * Gives each holder armor for every enemy close by. On each holder, WoolBehaviour rescans about
 * every 0.05 s for members of any team other than its own and neutral within 20 units. It sets the
 * stack count of MyAgonyInABuff to that number. The stat hook then turns stacks into armor, scaled
 * by how many of the item the holder has. Init must run before any behaviour starts, because it
 * creates the buff and the FocusClone indicator prefab that the behaviour spawns. The remaining
 * overrides build the pickup and display models and place them on each body model.
 */
using BepInEx.Configuration;
using GarviRioContent.Utils.MaterialControllerComponents;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using Spikestrip2_0;
using Spikestrip2_0.Core;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace GarviRio
{
    /// <summary>
    /// Item definition built on ItemBase&lt;Wool&gt;; its static fields hold the buff and indicator
    /// prefab that every WoolBehaviour instance shares.
    /// </summary>
    class Wool : ItemBase<Wool>
    {
        /// <summary>
        /// Per-holder component; body, the holder, comes from CharacterBody.ItemBehavior, and the
        /// component owns one spawned indicator for its lifetime.
        /// </summary>
        public class WoolBehaviour : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Seconds since the last enemy scan; each scan resets it to 0 and drops any overshoot.
            /// With a 0.02 s fixed step it reads 0.02, 0.04, then 0.06, so a scan runs every third
            /// tick.
            /// </summary>
            public float Timer;
            /// <summary>
            /// The spawned indicator instance for this holder, or null when none exists.
            /// </summary>
            GameObject WoolIndicator;
            /// <summary>
            /// The getter relies on Unity's object-to-bool conversion, so a destroyed indicator
            /// reads as false as well as a null one.
            /// </summary>
            bool indicatorEnabled
            {
                get
                {
                    return WoolIndicator;
                }
                set
                {
                    // Acting only on a change keeps the setter idempotent: setting true twice
                    // spawns one indicator, and setting false with none skips Destroy.
                    if (indicatorEnabled != value) {
                        if (value) {
                            // Places a copy of FocusClone at the holder's core and attaches it to
                            // this behaviour's game object through NetworkedBodyAttachment, which
                            // also spawns it on the network.
                            WoolIndicator = Instantiate(FocusClone, body.corePosition, Quaternion.identity);
                            WoolIndicator.GetComponent<NetworkedBodyAttachment>().AttachToGameObjectAndSpawn(base.gameObject);

                        }
                        else {
                            // The field is cleared after Destroy so the getter reports false
                            // straight away, without waiting for Unity to finish the destroy.
                            Destroy(WoolIndicator);
                            WoolIndicator = null;
                        }
                    }
                }
            }
            /// <summary>
            /// Throttled scan that recounts nearby enemies and pushes the result into the buff
            /// stack count.
            /// </summary>
            public void FixedUpdate()
            {
                Timer += Time.fixedDeltaTime;
                if (Timer < 0.05) {
                    return;
                }
                Timer = 0;
                // The team is read again on every scan, so a holder that changes team counts
                // against its new enemies.
                var thisTeam = body.teamComponent.teamIndex;
                int count = 0;
                // Walks every team index from Neutral up to Count, skipping the holder's own team
                // and Neutral. Members of every other team therefore count as enemies, and the
                // holder itself is never counted.
                for(TeamIndex i = TeamIndex.Neutral; i < TeamIndex.Count; i ++)
                {
                    if (i != thisTeam && i != TeamIndex.Neutral)
                    {
                        foreach (var teamMember in TeamComponent.GetTeamMembers(i))
                        {
                            // Compares squared distance against 400 (20²) to avoid a square root;
                            // the edge is inclusive. A member 15 units away gives 225 and counts,
                            // while one 21 units away gives 441 and does not.
                            if ((teamMember.transform.position - body.corePosition).sqrMagnitude <= 20 * 20)
                                count++;
                        }
                    }
                }
                // A count of 0 removes every stack, so the armor drops to nothing once no enemies
                // are in range.
                SetBuffCount(count);
            }

            /// <summary>
            /// Brings the buff stacks to count one AddBuff or RemoveBuff at a time. From 2 to 5 it
            /// adds 3; from 5 to 1 it removes 4; equal counts return without touching the body.
            /// </summary>
            public void SetBuffCount(int count)
            {
                int currCount = body.GetBuffCount(MyAgonyInABuff);
                if (currCount == count)
                    return;
                else if (currCount < count)
                {
                    for (int i = 0; i < count - currCount; i++)
                        body.AddBuff(MyAgonyInABuff);
                }
                else if (currCount > count)
                {
                    for (int i = 0; i < currCount - count; i++)
                        body.RemoveBuff(MyAgonyInABuff);
                }
            }


            /// <summary>
            /// Spawns the indicator once the component starts on the holder.
            /// </summary>
            void Start()
            {
                indicatorEnabled = true;
            }

            /// <summary>
            /// Removes the indicator together with the behaviour so the sphere never outlives it.
            /// </summary>
            void OnDestroy()
            {
                indicatorEnabled = false;
            }
        }

        /// <summary>
        /// Stacking buff whose stack count equals the number of enemies found by the latest scan;
        /// the stat hook reads it.
        /// </summary>
        public static BuffDef MyAgonyInABuff;
        /// <summary>
        /// Networked indicator prefab built in Init; each WoolBehaviour instantiates its own copy.
        /// </summary>
        public static GameObject FocusClone;
        /// <summary>
        /// Handle to the current name overlay, kept so it can be removed before a new one is added.
        /// </summary>
        static LanguageAPI.LanguageOverlay woolNameOverlay;

        public override string ItemName => "Wool";

        public override string ItemToken => "ARMORWOOL";

        public override string ItemPickup => "Gain armor for every nearby enemy.";

        /// <summary>
        /// The 5 armor and 20 m radius here match the constants used in the stat hook and in
        /// FixedUpdate.
        /// </summary>
        public override string ItemDescription => "<style=cIsHealing>Increase armor</style> by <style=cIsHealing>5</style> <style=cStack>(+5 per stack)</style> for every enemy in a <style=cIsUtility>20m</style> radius. ";

        public override string ItemLore => "\"huhahwa?\" \n\n\"Oh my guhawd, how are you this bad, dude?\" \n\n\"Dude, I don't think you understand the spawners in this map are like placed in the epic spots, Dude.\"\n\n\"3... 2... Wait for it... wait for it- Yeah.\"\n\nCobblefan was blown up by Creeper\n\n\"WHYYYY ARE THERE SO MANY CREEPERS\"\n\n\"WAIT, how did you know that Firewa- Firewaze- Is this you- are you Herobrine?\"\n\"...\"\n\"...\"\n\n\"Uh... Listen\"\n\n\"Spell Firewaze backwards. Think about it.\"";

        /// <summary>
        /// Renames the item after the first local user's profile. A profile named "Kit" gives
        /// "Kit's Wool". With no user, no profile or a blank name, no overlay is added and the item
        /// keeps its normal name.
        /// </summary>
        void UpdateWoolName()
        {
            // The old overlay is removed first so overlays never pile up across repeated sign-ins.
            woolNameOverlay?.Remove();
            woolNameOverlay = null;

            // The null-conditional chain yields null when there is no local user or no profile,
            // which the check below treats as blank.
            string wooluser = LocalUserManager.GetFirstLocalUser()?.userProfile?.name;

            if (!string.IsNullOrWhiteSpace(wooluser))
            {
                woolNameOverlay = LanguageAPI.AddOverlay(ItemDef.nameToken, $"{wooluser}'s Wool");
            }
        }
        public override ItemTier Tier => ItemTier.Tier1;

        public override Sprite ItemIconSprite => SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("NeedleIcon.png");

        public override Type ItemBehaviour => typeof(WoolBehaviour);

        public override ItemTag[] ItemTags => new ItemTag[] { ItemTag.Utility };

        public override bool ServerOnlyBehaviour => true;

        /// <summary>
        /// Calls base.Init first, then hooks stats and sign-in events, then builds and registers
        /// the buff and indicator prefab that the behaviour and stat hook depend on.
        /// </summary>
        public override void Init()
        {
            base.Init();
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;

            // Both handlers ignore the user argument and rebuild the name from the first local
            // user, so signing out can fall back to another user's name or to none.
            LocalUserManager.onUserSignIn += _ => UpdateWoolName();
            LocalUserManager.onUserSignOut += _ => UpdateWoolName();

            MyAgonyInABuff = ScriptableObject.CreateInstance<BuffDef>();
            // Stacking must be on, since the stack count carries the enemy count.
            MyAgonyInABuff.canStack=true;
            MyAgonyInABuff.iconSprite= SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("texWoolBuffIcon.png");
            MyAgonyInABuff.buffColor = SpikestripUtil.ColorRGB(136, 154, 184);


            // Registers the buff with the game's content so it can be applied to bodies.
            ContentAddition.AddBuffDef(MyAgonyInABuff);
            // Clones an existing nearby-damage indicator prefab under a new name; the final true
            // asks PrefabAPI to register the clone for networking, which
            // AttachToGameObjectAndSpawn needs.
            FocusClone = PrefabAPI.InstantiateClone(SpikestripUtil.LegacyLoad<GameObject>("Prefabs/NetworkedObjects/NearbyDamageBonusIndicator"), "WoolEffect", true);
            // Finding the child by its exact name; if it were absent, the lines below would throw
            // on a null transform.
            var radiusSphere = FocusClone.transform.Find("Radius, Spherical");



            // Scale 40, twice the 20-unit detection radius used in FixedUpdate.
            radiusSphere.localScale = Vector3.one * 20 * 2;
            // The intersection controller drives the sphere's renderer and is handed the same
            // tinted material below.
            var intersectionController = radiusSphere.gameObject.AddComponent<HGIntersectionController>();
            var meshRenderer = radiusSphere.GetComponent<MeshRenderer>();

            intersectionController.renderer = meshRenderer;
            Material baseMaterial = SpikestripUtil.AddressablesLoad<Material>("d0eb35f70367cdc4882f3bb794b65f2b");

           // Works on a copy so the tint and texture changes do not alter the shared base material
           // asset.
           Material material = UnityEngine.Object.Instantiate<Material>(baseMaterial);

            material.SetTexture("_RemapTex", SpikestripUtil.AddressablesLoad<Texture>("385005992afbfce4089807386adc07b0"));
            material.SetColor("_TintColor", SpikestripUtil.ColorRGB(50, 82, 115));

            // The renderer and the intersection controller get the same material reference.
            meshRenderer.material = material;
            intersectionController.material = material;

            material.SetFloat("_BrightnessBoost", 0.1f);
        }

        /// <summary>
        /// Armor gained is 5 × effective item count × buff stacks. Two Wool with 3 enemies in range
        /// give 5 × 2 × 3 = 30. A body with no inventory, or with stacks but no item, gains
        /// nothing.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.inventory)
            {
                args.armorAdd += 5 * sender.inventory.GetItemCountEffective(ItemDef)*sender.GetBuffCount(MyAgonyInABuff);
            }
        }

        /// <summary> Used to load and assign ItemModels (Item on ground) ItemDisplayModels (Item on survivors) </summary>
        public override void AssignItemModels()
        {
            // One bundle prefab feeds both the pickup model and the display model.
            var displayPrefab = SpikestripContent.TalberiaBundle.LoadAsset<GameObject>("TalberiaNeedle.prefab");
            ItemPickupModel = displayPrefab.UpdateGameObjectShader(true);

            // The display is a separate, non-networked clone, so the components added below do not
            // touch the pickup model.
            ItemDisplayModel = PrefabAPI.InstantiateClone(displayPrefab, "Wooldisplay", false);

            var itemDisplay = ItemDisplayModel.AddComponent<ItemDisplay>();
            // Renderer infos are gathered from the clone before its shaders are updated on the
            // next line.
            itemDisplay.rendererInfos = ItemDisplayModel.GenerateRendererInfos(true);
            ItemDisplayModel = ItemDisplayModel.UpdateGameObjectShader(true);


            // Fifteen bone paths: three fabric chains, each listed from its tip up to its first
            // joint.
            List<string> fabricBonePaths = new List<string>
            {
                "NeedleRig/needle/fabric1.1/fabric1.2/fabric1.3/fabric1.4/fabric1.4_end",
                "NeedleRig/needle/fabric1.1/fabric1.2/fabric1.3/fabric1.4",
                "NeedleRig/needle/fabric1.1/fabric1.2/fabric1.3",
                "NeedleRig/needle/fabric1.1/fabric1.2",
                "NeedleRig/needle/fabric1.1",

                "NeedleRig/needle/fabric2.1/fabric2.2/fabric2.3/fabric2.4/fabric2.4_end",
                "NeedleRig/needle/fabric2.1/fabric2.2/fabric2.3/fabric2.4",
                "NeedleRig/needle/fabric2.1/fabric2.2/fabric2.3",
                "NeedleRig/needle/fabric2.1/fabric2.2",
                "NeedleRig/needle/fabric2.1",

                "NeedleRig/needle/fabric3.1/fabric3.2/fabric3.3/fabric3.4/fabric3.4_end",
                "NeedleRig/needle/fabric3.1/fabric3.2/fabric3.3/fabric3.4",
                "NeedleRig/needle/fabric3.1/fabric3.2/fabric3.3",
                "NeedleRig/needle/fabric3.1/fabric3.2",
                "NeedleRig/needle/fabric3.1",
            };
            // Each path gets its own DynamicBone rooted at that same transform. Zero elasticity
            // and stiffness with slight downward gravity let the fabric hang and sway. A path
            // missing from the prefab would make Find return null and throw.
            for (int a = 0; a < fabricBonePaths.Count; a++) {
                var dynamicBone = ItemDisplayModel.transform.Find(fabricBonePaths[a]).gameObject.AddComponent<DynamicBone>();
                dynamicBone.m_UpdateRate = 60;
                dynamicBone.enabled = true;
                dynamicBone.m_Damping = 0.05f;
                dynamicBone.m_Elasticity = 0f;
                dynamicBone.m_Stiffness = 0f;
                dynamicBone.m_Root = ItemDisplayModel.transform.Find(fabricBonePaths[a]);
                dynamicBone.m_Gravity = new Vector3(0, -0.3f, 0);
            }
        }

        /// <summary>
        /// Used to populate the ItemDisplayRuleDictionary.
        /// Key: Model name
        /// Value: array of ItemDisplayRules
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            // Keys are body model names; each rule parents a copy of the display model to the
            // named child transform with the given offset, rotation and scale.
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.07427F, 0.28406F, 0.25414F),
                    localAngles = new Vector3(346.5472F, 88.74113F, 78.83873F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.11369F, 0.28323F, -0.16288F),
                    localAngles = new Vector3(11.18791F, 261.8953F, 54.63395F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),

                },
            });
            // This body uses 0.2 scale where most use 0.02, and its offset is larger to match.
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.44511F, 3.15501F, -1.2433F),
                    localAngles = new Vector3(1.94447F, 267.1521F, 31.34281F),
                    localScale = new Vector3(0.2F, 0.2F, 0.2F),
                },
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "HeadCenter",
                    localPos = new Vector3(-0.0911F, 0.00289F, 0.2191F),
                    localAngles = new Vector3(353.7177F, 90.51432F, 104.3286F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00177F, 0.19975F, -0.2197F),
                    localAngles = new Vector3(3.98929F, 267.1229F, 39.76271F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    // On this body the needle hangs from the Pelvis child instead of the head.
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Pelvis",
                    localPos = new Vector3(-0.00927F, 0.20246F, 0.07204F),
                    localAngles = new Vector3(7.90918F, 260.0016F, 267.6993F),
                    localScale = new Vector3(0.03F, 0.03F, 0.03F),
                },
            });
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    // Attached to the WeaponPlatform child at 0.05 scale.
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "WeaponPlatform",
                    localPos = new Vector3(0.04246F, -0.68576F, 0.57164F),
                    localAngles = new Vector3(359.4588F, 285.2304F, 214.6219F),
                    localScale = new Vector3(0.05F, 0.05F, 0.05F),
                },
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00482F, 0.27142F, -0.14343F),
                    localAngles = new Vector3(2.69595F, 264.5459F, 50.40258F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Pelvis",
                    localPos = new Vector3(0.00145F, 2.2478F, 2.90663F),
                    localAngles = new Vector3(357.4109F, 267.9452F, 276.0185F),
                    localScale = new Vector3(0.15F, 0.15F, 0.15F),
                },
            });
            // Four rules on the same Head child put four copies of the needle on this model,
            // mirrored left and right.
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.26511F, 0.22384F, -0.1208F),
                    localAngles = new Vector3(359.8135F, 332.0312F, 48.96695F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.2532F, 0.17021F, -0.16034F),
                    localAngles = new Vector3(359.8135F, 332.0312F, 48.96695F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),

                },

                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.25728F, 0.22964F, -0.12746F),
                    localAngles = new Vector3(357.0807F, 214.2728F, 48.67583F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),

                },

                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.27044F, 0.13057F, -0.18171F),
                    localAngles = new Vector3(357.0807F, 214.2728F, 63.80047F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),

                },
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.16195F, 0.32996F, -0.27335F),
                    localAngles = new Vector3(357.2213F, 251.3981F, 61.89581F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            // 0.5 scale, the largest here, with offsets several units out from the head.
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-5.77488F, 5.88629F, -1.52399F),
                    localAngles = new Vector3(355.0395F, 100.0505F, 321.2255F),
                    localScale = new Vector3(0.5F, 0.5F, 0.5F),
                },
            });
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.04615F, 1.58001F, -1.84334F),
                    localAngles = new Vector3(1.73079F, 270.4828F, 40.38388F),
                    localScale = new Vector3(0.2F, 0.2F, 0.2F),
                },
            });
            // Attached to the Body child at 0.005 scale, the smallest in this dictionary.
            itemDisplayRuleDict.Add("mdlMEL-T2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Body",
                    localPos = new Vector3(-0.00209F, 0.06079F, -0.07634F),
                    localAngles = new Vector3(3.24919F, 273.0562F, 60.90771F),
                    localScale = new Vector3(0.005F, 0.005F, 0.005F),
                },
            });
            // Parented to the Backpack child; its rotation is only about the z axis.
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Backpack",
                    localPos = new Vector3(-0.33793F, 0.29391F, 0.08776F),
                    localAngles = new Vector3(0F, 0F, 90.19666F),
                    localScale = new Vector3(0.02F, 0.02F, 0.02F),
                },
            });
            // Last entry; like most others it sits on the Head child at small scale.
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.11872F, 0.1176F, 0.11456F),
                    localAngles = new Vector3(13.19359F, 121.3558F, 35.55536F),
                    localScale = new Vector3(0.03F, 0.03F, 0.03F),
                },
            });
        }
    }
}
