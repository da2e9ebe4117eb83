/*
 * Defines a lunar vault chest that the director spawns from the Chests category, built by cloning
 * and restyling game prefabs, and runs an unlock sequence over the network. A purchase on the
 * server marks the vault unavailable, tells clients through SyncLunarVaultAvailable, and moves the
 * "Main" state machine from Idle to LunarVaultActivation and then LunarVaultOpening. The opening
 * state counts charge time only while the interaction is unlocked and writes the percent and
 * locked flag into LunarVaultBehaviour. The objective tracker and the floating indicator read
 * those values, and when the state exits, the server drops the lunar coin pickup. AssignPrefab
 * must run before any vault spawns, because the states look up child objects by the names it
 * creates.
 */
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using EntityStates;
using static EntityStates.LunarGolem.Shell;
using RoR2.Hologram;
using R2API.Networking;
using R2API.Networking.Interfaces;
using TMPro;
using UnityEngine.Networking;
using RoR2.UI;
using EntityStates.MajorConstruct;
using RoR2.Orbs;
using System.Linq;
using Spikestrip2_0.Core;
using Spikestrip2_0.Modules;
using System.Runtime.CompilerServices;
using RoR2.Navigation;

namespace DralaTo.Content
{
    /// <summary>
    /// Each static prefab field below is filled once by AssignPrefab and shared by every spawned
    /// vault.
    /// </summary>
    public class LunarVault : InteractableBase<LunarVault>
    {
        /// <summary>
        /// Runs in the static initializer, so the BlueprintStation asset must already be loadable
        /// when this class is first touched; later code reuses the bubble material on two effects.
        /// </summary>
        public static Material matNewtBubble = LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/BlueprintStation").transform.Find("mdlBazaarBlueprintTable/BubbleMesh").GetComponent<MeshRenderer>().material;

        public static GameObject lunarVaultOpeningIndicator;
        public static GameObject openingEffect;
        public static GameObject activateEffect;

        public override string InteractableName => "Lunar Vault";

        public override void ModifySpawnCard()
        {
            base.ModifySpawnCard();

            // The card forbids nodes flagged NoChestSpawn, costs the director 5 credits and is
            // skipped while the Sacrifice artifact is on.
            InteractableSpawnCard.hullSize = HullClassification.Human;
            InteractableSpawnCard.requiredFlags = NodeFlags.None;
            InteractableSpawnCard.forbiddenFlags = NodeFlags.NoChestSpawn;
            InteractableSpawnCard.directorCreditCost = 5;
            InteractableSpawnCard.occupyPosition = true;
            InteractableSpawnCard.eliteRules = SpawnCard.EliteRules.Default;
            InteractableSpawnCard.orientToFloor = true;
            InteractableSpawnCard.slightlyRandomizeOrientation = false;
            InteractableSpawnCard.skipSpawnWhenSacrificeArtifactEnabled = true;

        }

        public override void ModifyDirectorCardAndAddInteractable()
        {
            base.ModifyDirectorCardAndAddInteractable();

            DirectorCard.selectionWeight = 1;
            // Registers the card under the director's "Chests" category with weight 1, so the
            // vault competes with ordinary chests for spawn slots.
            AddInteractable("Chests", null);
        }

        public override void SetHooks()
        {
            // A global hook: it runs for every PurchaseInteraction in the game, not only for
            // vaults.
            On.RoR2.PurchaseInteraction.GetInteractability += PurchaseInteraction_GetInteractability;
        }

        /// <summary>
        /// Objects with no LunarVaultBehaviour fall through to the original result. For a vault,
        /// available is set false on purchase (and copied to clients by the sync message), so it
        /// shows as Disabled everywhere without touching the PurchaseInteraction's own
        /// availability.
        /// </summary>
        private static Interactability PurchaseInteraction_GetInteractability(On.RoR2.PurchaseInteraction.orig_GetInteractability orig, PurchaseInteraction self, Interactor activator)
        {
            LunarVaultBehaviour lunarVaultBehaviour = self.gameObject.GetComponent<LunarVaultBehaviour>();
            if (lunarVaultBehaviour && !lunarVaultBehaviour.available)
            {
                return Interactability.Disabled;
            }
            return orig(self, activator);
        }

        #region Prefab
        public static void EffectPrefabs()
        {
            // The clone gets a new sound, 1.5x scale and the bubble material on its inward
            // shockwave; it is spawned at the pickup display when the opening state exits.
            openingEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/CleanseEffect"), "LunarVaultOpenEffect", false);
            EffectComponent effectComponent = openingEffect.GetComponent<EffectComponent>();
            effectComponent.soundName = "Play_lunar_wisp_death";
            openingEffect.transform.localScale = Vector3.one * 1.5f;
            openingEffect.transform.Find("ShockwaveIn").gameObject.GetComponent<ParticleSystemRenderer>().material = matNewtBubble;
            ContentAddition.AddEffect(openingEffect);

            activateEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/MonstersOnShrineUse"), "LunarVaultActivateEffect", false);
            EffectComponent effectComponentA = activateEffect.GetComponent<EffectComponent>();
            effectComponentA.soundName = "";
            activateEffect.transform.Find("Rings").gameObject.GetComponent<ParticleSystemRenderer>().material = matNewtBubble;
            // Removes three child particle systems so that only the recoloured rings and the light
            // remain.
            UnityEngine.Object.Destroy(activateEffect.transform.Find("BlastDark_Ps").gameObject);
            UnityEngine.Object.Destroy(activateEffect.transform.Find("Chunks01_Ps").gameObject);
            UnityEngine.Object.Destroy(activateEffect.transform.Find("Chunks01_Ps (1)").gameObject);
            Light light = activateEffect.GetComponentInChildren<Light>();
            light.intensity *= 0.75f;
            // Each red and green channel is one minus a constant, giving about (0.604, 0.675,
            // 1.0), a pale blue; the same tint is used for the indicator sprites.
            light.color = new Color(1f - 0.3960784f, 1f - 0.3254902f, 1f - 0f);
            ContentAddition.AddEffect(activateEffect);
        }

        public static void OpeningIndicatorPrefab()
        {
            GameObject original = LegacyResourcesAPI.Load<GameObject>("prefabs/positionindicators/PillarChargingPositionIndicator");
            // The colour fields are read from the original asset's controller, not the clone's, so
            // they stay readable after the clone's controller is destroyed below.
            ChargeIndicatorController chargeIndicatorController = original.GetComponent<ChargeIndicatorController>();
            lunarVaultOpeningIndicator = PrefabAPI.InstantiateClone(original, "LunarVaultOpeningIndicator", false);
            // The stock charge controller is replaced by LunarVaultOpeningIndicatorController,
            // which takes its progress from a vault instead of a holdout zone.
            UnityEngine.Object.Destroy(lunarVaultOpeningIndicator.GetComponent<ChargeIndicatorController>());
            GameObject spriteObject = lunarVaultOpeningIndicator.transform.Find("BoingyScaler/TeleporterSprite").gameObject;
            SpriteRenderer sprite = spriteObject.GetComponent<SpriteRenderer>();
            sprite.sprite = LegacyResourcesAPI.Load<Sprite>("textures/miscicons/texUnlockIcon");
            spriteObject.transform.localScale *= 0.5f;
            RectTransform textObject = (RectTransform)spriteObject.transform.Find("TextMeshPro");
            textObject.localScale *= 2f;
            textObject.localPosition = new Vector3(0, 4, 0);
            LunarVaultOpeningIndicatorController lunarVaultOpeningIndicatorController = lunarVaultOpeningIndicator.AddComponent<LunarVaultOpeningIndicatorController>();
            // Both the main sprite and the off-screen arrow sprite are recoloured together each
            // frame by the controller.
            lunarVaultOpeningIndicatorController.iconSprites = new SpriteRenderer[]
            {
                sprite,
                lunarVaultOpeningIndicator.transform.Find("BoingyScaler/OutsideFrameArrow/Sprite").gameObject.GetComponent<SpriteRenderer>()
            };
            lunarVaultOpeningIndicatorController.chargingText = lunarVaultOpeningIndicator.GetComponentInChildren<TextMeshPro>();
            // Base and charging sprite colours are the same pale blue, so while charging only the
            // text colour changes; the flash colour is borrowed from the original text charging
            // colour.
            lunarVaultOpeningIndicatorController.spriteBaseColor = new Color(1f - 0.3960784f, 1f - 0.3254902f, 1f);
            lunarVaultOpeningIndicatorController.spriteChargedColor = chargeIndicatorController.spriteChargedColor;
            lunarVaultOpeningIndicatorController.spriteChargingColor = new Color(1f - 0.3960784f, 1f - 0.3254902f, 1f);
            lunarVaultOpeningIndicatorController.spriteFlashColor = chargeIndicatorController.textChargingColor;
            lunarVaultOpeningIndicatorController.textBaseColor = chargeIndicatorController.textBaseColor;
            lunarVaultOpeningIndicatorController.textChargingColor = chargeIndicatorController.textChargingColor;
            lunarVaultOpeningIndicatorController.disableTextWhenCharged = true;
            lunarVaultOpeningIndicatorController.disableTextWhenNotCharging = true;
            lunarVaultOpeningIndicatorController.flashFrequency = 8f;
            lunarVaultOpeningIndicatorController.flashWhenNotCharging = true;
            lunarVaultOpeningIndicator.SetActive(true);
        }

        /// <summary>
        /// The effect and indicator prefabs are built first because the states and ShopTerminal
        /// setup below refer to them. The message type and both entity states must be registered
        /// before any instance is networked.
        /// </summary>
        public override void AssignPrefab()
        {
            EffectPrefabs();
            OpeningIndicatorPrefab();

            NetworkingAPI.RegisterMessageType<SyncLunarVaultAvailable>();

            ContentAddition.AddEntityState(typeof(LunarVaultOpening), out _);
            ContentAddition.AddEntityState(typeof(LunarVaultActivation), out _);

            // {0} is filled with LunarVaultBehaviour.currentPercent by OpenLunarVaultObjective.
            LanguageAPI.Add("OBJECTIVE_LUNARVAULT_OPEN", "Open the <style=cLunarObjective>Lunar Vault</style> ({0}%)");

            // The last argument registers the clone as a networked prefab, which
            // NetworkStateMachine and the sync message's netId lookup depend on.
            InteractablePrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/BlueprintStation"), "LunarVault", true);
            UnityEngine.Object.Destroy(InteractablePrefab.GetComponent<BlueprintTerminal>());
            UnityEngine.Object.Destroy(InteractablePrefab.GetComponent<HologramProjector>());
            UnityEngine.Object.Destroy(InteractablePrefab.GetComponent<BlueprintTerminal>());
            UnityEngine.Object.Destroy(InteractablePrefab.transform.Find("HologramPivot").gameObject);
            Transform mdlTransform = InteractablePrefab.transform.Find("mdlBazaarBlueprintTable");
            // The table material is copied before tinting, so the shared BlueprintStation material
            // keeps its colour.
            Color color = new Color(205f / 255f, 228f / 255f, 1f);
            MeshRenderer meshRenderer = mdlTransform.gameObject.GetComponent<MeshRenderer>();
            Material material = UnityEngine.Object.Instantiate(meshRenderer.material);
            material.color = color;
            meshRenderer.material = material;
            GameObject displayObject = mdlTransform.transform.Find("Display").gameObject;
            Transform bubbleTransform = displayObject.transform.Find("MainBubbleMesh");
            // Only the x scale is widened to 2.5; y and z keep the source values.
            bubbleTransform.transform.localScale = new Vector3(2.5f, bubbleTransform.transform.localScale.y, bubbleTransform.transform.localScale.z);
            // The sphere collider is swapped for a solid MeshCollider built from the bubble's own
            // mesh, so the collision shape follows the widened mesh.
            UnityEngine.Object.Destroy(bubbleTransform.gameObject.GetComponent<SphereCollider>());
            MeshCollider meshCollider = bubbleTransform.gameObject.AddComponent<MeshCollider>();
            meshCollider.isTrigger = false;
            meshCollider.sharedMesh = bubbleTransform.gameObject.GetComponent<MeshFilter>().sharedMesh;
            LunarVaultBehaviour lunarVaultBehaviour = InteractablePrefab.AddComponent<LunarVaultBehaviour>();

            // actual usable thing
            GameObject PickupDisplayObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/chest/MultiShopEquipmentTerminal").GetComponentInChildren<PickupDisplay>().gameObject, "LunarVaultPickupDisplay", false);
            PickupDisplay pickupDisplay = PickupDisplayObject.GetComponent<PickupDisplay>();
            // 30 matches the start value of the spin Lerp in LunarVaultOpening.Update, so there is
            // no jump in speed when opening begins.
            pickupDisplay.spinSpeed = 30f;
            
            pickupDisplay.highlight = PickupDisplayObject.GetComponent<Highlight>();

            PickupDisplayObject.transform.SetParent(mdlTransform);
            PickupDisplayObject.transform.localPosition = new Vector3(0f, 0f, 5.15f);
            PickupDisplayObject.transform.localScale = Vector3.one * 0.97f;

            // bubbles for boying up
            MeshRenderer[] mrs = mdlTransform.gameObject.GetComponentsInChildren<MeshRenderer>();
            foreach (MeshRenderer mr in mrs)
            {
                if (mr.gameObject.name == "BubbleMesh")
                {
                    ObjectScaleCurve objectScaleCurve = mr.gameObject.AddComponent<ObjectScaleCurve>();
                    objectScaleCurve.useOverallCurveOnly = true;
                    objectScaleCurve.overallCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
                    objectScaleCurve.timeMax = 0.2f;
                    lunarVaultBehaviour.bubbles.Add(mr.gameObject);
                    mr.gameObject.SetActive(false);
                }
            }
            // BubbleParticles joins the same list so it appears with the bubbles. The opening
            // state also finds it by this path to hide it on exit.
            GameObject bubbleGameObject = mdlTransform.Find("BubbleParticles").gameObject;
            lunarVaultBehaviour.bubbles.Add(bubbleGameObject);
            bubbleGameObject.SetActive(false);

            // The clone keeps the name LunarVaultParticleObject and is parented directly to the
            // prefab root, because the opening state finds it with transform.Find by that name to
            // show and hide it.
            GameObject particleObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/MoonBatteryMass").transform.Find("Model/mdlMoonBattery/ChargingFX/InnerParticles").gameObject, "LunarVaultParticleObject", false);
            ParticleSystemRenderer particleSystemRenderer = particleObject.GetComponent<ParticleSystemRenderer>();
            Material particleMaterial = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/tracers/TracerCaptainDefenseMatrix").transform.Find("TracerHead/Flash").GetComponent<ParticleSystemRenderer>().material);
            particleMaterial.SetColor("_TintColor", new Color(15f/255f, 45f/255f, 255f/255f));
            particleSystemRenderer.material = particleMaterial;
            particleObject.transform.SetParent(InteractablePrefab.transform);
            // Points the particles straight down from 6 units above the base.
            particleObject.transform.localRotation = Util.QuaternionSafeLookRotation(Vector3.down);
            particleObject.transform.localPosition = new Vector3(0f, 6f, 0f);
            particleObject.transform.localScale = Vector3.one * 0.6f;
            particleObject.SetActive(false);

            // statemachines
            EntityStateMachine entityStateMachine = InteractablePrefab.AddComponent<EntityStateMachine>();
            entityStateMachine.customName = "Main";
            entityStateMachine.initialStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));
            entityStateMachine.mainStateType = new SerializableEntityStateType(typeof(EntityStates.Idle));

            // The NetworkStateMachine replicates state changes, so each peer runs the activation
            // and opening states locally, including sounds, effects and its own charge timer.
            NetworkStateMachine networkStateMachine = InteractablePrefab.AddComponent<NetworkStateMachine>();
            networkStateMachine.stateMachines = new EntityStateMachine[]
            {
                entityStateMachine
            };

            // shop terminal
            ShopTerminalBehavior shopTerminalBehavior = InteractablePrefab.AddComponent<ShopTerminalBehavior>();
            shopTerminalBehavior.dropTransform = PickupDisplayObject.transform;
            shopTerminalBehavior.dropVelocity = Vector3.up * 10f;
            shopTerminalBehavior.pickupDisplay = pickupDisplay;
            // No pickup is rolled automatically; LunarVaultBehaviour.Start sets a lunar coin
            // instead.
            shopTerminalBehavior.selfGeneratePickup = false;

            PurchaseInteraction purchaseInteraction = InteractablePrefab.GetComponent<PurchaseInteraction>();
            purchaseInteraction.displayNameToken = "LUNARVAULT_NAME";
            purchaseInteraction.contextToken = "LUNARVAULT_CONTEXT";
            purchaseInteraction.costType = CostTypeIndex.None;
            // A fresh event replaces any listeners cloned from the blueprint station;
            // LunarVaultBehaviour.Awake then adds OnUse as its listener.
            purchaseInteraction.onPurchase = new PurchaseEvent();
            LanguageAPI.Add(purchaseInteraction.displayNameToken, InteractableName);
            LanguageAPI.Add(purchaseInteraction.contextToken, "Open Lunar Vault");

            // Resets the model scale after the children are attached, since their local positions
            // and scales were set relative to this model.
            mdlTransform.transform.localScale = Vector3.one;
        }
        #endregion

        #region vault code
        /// <summary>
        /// Per-vault state shared between the purchase hook, the opening state, the objective
        /// tracker and the indicator controller.
        /// </summary>
        public class LunarVaultBehaviour : MonoBehaviour
        {
            public List<GameObject> bubbles = new List<GameObject>();
            /// <summary>
            /// Read by the GetInteractability hook. It changes only through SetNewAvailable on the
            /// server or the sync message on clients.
            /// </summary>
            public bool available = true;

            /// <summary>
            /// Written every fixed step by LunarVaultOpening as a whole number from 0 to 99. locked
            /// is true whenever charging is paused.
            /// </summary>
            public float currentPercent;
            public bool locked = false;

            /// <summary>
            /// Has no effect off the server. The server sets its own flag directly and broadcasts
            /// the same value to clients by the object's netId.
            /// </summary>
            public void SetNewAvailable(bool newAvailable)
            {
                if (NetworkServer.active)
                {
                    available = newAvailable;
                    new SyncLunarVaultAvailable(newAvailable, GetComponent<NetworkIdentity>().netId).Send(R2API.Networking.NetworkDestination.Clients);
                }
            }

            /// <summary>
            /// Relies on AssignPrefab having replaced onPurchase with a fresh event, so this is the
            /// only listener the prefab sets up.
            /// </summary>
            public void Awake()
            {
                PurchaseInteraction purchaseInteraction = GetComponent<PurchaseInteraction>();
                purchaseInteraction.onPurchase.AddListener(OnUse);
            }

            /// <summary>
            /// Purchase handling happens only on the server. Clients learn the new availability
            /// from the message and the new state from the NetworkStateMachine.
            /// </summary>
            public void OnUse(Interactor interactor)
            {
                if (NetworkServer.active)
                {
                    // Availability is turned off before the state change, so the vault cannot be
                    // purchased again while it is activating or opening.
                    SetNewAvailable(false);
                    EntityStateMachine entityStateMachine = GetComponent<EntityStateMachine>();
                    if (entityStateMachine)
                    {
                        entityStateMachine.SetNextState(new LunarVaultActivation());
                    }
                }
            }

            private void Start()
            {
                ShopTerminalBehavior shopTerminalBehavior = GetComponent<ShopTerminalBehavior>();
                // The catalog name selects the lunar coin pickup that the opening state's exit
                // drops.
                shopTerminalBehavior.SetPickupIndex(PickupCatalog.FindPickupIndex("LunarCoin.Coin0"), false);
                for (int i = 0; i < bubbles.Count; i++)
                {
                    ObjectScaleCurve objectScaleCurve = bubbles[i].GetComponent<ObjectScaleCurve>();
                    if (objectScaleCurve)
                    {
                        // With duration 90 and fraction 0.95, each bubble's grow time is a random
                        // value from 1 to 85.5 seconds, so bubbles fill in at staggered rates
                        // during the opening.
                        objectScaleCurve.timeMax = UnityEngine.Random.Range(1f, LunarVaultOpening.duration * LunarVaultOpening.flashAlphaFraction);
                    }
                }
            }
        }

        /// <summary>
        /// A one-second windup that reuses the Lunar Golem shell sound and effect names brought in
        /// by the static using.
        /// </summary>
        public class LunarVaultActivation : BaseState
        {
            public static float duration = 1f;

            public override void OnEnter()
            {
                base.OnEnter();
                // The effect is spawned with transmit false. Each peer enters this state through
                // the network state machine and spawns its own copy.
                Util.PlaySound(preShieldSoundString, base.gameObject);
                EffectManager.SpawnEffect(preShieldEffect, new EffectData
                {
                    origin = base.transform.position,
                    rotation = base.transform.rotation
                }, transmit: false);
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // Only the authority advances the state; other peers follow through the
                // NetworkStateMachine.
                if (base.fixedAge >= duration && base.isAuthority)
                {
                    outer.SetNextState(new LunarVaultOpening());
                }
            }

            public override void OnExit()
            {
                // The shield activation sound plays on exit, so it lines up with the switch into
                // LunarVaultOpening.
                Util.PlaySound(shieldActivateSoundString, base.gameObject);
                base.OnExit();
            }
        }

        /// <summary>
        /// The main unlock phase: 90 seconds of unlocked charge time, then the pickup drops.
        /// </summary>
        public class LunarVaultOpening : BaseState
        {
            public static float duration = 90f;
            public static float flashAlphaFraction = 0.95f;
            public static float minAlpha = 0.4f;
            /// <summary>
            /// The alpha eases from 1 at progress 0 down to 0.4 at progress 0.95; after that,
            /// Update switches to flashing.
            /// </summary>
            public static AnimationCurve alphaCurve = AnimationCurve.EaseInOut(0f, 1f, flashAlphaFraction, minAlpha);

            /// <summary>
            /// Scales to 99 instead of 100. For example, 45 s gives floor(49.5) = 49, and 90 s
            /// gives 99, so the objective never shows 100%.
            /// </summary>
            public float completionPercentage
            {
                get
                {
                    return Mathf.Clamp(Mathf.FloorToInt(this.chargingAge / LunarVaultOpening.duration * 99f), 0, 99);
                }
            }

            private float chargingAge;
            private Transform mdlTransform;

            private Material materialInstance;

            private GameObject openingIndicator;

            private PickupDisplay pickupDisplay;

            public override void OnEnter()
            {
                base.OnEnter();
                // The subscription adds this vault's objective for each player. It is removed in
                // OnExit, so it lasts only while the state is active.
                ObjectivePanelController.collectObjectiveSources += this.ObjectivePanelController_collectObjectiveSources;
                mdlTransform = transform.Find("mdlBazaarBlueprintTable");
                pickupDisplay = base.gameObject.GetComponentInChildren<PickupDisplay>();
                this.SetBubblesActive(true);
                transform.Find("LunarVaultParticleObject").gameObject.SetActive(true);
                GameObject bubbleObject = this.mdlTransform.Find("Display/MainBubbleMesh").gameObject;
                MeshRenderer renderer = bubbleObject.GetComponent<MeshRenderer>();
                // A per-vault copy of the bubble material, so changing _ExternalAlpha does not
                // affect other vaults. The copy is destroyed in OnExit.
                this.materialInstance = UnityEngine.Object.Instantiate<Material>(renderer.material);
                renderer.material = materialInstance;

                Util.PlaySound("Play_lunar_golem_attack1_aliveLoop", base.gameObject);
                // The indicator is a separate scene object, not a child of the vault, so OnExit
                // destroys it explicitly.
                this.openingIndicator = UnityEngine.Object.Instantiate<GameObject>(lunarVaultOpeningIndicator, transform.position, Quaternion.identity);
                openingIndicator.GetComponent<PositionIndicator>().targetTransform = bubbleObject.transform;
                LunarVaultOpeningIndicatorController controller = openingIndicator.GetComponent<LunarVaultOpeningIndicatorController>();
                controller.trackedLunarVaultBehaviour = GetComponent<LunarVaultBehaviour>();
            }

            private void ObjectivePanelController_collectObjectiveSources(CharacterMaster master, List<ObjectivePanelController.ObjectiveSourceDescriptor> list)
            {
                list.Add(new ObjectivePanelController.ObjectiveSourceDescriptor
                {
                    master = master,
                    objectiveType = typeof(OpenLunarVaultObjective),
                    source = base.gameObject
                });
            }

            /// <summary>
            /// Runs on every peer. Each peer keeps its own chargingAge, but only the server ends
            /// the state.
            /// </summary>
            public override void FixedUpdate()
            {
                base.FixedUpdate();
                PurchaseInteraction purchaseInteraction = GetComponent<PurchaseInteraction>();
                // Charging pauses whenever the PurchaseInteraction has a lockGameObject. The timer
                // counts unlocked time only, so locked periods extend the real wait beyond 90
                // seconds.
                bool isCharging = purchaseInteraction && !purchaseInteraction.lockGameObject;
                if (isCharging)
                {
                    this.chargingAge += Time.fixedDeltaTime;
                }
                LunarVaultBehaviour lunarVaultBehaviour = GetComponent<LunarVaultBehaviour>();
                lunarVaultBehaviour.currentPercent = this.completionPercentage;
                // locked makes both the objective text and the indicator show a paused state.
                lunarVaultBehaviour.locked = !isCharging;

                // The server returns the machine to Idle, which triggers OnExit on the server and,
                // through replication, on clients.
                if (this.chargingAge >= duration && NetworkServer.active)
                {
                    outer.SetNextStateToMain();
                }
            }

            /// <summary>
            /// Visual updates run every frame from the same chargingAge that FixedUpdate advances.
            /// </summary>
            public override void Update()
            {
                base.Update();
                float progress = Mathf.Clamp01(this.chargingAge / LunarVaultOpening.duration);
                if (this.materialInstance)
                {
                    // At progress 0.5 the alpha comes from the curve, partway between 1 and 0.4.
                    // Past 0.95 (85.5 s) it flashes between 0.4 and 0.
                    float externalAlpha = progress <= LunarVaultOpening.flashAlphaFraction ? LunarVaultOpening.alphaCurve.Evaluate(progress) : this.GetFlashingAlpha();
                    this.materialInstance.SetFloat("_ExternalAlpha", externalAlpha);
                }
                if (pickupDisplay)
                {
                    // The spin speeds up linearly from 30 to 90; at 45 s it is 60.
                    this.pickupDisplay.spinSpeed = Mathf.Lerp(30f, 90f, progress);
                }
            }

            /// <summary>
            /// Cleanup undoes everything OnEnter set up. The pickup drop and the disabling of the
            /// interaction happen only on the server.
            /// </summary>
            public override void OnExit()
            {
                if (this.openingIndicator)
                {
                    UnityEngine.Object.Destroy(this.openingIndicator);
                }
                Util.PlaySound("Stop_lunar_golem_attack1_aliveLoop", base.gameObject);
                transform.Find("LunarVaultParticleObject").gameObject.SetActive(false);
                ObjectivePanelController.collectObjectiveSources -= this.ObjectivePanelController_collectObjectiveSources;
                // The pickup is dropped before it is cleared with SetNoPickup, so the lunar coin
                // leaves through dropTransform with the upward velocity set in AssignPrefab.
                if (NetworkServer.active)
                {
                    base.GetComponent<PurchaseInteraction>().SetAvailable(false);
                    base.GetComponent<ShopTerminalBehavior>().DropPickup();
                    base.GetComponent<ShopTerminalBehavior>().SetNoPickup();
                }
                if (pickupDisplay)
                {
                    EffectManager.SpawnEffect(openingEffect, new EffectData
                    {
                        origin = pickupDisplay.transform.position,
                        rotation = Quaternion.identity,
                    }, false);
                }
                // Only the main bubble and the particle object are hidden here; the separate
                // BubbleMesh objects are left as they are.
                mdlTransform.Find("Display/MainBubbleMesh").gameObject.SetActive(false);
                mdlTransform.Find("BubbleParticles").gameObject.SetActive(false);
                if (this.materialInstance)
                {
                    UnityEngine.Object.Destroy(this.materialInstance);
                }
                base.OnExit();
            }

            /// <summary>
            /// Switches every object collected in LunarVaultBehaviour.bubbles, which includes the
            /// BubbleMesh renderers and BubbleParticles.
            /// </summary>
            public void SetBubblesActive(bool newActive)
            {
                LunarVaultBehaviour lunarVaultBehaviour = GetComponent<LunarVaultBehaviour>();
                for (int i = 0; i < lunarVaultBehaviour.bubbles.Count; i++)
                {
                    lunarVaultBehaviour.bubbles[i].SetActive(newActive);
                }
            }

            /// <summary>
            /// Alternates every tenth of a second of fixed time. For example, at 12.34 s,
            /// floor(123.4) = 123 is odd, so the alpha is 0.4; at 12.45 s it is 124, so the alpha
            /// is 0.
            /// </summary>
            public float GetFlashingAlpha()
            {
                if (Mathf.FloorToInt(Time.fixedTime * 10f) % 2 != 0)
                {
                    return minAlpha;
                }
                return 0f;
            }
        }

        /// <summary>
        /// Built by the objective panel from the descriptor added in LunarVaultOpening, with the
        /// vault GameObject as its source.
        /// </summary>
        private class OpenLunarVaultObjective : ObjectivePanelController.ObjectiveTracker
        {
            public override string GenerateString()
            {
                LunarVaultBehaviour lunarVaultBehaviour = ((GameObject)base.sourceDescriptor.source).GetComponent<LunarVaultBehaviour>();
                // currentPercent is a float, so it is formatted as written into the {0} slot of
                // the localized token.
                string text = string.Format(Language.GetString("OBJECTIVE_LUNARVAULT_OPEN"), lunarVaultBehaviour.currentPercent);
                // While locked, the text switches between styled and plain every eighth of a
                // second of Time.time to show that the charge is paused.
                if (lunarVaultBehaviour.locked && (int)(Time.time * 8f) % 2 == 0)
                {
                    text = "<style=cLunarObjective>" + text + "</style>";
                }
                return text;
            }

            /// <summary>
            /// Always returning true makes the panel rebuild the string each time it checks, so the
            /// percent and the flashing stay current.
            /// </summary>
            public override bool IsDirty()
            {
                return true;
            }
        }

        /// <summary>
        /// Replaces the stock charge controller on the indicator clone and takes its values from a
        /// LunarVaultBehaviour instead of a zone.
        /// </summary>
        public class LunarVaultOpeningIndicatorController : MonoBehaviour
        {
            /// <summary>
            /// Truncated from currentPercent each frame and shown as the percentage text.
            /// </summary>
            public uint chargeValue { get; set; }

            [Header("Cached Values")]
            public SpriteRenderer[] iconSprites;
            public TextMeshPro chargingText;

            public LunarVaultBehaviour trackedLunarVaultBehaviour;

            [Header("Color Values")]
            public Color spriteBaseColor;
            public Color spriteFlashColor;
            public Color spriteChargingColor;
            public Color spriteChargedColor;
            public Color textBaseColor;
            public Color textChargingColor;

            [Header("Options")]
            public bool disableTextWhenNotCharging;
            public bool disableTextWhenCharged;
            public bool flashWhenNotCharging;
            public float flashFrequency;

            [Header("Control Values - Don't assign via inspector!")]
            public bool isCharging;
            public bool isCharged;

            private float flashStopwatch;

            private void Update()
            {
                if (trackedLunarVaultBehaviour)
                {
                    // With no tracked vault assigned, chargeValue and isCharging keep their last
                    // values.
                    chargeValue = (uint)(trackedLunarVaultBehaviour.currentPercent);
                    isCharging = !trackedLunarVaultBehaviour.locked;
                }
                Color sColor = spriteBaseColor;
                Color tColor = textBaseColor;
                // isCharged is not set by the vault; it stays false unless set from outside, so
                // the charged branch only runs in that case.
                if (!isCharged)
                {
                    if (flashWhenNotCharging)
                    {
                        flashStopwatch += Time.deltaTime;
                        // With flashFrequency 8, the colour switches every 1/8 s between the flash
                        // and base colours. A charging colour set just below takes priority over
                        // this.
                        sColor = (((int)(flashStopwatch * flashFrequency)) % 2 == 0) ? spriteFlashColor : spriteBaseColor;
                    }
                    if (isCharging)
                    {
                        sColor = spriteChargingColor;
                        tColor = textChargingColor;
                    }
                    // The prefab sets this option, so the percentage text shows only while the
                    // vault is charging.
                    if (disableTextWhenNotCharging)
                    {
                        chargingText.enabled = isCharging;
                    }
                    else
                    {
                        chargingText.enabled = true;
                    }
                }
                else
                {
                    sColor = spriteChargedColor;
                    if (disableTextWhenCharged)
                    {
                        chargingText.enabled = false;
                    }
                }

                if (chargingText.enabled)
                {
                    // The rented builder is returned right after SetText so the pool can reuse it.
                    // AppendUint writes chargeValue with at least one and at most three digits.
                    StringBuilder stringBuilder = HG.StringBuilderPool.RentStringBuilder();
                    stringBuilder.AppendUint(chargeValue, 1u, 3u).Append("%");
                    chargingText.SetText(stringBuilder);
                    HG.StringBuilderPool.ReturnStringBuilder(stringBuilder);
                }

                // All icon sprites get the same colour, so the main sprite and the off-screen
                // arrow always match.
                foreach (SpriteRenderer spriteRenderer in iconSprites)
                {
                    spriteRenderer.color = sColor;
                }
                chargingText.color = tColor;
            }
        }

        /// <summary>
        /// Copies a vault's available flag from the server to clients, identified by the vault's
        /// network id.
        /// </summary>
        public class SyncLunarVaultAvailable : INetMessage, ISerializableObject
        {
            bool NewAvailable;
            NetworkInstanceId GameObjectID;

            /// <summary>
            /// The empty constructor lets the networking API create an instance before calling
            /// Deserialize.
            /// </summary>
            public SyncLunarVaultAvailable()
            {

            }

            public SyncLunarVaultAvailable(bool newAvailable, NetworkInstanceId gameObjectID)
            {
                NewAvailable = newAvailable;
                GameObjectID = gameObjectID;
            }

            /// <summary>
            /// Fields are written in a fixed order, flag first and then id; Deserialize must read
            /// them in that same order.
            /// </summary>
            public void Serialize(NetworkWriter writer)
            {
                writer.Write(NewAvailable);
                writer.Write(GameObjectID);
            }

            public void Deserialize(NetworkReader reader)
            {
                NewAvailable = reader.ReadBoolean();
                GameObjectID = reader.ReadNetworkId();
            }

            /// <summary>
            /// The server already set the flag in SetNewAvailable, so it ignores its own broadcast.
            /// </summary>
            public void OnReceived()
            {
                if (NetworkServer.active)
                {
                    return;
                }

                // If the object is not found on this client, the message does nothing and the flag
                // keeps its prefab default of true.
                GameObject gameObject = Util.FindNetworkObject(GameObjectID);
                if (gameObject)
                {
                    LunarVaultBehaviour lunarVaultBehaviour = gameObject.GetComponent<LunarVaultBehaviour>();
                    if (lunarVaultBehaviour)
                    {
                        lunarVaultBehaviour.available = NewAvailable;
                    }
                }
            }
        }
        #endregion
    }
}
