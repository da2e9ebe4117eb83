/*
 * Defines an item whose behaviour is flagged server-only and periodically launches a spike
 * projectile from the holder's item display, or from its core if no display is found. The
 * projectile falls under gravity and becomes a damage zone. That zone removes itself once it has
 * counted maximumHitCount hits or its 120 second lifetime runs out. Init must run before any spike
 * is fired, because it builds the effect, visual and projectile prefabs that FireSingle and the
 * projectile's components read from static fields. FireSingle reads the display positions set by
 * PopulateItemDisplayRules to choose where each spike starts.
 */
using RoR2;
using System;
using R2API;
using UnityEngine;
using System.Collections.Generic;
using Rewired.ComponentControls.Effects;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;
using RoR2.Projectile;
using Spikestrip2_0.Core;
using static Spikestrip2_0.Core.SpikestripUtil;
using Rewired.HID;

namespace DralaTo.Content
{
    // Inherit from ItemBase(pass the type that inherits ItemBase itself as the type argument T) 
    // for all required methods to be run automatically(ItemBase already inherits from ContentEntry)  
    public class PermaSpike : ItemBase<PermaSpike>
    {
        /// <summary>
        /// Hit cap copied into each zone's maxHits in Init and also used in ItemDescription: 16 *
        /// 1.25 * 100 gives 2000%, and 16 * 0.5 * 100 gives 800% per stack.
        /// </summary>
        public static int maximumHitCount = 16;

        /// <summary>
        /// Per-body item behaviour. body and stack come from CharacterBody.ItemBehavior, so each
        /// holder keeps its own timer.
        /// </summary>
        public class PermaSpikeBehaviourServer : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Accumulated physics time since the last shot. It is lowered by one interval per shot
            /// rather than cleared.
            /// </summary>
            private float fireTimer;

            private void FixedUpdate()
            {
                fireTimer += Time.fixedDeltaTime;
                // Attack speed divides the 5 second base. At attack speed 1 a spike fires every 5
                // s; at 2 it fires every 2.5 s.
                float fireInterval = baseFireInterval / body.attackSpeed;
                if (fireTimer >= fireInterval)
                {
                    // Subtracting keeps the leftover time, so the average rate matches the
                    // interval. At most one spike fires per physics step; any excess stays in the
                    // timer for the following steps.
                    fireTimer -= fireInterval;
                    FireSingle();
                }
            }

            /// <summary>
            /// Picks an origin and direction, widens the spread when the direction points away from
            /// the body's back, scales damage by stack count, and spawns one projectile.
            /// </summary>
            public void FireSingle()
            {
                // Falls back to the body's root transform when it has no core transform. This
                // transform supplies both the default direction and the backward reference used
                // below.
                Transform coreTransform = body.coreTransform == null ? body.transform : body.coreTransform;
                Vector3 facingDirection = coreTransform.up; // upward projecting spikestrips for lore reason
                Vector3 position = body.corePosition;
                ModelLocator modelLocator = body.modelLocator;
                // When the holder's model shows this item as a parented display, the spike starts
                // from that display and points along its up axis instead of the core.
                if (modelLocator && modelLocator.modelTransform)
                {
                    CharacterModel characterModel = modelLocator.modelTransform.GetComponent<CharacterModel>();
                    if (characterModel)
                    {
                        // The loop runs from the last index down to zero. If several displays
                        // match, every one spawns an effect, but the lowest-index match ends up
                        // setting position and direction.
                        for (int i = characterModel.parentedPrefabDisplays.Count - 1; i >= 0; i--)
                        {
                            if (characterModel.parentedPrefabDisplays[i].itemIndex == instance.ItemDef.itemIndex)
                            {
                                GameObject displayObj = characterModel.parentedPrefabDisplays[i].instance;
                                facingDirection = displayObj.transform.up;
                                position = displayObj.transform.position;

                                // The spawn effect is sent to clients (transmit is true) at scale
                                // 1.5.
                                EffectManager.SpawnEffect(spawnEffectPrefab, new EffectData
                                {
                                    origin = displayObj.transform.position,
                                    scale = 1.5f
                                }, true);
                            }
                        }
                    }
                }

                // detect if body is looking downward and apply spread to stop strips from just shooting into the fucking floor.
                float angle = Vector3.Angle(-coreTransform.forward, facingDirection);
                // The angle is measured from the body's backward direction. 0 degrees means the
                // spike points straight back; 90 or more clamps to 1.
                float looking01 = Mathf.Clamp01(angle / 90f);
                // Spread grows linearly up to 45 degrees. For example, an angle of 45 gives
                // looking01 = 0.5 and a spread of 22.5 degrees.
                float spread = Mathf.Lerp(0, 45, looking01);
                // The spread is passed as the maximum spread, with a minimum of zero and unit yaw
                // and pitch scales.
                Vector3 projectileForward = Util.ApplySpread(facingDirection, 0f, spread, 1f, 1f, 0f, 0f);

                // Damage is body.damage * (1.25 + (stack - 1) * 0.5). One stack gives 1.25x and
                // three stacks give 2.25x. The zone's damageCoefficient of 1, set in Init, leaves
                // this value unchanged per tick.
                FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                {
                    crit = body.RollCrit(),
                    damage = body.damage * (damageCoef + (stack - 1) * stackingDamageCoef),
                    owner = body.gameObject,
                    position = position,
                    rotation = Quaternion.LookRotation(projectileForward),
                    projectilePrefab = projectilePrefab,
                    force = 0f,
                    speedOverride = 20f,
                    useSpeedOverride = true,
                    damageTypeOverride = DamageType.SlowOnHit
                };

                // Launches at a fixed speed of 20 with no knockback force. Hits from the zone
                // apply the SlowOnHit damage type.
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
            }

            /// <summary>
            /// These tuning statics are also read by ItemDescription, so changing them changes the
            /// displayed text.
            /// </summary>
            public static float baseFireInterval = 5f;
            public static float damageCoef = 1.25f;
            public static float stackingDamageCoef = 0.5f;
        }

        /// <summary>
        /// Damage zone that counts every hurtbox hit across its overlap attacks and destroys the
        /// projectile when the count or the lifetime limit is reached.
        /// </summary>
        public class PermaSpikeDotZone : ProjectileDotZone
        {
            /// <summary>
            /// Default of 30, overwritten to maximumHitCount (16) on the prefab in Init.
            /// </summary>
            public int maxHits = 30;
            public GameObject destroyEffect;
            public float destroyEffectScale = 1f;

            /// <summary>
            /// Running total of hit entries returned by each fire. A target hit again after an
            /// overlap reset counts again. At 10 fires per second, one enemy standing in the zone
            /// uses up 16 hits in about 1.6 s.
            /// </summary>
            private int hitCount;

            public void FixedUpdate()
            {
                // Only the server advances timers, deals damage and counts hits. Clients leave
                // this step immediately.
                if (!NetworkServer.active)
                {
                    return;
                }
                totalStopwatch += Time.fixedDeltaTime;
                resetStopwatch += Time.fixedDeltaTime;
                fireStopwatch += Time.fixedDeltaTime;
                // ResetOverlap clears the set of already-hit targets so they can be struck again.
                // With resetFrequency 10, this happens every 0.1 s.
                if (resetStopwatch >= 1f / resetFrequency)
                {
                    ResetOverlap();
                    resetStopwatch -= 1f / resetFrequency;
                }
                // With fireFrequency 10, the overlap attack fires every 0.1 s. The list collects
                // the hurtboxes it hit on that fire.
                if (fireStopwatch >= 1f / fireFrequency)
                {
                    List<HurtBox> list = new List<HurtBox>();
                    attack.Fire(list);
                    hitCount += list.Count;
                    fireStopwatch -= 1f / fireFrequency;
                }
                // Either limit ends the zone. A lifetime of zero or less turns off the timeout and
                // leaves only the hit cap.
                if ((lifetime > 0f && totalStopwatch >= lifetime) || hitCount >= maxHits)
                {
                    // The destroy effect is shown to clients at destroyEffectScale, which Init
                    // sets to 2.
                    EffectManager.SpawnEffect(destroyEffect, new EffectData
                    {
                        origin = transform.position,
                        scale = destroyEffectScale
                    }, true);

                    // onEnd listeners are invoked before the object is destroyed.
                    onEnd.Invoke();

                    if (!string.IsNullOrEmpty(soundLoopStopString))
                    {
                        Util.PlaySound(soundLoopStopString, gameObject);
                    }

                    // Destroying the projectile also triggers
                    // InstantiatePermaSpikeVisual.OnDestroy, which removes the unparented visual.
                    UnityEngine.Object.Destroy(gameObject);
                }
            }
        }

        /// <summary>
        /// Spawns the spike model with plain Instantiate, so every game instance that has the
        /// projectile builds its own unnetworked copy and keeps it positioned under the projectile.
        /// </summary>
        public class InstantiatePermaSpikeVisual : MonoBehaviour
        {
            /// <summary>
            /// Shared by all instances. The visual sits half a unit below the projectile.
            /// </summary>
            public static Vector3 offset = Vector3.down * 0.5f;

            public GameObject visualInstance;

            private void Start()
            {
                // Requires permaSpikeVisualPrefab, set in Init. The model is oriented to face
                // world up.
                visualInstance = UnityEngine.Object.Instantiate(permaSpikeVisualPrefab, transform.position + offset, Util.QuaternionSafeLookRotation(Vector3.up));
                // A random yaw about world up makes piles look different from one another.
                visualInstance.transform.Rotate(Vector3.up, UnityEngine.Random.Range(0f, 360f), Space.World);
                // Init left the prefab's indicator without a team filter. Here it takes the
                // projectile's own TeamFilter so it shows the owner's team. This needs a
                // TeamAreaIndicator child on the visual and a TeamFilter on the projectile.
                visualInstance.GetComponentInChildren<TeamAreaIndicator>().teamFilter = base.GetComponent<TeamFilter>();
            }

            private void Update()
            {
                // The visual is not parented to the projectile, so it is moved every frame. This
                // step is skipped once the visual no longer exists.
                if (visualInstance)
                {
                    visualInstance.transform.position = transform.position + offset;
                }
            }

            /// <summary>
            /// Removes the visual together with the projectile, so no orphaned model is left
            /// behind.
            /// </summary>
            private void OnDestroy()
            {
                if (visualInstance)
                {
                    UnityEngine.Object.Destroy(visualInstance);
                }
            }
        }

        /// <summary>
        /// Declared but not assigned in Init. Init sets the projectile's ghostPrefab to null.
        /// </summary>
        public static GameObject projectileGhostPrefab; // not needed probably, but I've left it here in case something like a hitboxgroup needs it

        /// <summary>
        /// Assigned in Init and read by InstantiatePermaSpikeVisual.Start.
        /// </summary>
        public static GameObject permaSpikeVisualPrefab;
        /// <summary>
        /// Assigned in Init and read by FireSingle.
        /// </summary>
        public static GameObject projectilePrefab;

        /// <summary>
        /// destroyEffectPrefab and impactEffectPrefab are handed to the dot zone in Init.
        /// spawnEffectPrefab is used by FireSingle at each matching display.
        /// </summary>
        public static GameObject destroyEffectPrefab;
        public static GameObject impactEffectPrefab;
        public static GameObject spawnEffectPrefab;

        public override string ItemToken { get => "PERMASPIKE"; }

        public override string ItemName { get => "Perma-Spike Factory"; }

        public override string ItemPickup { get => "Produce near-permanent spike piles for massive damage."; }

        /// <summary>
        /// Built from the tuning statics each time it is read. With the current values it shows
        /// 2000% and +800% per stack.
        /// </summary>
        public override string ItemDescription { get => "Slowly produce <style=cIsUtility>near-permanent</style> spike piles that deal up to <style=cIsDamage>" + (maximumHitCount * PermaSpikeBehaviourServer.damageCoef * 100) + "%</style>" +
                                                                                            " <style=cStack>(+" + (maximumHitCount * PermaSpikeBehaviourServer.stackingDamageCoef * 100) + "% per stack)</style> base damage each. " +
                                                                                            "Production rate <style=cIsDamage>increases with attack speed</style>."; }

        public override string ItemLore { get => null; }

        public override ItemTier Tier { get => ItemTier.Tier3; }

        public override ItemTag[] ItemTags { get => new ItemTag[] { ItemTag.Damage, ItemTag.Utility }; }

        /// <summary>
        /// The icon is loaded from the asset bundle on every read of this property.
        /// </summary>
        public override Sprite ItemIconSprite { get => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texPermaSpikeIcon.png"); }

        public override Type ItemBehaviour { get => typeof(PermaSpikeBehaviourServer); }
        public override bool ServerOnlyBehaviour { get => true; }

        /// <summary>
        /// Builds all prefabs after base.Init. The effect prefabs are created first because the dot
        /// zone setup further down stores references to them.
        /// </summary>
        public override void Init()
        {
            base.Init();

            // Clones an existing effect as a non-networked prefab, swaps its sound, and registers
            // the clone as an effect so it can be spawned through EffectManager.
            destroyEffectPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/CryoCanisterExplosionPrimary"), "PermaSpikeDestructionEffect", false);
            destroyEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_item_use_recycler";

            ContentAddition.AddEffect(destroyEffectPrefab);

            impactEffectPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/Hitspark1"), "PermaSpikeImpactEffect", false);
            impactEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_merc_shift_slice";

            ContentAddition.AddEffect(impactEffectPrefab);

            spawnEffectPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/BehemothVFX"), "PermaSpikeSpawnedEffect", false);
            spawnEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_MULT_m2_main_explode";

            ContentAddition.AddEffect(spawnEffectPrefab);

            // Takes only the team indicator child from the spore grenade zone, found by its
            // hierarchy path. If that path is missing, the .gameObject access fails.
            GameObject permaSpikeTeamIndicatorPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/SporeGrenadeProjectileDotZone").transform.Find("FX/ScaledOnImpact/TeamAreaIndicator, GroundOnly").gameObject, "PermaSpikeTeamIndicator", false);

            // The model is scaled to 0.3. Children added later inherit that scale.
            permaSpikeVisualPrefab = UpdateGameObjectShader(PrefabAPI.InstantiateClone(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("mdlPermaSpike.prefab"), "mdlPermaSpike", false));
            permaSpikeVisualPrefab.transform.localScale = Vector3.one * 0.3f;
            permaSpikeVisualPrefab.transform.localPosition = new Vector3(0, 0,  - 0.5f);

            // On spawn the model grows from 0.4 to full size over 0.2 s.
            ObjectScaleCurve idleScaleEffect = permaSpikeVisualPrefab.AddComponent<ObjectScaleCurve>();
            idleScaleEffect.useOverallCurveOnly = true;
            idleScaleEffect.timeMax = 0.2f;
            idleScaleEffect.overallCurve = AnimationCurve.EaseInOut(0, 0.4f, 1, 1);

            // The trigger box is not used for collisions. DitherModel uses it as its bounds.
            // Because of the parent's 0.3 scale, the 2-unit box spans 0.6 world units.
            BoxCollider ditherCollider = permaSpikeVisualPrefab.AddComponent<BoxCollider>();
            ditherCollider.size = new Vector3(2, 2, 2);
            ditherCollider.isTrigger = true;

            MeshRenderer ditheredMeshRenderer = permaSpikeVisualPrefab.GetComponent<MeshRenderer>();
            // Reading .material here affects the material on the prefab's renderer, which clones
            // of the prefab then use.
            ditheredMeshRenderer.material.SetFloat("_SpecularStrength", 0.5f);

            DitherModel ditherModel = permaSpikeVisualPrefab.AddComponent<DitherModel>();
            ditherModel.bounds = ditherCollider;
            ditherModel.renderers = new Renderer[] { ditheredMeshRenderer };

            // Parented so the indicator appears with each visual. A local scale of 9 under the 0.3
            // parent gives a world scale of 2.7.
            permaSpikeTeamIndicatorPrefab.transform.SetParent(permaSpikeVisualPrefab.transform);
            permaSpikeTeamIndicatorPrefab.transform.localPosition = Vector3.zero;
            permaSpikeTeamIndicatorPrefab.transform.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward);
            permaSpikeTeamIndicatorPrefab.transform.localScale = 9 * Vector3.one;

            // Cleared on the prefab so each spawned copy receives its projectile's filter in
            // InstantiatePermaSpikeVisual.Start.
            permaSpikeTeamIndicatorPrefab.GetComponent<TeamAreaIndicator>().teamFilter = null;

            // Start prepping the info for the the Projectile cameo
            projectilePrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/projectiles/LunarSecondaryProjectile"), "PermaSpikeProjectile", true);

            // Removes the cloned source's explosion and fuse components, so the dot zone added
            // below is the projectile's damage source.
            UnityEngine.Object.Destroy(projectilePrefab.GetComponent<ProjectileExplosion>());
            UnityEngine.Object.Destroy(projectilePrefab.GetComponent<ProjectileFuse>());

            Rigidbody landRigidbody = projectilePrefab.GetComponent<Rigidbody>();
            // Gravity makes the spike, launched at speed 20, arc down and come to rest on the
            // ground.
            landRigidbody.useGravity = true;
            RigidbodySoundOnImpact rigidbodySoundOnImpact = projectilePrefab.GetComponent<RigidbodySoundOnImpact>();
            rigidbodySoundOnImpact.networkedSoundEvent = nseFromString("Play_char_land");
            ProjectileController projectileController = projectilePrefab.GetComponent<ProjectileController>();
            projectileController.flightSoundLoop = null;
            projectileController.startSound = "";
            projectileController.ghostPrefab = null;
            // Each zone hit uses a proc coefficient of 0.2.
            projectileController.procCoefficient = 0.2f;
            ProjectileSimple projectileSimple = projectilePrefab.GetComponent<ProjectileSimple>();
            // A 999 s lifetime keeps ProjectileSimple from ending the projectile before the zone's
            // own 120 s limit.
            projectileSimple.lifetime = 999f;

            ProjectileDotZone originalDotZone = projectilePrefab.GetComponent<ProjectileDotZone>();
            // The source dot zone is removed so only PermaSpikeDotZone runs its timers and
            // attacks.
            UnityEngine.Object.Destroy(originalDotZone);

            // Fire and reset both run at 10 per second, so a target still inside is struck on
            // every tick until the 16-hit cap or 120 s passes.
            PermaSpikeDotZone permaSpikeDotZone = projectilePrefab.AddComponent<PermaSpikeDotZone>();
            permaSpikeDotZone.damageCoefficient = 1f;
            permaSpikeDotZone.destroyEffect = destroyEffectPrefab;
            permaSpikeDotZone.destroyEffectScale = 2f;
            permaSpikeDotZone.fireFrequency = 10f;
            permaSpikeDotZone.forceVector = Vector3.zero;
            permaSpikeDotZone.impactEffect = impactEffectPrefab;
            permaSpikeDotZone.lifetime = 120f;
            permaSpikeDotZone.maxHits = maximumHitCount;

            permaSpikeDotZone.overlapProcCoefficient = 1f;
            permaSpikeDotZone.resetFrequency = 10f;

            // Every spawned projectile creates its own visual through this component.
            projectilePrefab.AddComponent<InstantiatePermaSpikeVisual>();

            // Registers the projectile as content. The next call registers it as a network prefab
            // so clients can spawn it.
            ContentAddition.AddProjectile(projectilePrefab);

            // projectiles need to be registered per client OR you could use hooks(iirc)
            PrefabAPI.RegisterNetworkPrefab(projectilePrefab);
        }

        /// <summary>
        /// The pickup and display share a single object. Two gears on it spin in opposite
        /// directions at the slow speed of ±60.
        /// </summary>
        public override void AssignItemModels()
        {
            ItemPickupModel = UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("DisplaySpactory.prefab"));

            RotateAroundAxis rotateAroundGear1 = ItemPickupModel.transform.Find("Gear1").gameObject.AddComponent<RotateAroundAxis>();
            rotateAroundGear1.fastRotationSpeed = 120;
            rotateAroundGear1.slowRotationSpeed = 60;
            rotateAroundGear1.relativeTo = Space.Self;
            rotateAroundGear1.rotateAroundAxis = RotateAroundAxis.RotationAxis.Y;
            rotateAroundGear1.speed = RotateAroundAxis.Speed.Slow;
            RotateAroundAxis rotateAroundGear2 = ItemPickupModel.transform.Find("Gear2").gameObject.AddComponent<RotateAroundAxis>();
            rotateAroundGear2.fastRotationSpeed = -120;
            rotateAroundGear2.slowRotationSpeed = -60;
            rotateAroundGear2.relativeTo = Space.Self;
            rotateAroundGear2.rotateAroundAxis = RotateAroundAxis.RotationAxis.Y;
            rotateAroundGear2.speed = RotateAroundAxis.Speed.Slow;

            // Assigning ItemDisplayModel the same object means the ItemDisplay component added
            // next is on the pickup model too.
            ItemDisplayModel = ItemPickupModel;

            ItemDisplay itemDisplayComponent = ItemDisplayModel.AddComponent<ItemDisplay>();

            // Renderer infos come from the model's renderers so the display can be handled like
            // other item displays.
            itemDisplayComponent.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel);
        }

        /// <summary>
        /// Each entry, keyed by body model name, parents the display model to a named child with a
        /// local position, angles and scale. FireSingle later uses these parented instances as
        /// spawn points and spin axes for spikes.
        /// </summary>
        public override void PopulateItemDisplayRules(R2API.ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new[] { new ItemDisplayRule
            {
                ruleType = ItemDisplayRuleType.ParentedPrefab,
                followerPrefab = ItemDisplayModel,
                childName = "Chest",
                localPos = new Vector3(0.02125F, 0.29282F, -0.27626F),
                localAngles = new Vector3(284.7305F, 6.42226F, 350.2798F),
                localScale = new Vector3(0.03225F, 0.03225F, 0.03225F)
            }
            });

            itemDisplayRuleDict.Add("mdlHuntress", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.15123F, 0.07813F, -0.09049F),
                    localAngles = new Vector3(0F, 35.01055F, 254.2948F),
                    localScale = new Vector3(0.0295F, 0.0295F, 0.0295F)
                }
            });

            itemDisplayRuleDict.Add("mdlToolbot", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.02351F, 1.23755f, -2.83764F),
                    localAngles = new Vector3(358.5504F, 270.2298F, 94.39895F),
                    localScale = new Vector3(0.27846F, 0.27846F, 0.27846F)
                }
            });

            itemDisplayRuleDict.Add("mdlEngi", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.01912F, 0.25917F, -0.4138F),
                    localAngles = new Vector3(2.90796F, 90.45725F, 279.1638F),
                    localScale = new Vector3(0.04097F, 0.04097F, 0.04097F)
                },
            });

            itemDisplayRuleDict.Add("mdlMage", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.00255F, 0.13168F, -0.41747F),
                    localAngles = new Vector3(2.08449F, 269.7406F, 78.52254F),
                    localScale = new Vector3(0.03492F, 0.03492F, 0.03492F)
                }
            });

            itemDisplayRuleDict.Add("mdlMerc", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00367F, 0.15076F, -0.28886F),
                    localAngles = new Vector3(1.85309F, 272.9712F, 82.36889F),
                    localScale = new Vector3(0.0339F, 0.0339F, 0.0339F)
                }
            });

            itemDisplayRuleDict.Add("mdlTreebot", new[]
            {
                new ItemDisplayRule
                {
                    // This body has no Chest entry here, so the display is parented to
                    // PlatformBase.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "PlatformBase",
                    localPos = new Vector3(-0.00367F, 0.25925F, -0.9625F),
                    localAngles = new Vector3(270.8075F, 112.2631F, 247.4078F),
                    localScale = new Vector3(0.09746F, 0.09746F, 0.09746F)
                }
            });

            itemDisplayRuleDict.Add("mdlLoader", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00058F, 0.1337F, -0.42667F),
                    localAngles = new Vector3(1.52349F, 269.2571F, 77.58772F),
                    localScale = new Vector3(0.035F, 0.035F, 0.035F)
                }
            });

            itemDisplayRuleDict.Add("mdlCroco", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "SpineChest2",
                    localPos = new Vector3(-0.18394F, 0.95270f, -0.24538F),
                    localAngles = new Vector3(0.10063F, 269.654F, 13.89797F),
                    localScale = new Vector3(0.28828F, 0.28828F, 0.28828F)
                }
            });

            itemDisplayRuleDict.Add("mdlCaptain", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.04154F, 0.05967F, -0.3635F),
                    localAngles = new Vector3(2.97072F, 277.484F, 89.98537F),
                    localScale = new Vector3(0.03882F, 0.03882F, 0.03882F)
                }
            });

            itemDisplayRuleDict.Add("mdlBandit2", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00063F, 0.14312F, -0.22772F),
                    localAngles = new Vector3(2.18026F, 272.3965F, 97.56212F),
                    localScale = new Vector3(0.02704F, 0.02704F, 0.02704F)
                }
            });

            itemDisplayRuleDict.Add("mdlRailGunner", new[]
            {
                new ItemDisplayRule
                {
                    // Attached to the Backpack child instead of Chest.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Backpack",
                    localPos = new Vector3(0.01332F, -0.04792F, -0.20783F),
                    localAngles = new Vector3(3.45252F, 265.3984F, 92.98593F),
                    localScale = new Vector3(0.02939F, 0.02939F, 0.02939F)
                }
            });

            itemDisplayRuleDict.Add("mdlVoidSurvivor", new[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.02019F, -0.04208F, -0.28914F),
                    localAngles = new Vector3(8.48233F, 272.2287F, 117.4198F),
                    localScale = new Vector3(0.02829F, 0.02829F, 0.02829F)
                }
            });

            itemDisplayRuleDict.Add("mdlScav", new[]
            {
                new ItemDisplayRule
                {
                    // Attached to the Weapon child. The y offset of about 17 and the larger 0.43
                    // scale differ sharply from the other entries.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Weapon",
                    localPos = new Vector3(0.06079F, 17.01487F, 0.07803F),
                    localAngles = new Vector3(2.24629F, 273.3501F, 0.08317F),
                    localScale = new Vector3(0.43131F, 0.43131F, 0.43131F)
                }
            });

            itemDisplayRuleDict.Add("mdlEngiTurret", new[]
            {
                new ItemDisplayRule
                {
                    // Attached to Head, with a plain 270 degree yaw.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.00058F, 1.28464f, -0.23108F),
                    localAngles = new Vector3(0f, 270f, 0f),
                    localScale = new Vector3(0.14161f, 0.14161f, 0.14161f)
                }
            });
        }
    }
}
