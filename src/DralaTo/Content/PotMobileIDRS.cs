/*
 * Builds the display rules that attach affix prefabs to a model through its child named "Base".
 * GetIDRS returns a set of seven groups, each keyed by an affix asset from
 * CommonDisplayReferences. Each group holds one or two ParentedPrefab rules that give a prefab
 * plus an offset, rotation and scale relative to that child. Nothing is cached, and no state is
 * shared between calls.
 */
using RoR2;
using Spikestrip2_0.Core;
using UnityEngine;

namespace DralaTo.Content
{
    /// <summary>
    /// Has no instance state; its only member is the static factory below.
    /// </summary>
    public class PotMobileIDRS
    {
        /// <summary>
        /// Each call builds and returns a new set. Nothing here attaches it to a model, so the
        /// caller must do that.
        /// </summary>
        public static ItemDisplayRuleSet GetIDRS()
        {
            // ItemDisplayRuleSet is a Unity ScriptableObject, so it is made with CreateInstance
            // rather than a constructor.
            ItemDisplayRuleSet idrs = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            // Seven groups holding nine rules in all: two each for AffixRed and AffixBlue, and one
            // each for the other five keys.
            idrs.keyAssetRuleGroups = new ItemDisplayRuleSet.KeyAssetRuleGroup[]
            {
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    // The two horn rules mirror each other. The second negates the x position
                    // (-0.88359 becomes 0.88359) and the x scale (0.77906 becomes -0.77906), which
                    // flips the same prefab to the other side of the model.
                    keyAsset = CommonDisplayReferences.AffixRed,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // childName must match a child that the model exposes by that
                                // name. If it doesn't, the rule has nothing to parent the prefab
                                // to. Every rule in this set uses "Base".
                                followerPrefab = CommonDisplayReferences.AffixRedHornDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(-0.88359f, 0.94198f, 2.43068f),
                                localAngles = new Vector3(356.5854f, 170.5019f, 341.4054f),
                                localScale = new Vector3(0.77906f, 0.77906f, 0.77906f)
                            },
                            new ItemDisplayRule
                            {
                                followerPrefab = CommonDisplayReferences.AffixRedHornDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0.88359f, 0.94198f, 2.43068f),
                                localAngles = new Vector3(356.5854f, 190f, 19.49145f),
                                localScale = new Vector3(-0.77906f, 0.77906f, 0.77906f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixWhite,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // A single crown, scaled down uniformly to 0.24473 and set 3.41
                                // units along the child's z axis.
                                followerPrefab = CommonDisplayReferences.AffixWhiteCrownDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, 0.31566f, 3.41049f),
                                localAngles = new Vector3(1.92298f, 0.13519f, 185.022f),
                                localScale = new Vector3(0.24473f, 0.24473f, 0.24473f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixBlue,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // Two copies of the same horn prefab sit on the centre line (x =
                                // 0). They are stacked at y 1.0708 and y 0.21005 with scales
                                // 1.55276 and 1.03231, so one is drawn larger above the other.
                                followerPrefab = CommonDisplayReferences.AffixBlueHornDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, 1.0708f, 2.83309f),
                                localAngles = new Vector3(355.3744f, 0f, 180f),
                                localScale = new Vector3(1.55276f, 1.55276f, 1.55276f)
                            },
                            new ItemDisplayRule
                            {
                                followerPrefab = CommonDisplayReferences.AffixBlueHornDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, 0.21005f, 2.84763f),
                                localAngles = new Vector3(0f, 0f, 180f),
                                localScale = new Vector3(1.03231f, 1.03231f, 1.03231f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixPoison,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // A single crown sits almost exactly on the child's centre line,
                                // 2.85 units along z, with a uniform scale of 0.35079.
                                followerPrefab = CommonDisplayReferences.AffixPoisonCrownDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, -0.00003f, 2.84774f),
                                localAngles = new Vector3(0f, 0f, 1f),
                                localScale = new Vector3(0.35079f, 0.35079f, 0.35079f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixHaunted,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // A single crown sits slightly below the child's origin, at y
                                // -0.10108 and 3.3 units along z. It is rotated 180 degrees about
                                // z, like most rules here.
                                followerPrefab = CommonDisplayReferences.AffixHauntedCrownDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, -0.10108f, 3.29707f),
                                localAngles = new Vector3(6.83707f, 0f, 180f),
                                localScale = new Vector3(0.49848f, 0.49848f, 0.49848f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixEarth,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // This antlers display is scaled by 5.54461, far larger than any
                                // other rule in the set. Shrinking the model's child would not
                                // change that.
                                followerPrefab = CommonDisplayReferences.AffixEarthAntlersDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, -0.00008f, 2.81019f),
                                localAngles = new Vector3(61.29994f, 180f, 181f),
                                localScale = new Vector3(5.54461f, 5.54461f,5.54461f)
                            }
                        }
                    }
                },
                new ItemDisplayRuleSet.KeyAssetRuleGroup
                {
                    keyAsset = CommonDisplayReferences.AffixVoid,
                    displayRuleGroup = new DisplayRuleGroup
                    {
                        rules = new ItemDisplayRule[]
                        {
                            new ItemDisplayRule
                            {
                                // A single display is lifted 1.72 units up and tilted about 29
                                // degrees around x.
                                followerPrefab = CommonDisplayReferences.AffixVoidDisplay,
                                ruleType = ItemDisplayRuleType.ParentedPrefab,
                                childName = "Base",
                                localPos = new Vector3(0f, 1.72267f, 2.14544f),
                                localAngles = new Vector3(29.02781f, 0f, 1f),
                                localScale = new Vector3(1.91415f, 1.91416f, 1.91415f)
                            }
                        }
                    }
                }
            };
            // The caller gets the new instance. Each call returns a different object.
            return idrs;
        }
    }
}
