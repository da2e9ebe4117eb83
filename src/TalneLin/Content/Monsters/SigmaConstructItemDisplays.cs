/*
 * Builds the item display rule set for the Sigma Construct body and returns it to the caller.
 * RegisterDisplays creates an empty ItemDisplayRuleSet and appends one KeyAssetRuleGroup for each
 * of seven Affix key assets to the shared static list. It then copies that list into the set's
 * keyAssetRuleGroups. Each rule parents a follower prefab to a named child of the model (Muzzle1
 * to Muzzle3, Head or Collision) with a fixed local offset, rotation and scale. The key assets and
 * prefabs are read from CommonDisplayReferences at the moment RegisterDisplays runs, so the groups
 * capture whatever those references hold then.
 */
using Spikestrip2_0.Core;
using RoR2;
using RoR2.Skills;
using RoR2.Navigation;
using RoR2.Orbs;
using RoR2.ExpansionManagement;
using RoR2.ConVar;
using RoR2.ContentManagement;
using UnityEngine.AddressableAssets;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using R2API;
using R2API.Utils;
using UnityEngine.Rendering.PostProcessing;

namespace TalneLin.Content.Monsters
{
    /// <summary>
    /// Used only through its static members and holds no instance state.
    /// </summary>
    public class SigmaConstructItemDisplays
    {
        /// <summary>
        /// Shared accumulator for the groups. It is static, and RegisterDisplays only appends to it
        /// and never clears it, so a second call would return fourteen groups with each key asset
        /// appearing twice. Anything else that adds to this list before a call also ends up in the
        /// returned set.
        /// </summary>
        public static List<ItemDisplayRuleSet.KeyAssetRuleGroup> list = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();

        /// <summary>
        /// Creates a fresh rule set on each call. The groups are appended in a fixed order (Red,
        /// Blue, White, Poison, Haunted, Void, Earth), and the resulting array keeps that order.
        /// </summary>
        public static ItemDisplayRuleSet RegisterDisplays()
        {
            // ItemDisplayRuleSet is a ScriptableObject, so Unity requires it to be created through
            // CreateInstance rather than a constructor.
            ItemDisplayRuleSet idrsSigmaConstruct = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            idrsSigmaConstruct.name = "idrsSigmaConstruct";


            // The Red group has three rules that differ only in childName, so one copy of the horn
            // display is attached to each of Muzzle1, Muzzle2 and Muzzle3.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixRed,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // ParentedPrefab instantiates followerPrefab under the child named by
                            // childName. localPos, localAngles and localScale are then applied in
                            // that child's local space, so a value of 0.001 is measured against
                            // the child's transform, not in world units. LimbFlags.None leaves
                            // every limb of the model visible.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixRedHornDisplay,
                            childName = "Muzzle1",
                            localPos = new Vector3(-0.00095f, -0.00292f, 0.00199f),
                            localAngles = new Vector3(295.0197f, 136.041f, 43.07499f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixRedHornDisplay,
                            childName = "Muzzle2",
                            localPos = new Vector3(-0.00095f, -0.00292f, 0.00199f),
                            localAngles = new Vector3(295.0197f, 136.041f, 43.07499f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixRedHornDisplay,
                            childName = "Muzzle3",
                            localPos = new Vector3(-0.00095f, -0.00292f, 0.00199f),
                            localAngles = new Vector3(295.0197f, 136.041f, 43.07499f),
                            localScale = new Vector3(0.001f, 0.001f, 0.001f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });


            // Blue follows the same three-muzzle pattern as Red, with its own horn prefab and
            // offsets.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixBlue,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // A scale of 0.003 is three times the Red horns' 0.001. The angles
                            // (14.87754, 0, 180) tilt the horn about 15 degrees on X and turn it
                            // half a turn on Z.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixBlueHornDisplay,
                            childName = "Muzzle1",
                            localPos = new Vector3(0, -0.00318f, 0.00213f),
                            localAngles = new Vector3(14.87754f, 0, 180),
                            localScale = new Vector3(0.003f, 0.003f, 0.003f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixBlueHornDisplay,
                            childName = "Muzzle2",
                            localPos = new Vector3(0, -0.00318f, 0.00213f),
                            localAngles = new Vector3(14.87754f, 0, 180),
                            localScale = new Vector3(0.003f, 0.003f, 0.003f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixBlueHornDisplay,
                            childName = "Muzzle3",
                            localPos = new Vector3(0, -0.00318f, 0.00213f),
                            localAngles = new Vector3(14.87754f, 0, 180),
                            localScale = new Vector3(0.003f, 0.003f, 0.003f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });

            // White, Poison and Haunted each use a single crown rule on Head instead of one per
            // muzzle, so only one copy of the crown appears.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixWhite,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // An X angle of 270 is the same rotation as -90 degrees about the
                            // local X axis. The crown sits 0.00599 along the child's Y axis.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixWhiteCrownDisplay,
                            childName = "Head",
                            localPos = new Vector3(0,0.00599f,0),
                            localAngles = new Vector3(270,0,0),
                            localScale = new Vector3(0.001f,0.001f,0.001f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });

            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixPoison,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // This uses the same 270 degree X rotation as the White crown, but it
                            // sits lower (0.00070 against 0.00599) and is scaled to 0.00138.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixPoisonCrownDisplay,
                            childName = "Head",
                            localPos = new Vector3(0,0.00070f,0),
                            localAngles = new Vector3(270,0,0),
                            localScale = new Vector3(0.00138f,0.00138f,0.00138f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });

            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixHaunted,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // At 0.00421 on Y, this crown sits between the Poison and White crowns
                            // and has the largest crown scale of the three, at 0.0015.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixHauntedCrownDisplay,
                            childName = "Head",
                            localPos = new Vector3(0,0.00421f,0),
                            localAngles = new Vector3(270,0,0),
                            localScale = new Vector3(0.0015f,0.0015f,0.0015f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });


            // Void attaches to the Collision child rather than to a muzzle or Head.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixVoid,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // The scale of 0.2 is 200 times the Red horns' 0.001, but it is
                            // relative to a different parent, so the two values are not directly
                            // comparable. The angles just under 360 amount to a tilt of about 7
                            // degrees on X and less than one degree on Y and Z.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixVoidDisplay,
                            childName = "Collision",
                            localPos = new Vector3(0f, 0.05299f, 0.00058f),
                            localAngles = new Vector3(352.8472f, 359.7008f, 359.7534f),
                            localScale = new Vector3(0.2f, 0.2f, 0.2f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });

            // Earth returns to one rule per muzzle, like Red and Blue.
            list.Add(new ItemDisplayRuleSet.KeyAssetRuleGroup
            {
                keyAsset = CommonDisplayReferences.AffixEarth,
                displayRuleGroup = new DisplayRuleGroup
                {
                    rules = new ItemDisplayRule[]
                    {
                        new ItemDisplayRule
                        {
                            // The angles (290, 180, 0) equal -70 degrees about X plus a half turn
                            // about Y. At 0.008, this is the largest scale among the
                            // muzzle-mounted displays.
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixEarthAntlersDisplay,
                            childName = "Muzzle1",
                            localPos = new Vector3(0,-0.00522f,-0.0003f),
                            localAngles = new Vector3(290,180,0),
                            localScale = new Vector3(0.008f,0.008f,0.008f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixEarthAntlersDisplay,
                            childName = "Muzzle2",
                            localPos = new Vector3(0,-0.00522f,-0.0003f),
                            localAngles = new Vector3(290,180,0),
                            localScale = new Vector3(0.008f,0.008f,0.008f),
                            limbMask = LimbFlags.None,
                        },
                        new ItemDisplayRule
                        {
                            ruleType = ItemDisplayRuleType.ParentedPrefab,
                            followerPrefab = CommonDisplayReferences.AffixEarthAntlersDisplay,
                            childName = "Muzzle3",
                            localPos = new Vector3(0,-0.00522f,-0.0003f),
                            localAngles = new Vector3(290,180,0),
                            localScale = new Vector3(0.008f,0.008f,0.008f),
                            limbMask = LimbFlags.None,
                        }
                    }
                }
            });

            // ToArray copies the list, so groups added to list after this line do not change this
            // set. The copy holds everything the static list contains at this moment, not only the
            // seven groups added above.
            idrsSigmaConstruct.keyAssetRuleGroups = list.ToArray();

            return idrsSigmaConstruct;
        }

    }
}
