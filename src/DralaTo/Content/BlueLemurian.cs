/*
 * Adds an uncommon item that keeps one allied Blue Lemurian following its holder and makes that
 * ally's kills drop a Lunar Coin. Init builds the ally once: it clones the stock Lemurian master
 * and body, recolours the body, rewrites the master's AI drivers in CreateAI, registers both
 * prefabs, and builds the spawn card that the item behaviour later uses. On the server,
 * BlueLemurianBehaviourServer watches the holder's deployable slot and summons a new ally whenever
 * the slot is empty, on a 10 second retry timer. Each spawned ally gets damage and health boost
 * items scaled by the stack count at that moment. The empty BlueLemurianController on the body is
 * the marker the global death hook looks for.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.CharacterAI;
using R2API;
using Spikestrip2_0.Core;
using System;

namespace DralaTo.Content
{
    public class BlueLemurian : ItemBase<BlueLemurian>
    {
        /// <summary>
        /// Clones of the stock Lemurian master and body, filled in by Init and shared by the spawn
        /// card and the AI setup.
        /// </summary>
        public static GameObject blueLemurianMasterObject;
        public static GameObject blueLemurianBodyObject;


        /// <summary>
        /// Built at the end of Init, so a spawn attempt before Init has run would have no card to
        /// use.
        /// </summary>
        public static CharacterSpawnCard blueLemurianSpawnCard;
        /// <summary>
        /// Limit callback for the ally's slot: it ignores the master and returns the multiplier it
        /// is given, so at a multiplier of 1 a holder can have one ally at a time.
        /// </summary>
        public static DeployableAPI.GetDeployableSameSlotLimit GetBlueLemurianSlotLimit = (CharacterMaster self, int multiplier) => multiplier;
        /// <summary>
        /// Registered during static initialisation, so the slot exists before Init or any item
        /// behaviour reads it.
        /// </summary>
        public static DeployableSlot BlueLemurianDeployableSlot = DeployableAPI.RegisterDeployableSlot(GetBlueLemurianSlotLimit);

        /// <summary>
        /// Tuning values shared by the description text and the spawn callback; spawned allies get
        /// (stack × perStack + base) × 10 boost items.
        /// </summary>
        public static float healthBonusBase = 2f;
        public static float damageBonusBase = 0f;

        public static float healthBonusPerStack = 1f;
        public static float damageBonusPerStack = 1f;

        public static Material matBlueLemurian;

        public override string ItemToken => "BLUELEMURIAN";

        public override string ItemName => "Smouldering Comet";

        public override string ItemPickup => "Recruit a friendly Blue Lemurian that drops Lunar Coins on kills.";

        /// <summary>
        /// The text shows the one-stack value: damage (1 + 0) × 100 = 100% and health (1 + 2) × 100
        /// = 300%, each +100% per extra stack. This matches the 10 damage and 30 health boost items
        /// a single stack grants when each item adds 10%.
        /// </summary>
        public override string ItemDescription => "<style=cIsUtility>Recruit a friendly Blue Lemurian</style> with bonus <style=cIsDamage>" + ((damageBonusPerStack + damageBonusBase) * 100f).ToString() + "% <style=cStack>(+" + (damageBonusPerStack * 100f).ToString() + "% per stack)</style> damage</style> and <style=cIsHealing>" + ((healthBonusPerStack + healthBonusBase) * 100f).ToString() + "% <style=cStack>(+" + (healthBonusPerStack * 100f).ToString() + "% per stack)</style> health</style>. Enemies slain by the Blue Lemurian are <style=cIsUtility>guaranteed to drop Lunar Coins</style>.";

        public override string ItemLore => null;

        public override ItemTier Tier => ItemTier.Tier2;

        public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texCometIcon.png");

        public override Type ItemBehaviour => typeof(BlueLemurianBehaviourServer);

        /// <summary>
        /// Returning true makes ItemBase treat BlueLemurianBehaviourServer as a server-only
        /// behaviour; the summoning logic in it only makes sense where spawning happens.
        /// </summary>
        public override bool ServerOnlyBehaviour => true;

        public override void Init() 
        {
            // Runs the base item setup first; everything after this builds the ally prefabs from
            // the stock Lemurian assets.
            base.Init();

            blueLemurianMasterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/charactermasters/LemurianMaster"), "BlueLemurianMaster", true);
            // The Deployable on the master lets the spawn callback register each ally in the
            // holder's deployable slot.
            blueLemurianMasterObject.AddComponent<Deployable>();

            blueLemurianBodyObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/LemurianBody"), "BlueLemurianBody", true);

            // Marker component only; the death hook recognises the ally's kills by finding it on
            // the attacker.
            blueLemurianBodyObject.AddComponent<BlueLemurianController>();
            var modelLocator = blueLemurianBodyObject.GetComponent<ModelLocator>();
            // The untouched stock model is loaded again so it can be passed as the source to
            // BakeDefaultSkin, alongside the cloned model as the target.
            var originalTransform = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/LemurianBody").GetComponent<ModelLocator>().modelTransform.gameObject;

            SpikestripUtil.BakeDefaultSkin(originalTransform, modelLocator.modelTransform.gameObject);

            var mesh = modelLocator.modelTransform.Find("LemurianMesh");

            SkinnedMeshRenderer r = mesh.GetComponent<SkinnedMeshRenderer>();

            // Instantiate makes a separate material, so the colour and emission changes below stay
            // off the stock Lemurian's shared material.
            matBlueLemurian = GameObject.Instantiate(r.sharedMaterial);
            matBlueLemurian.color = SpikestripUtil.ColorRGB(180f, 233f, 255f, 1f);
            matBlueLemurian.SetTexture("_EmTex", SpikestripContent.GrooveBundle.LoadAsset<Texture>("texBlueLemurianEmission.png"));

            var characterModel = modelLocator.modelTransform.GetComponent<CharacterModel>();
            // Replaces the renderer list with one entry for the mesh so CharacterModel uses the
            // new material as the default for that renderer. With ignoreOverlays false, overlay
            // effects still draw on it.
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo
                {
                    renderer = r,
                    defaultMaterial = matBlueLemurian,
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                }
            };

            // Also set directly on the renderer so the prefab shows the new material before
            // CharacterModel applies its renderer infos.
            r.sharedMaterial = matBlueLemurian;

            CharacterBody prefabBodyComponent = blueLemurianBodyObject.GetComponent<CharacterBody>();
            // Stat overrides apply only to the cloned body; the stock Lemurian keeps its own
            // values.
            prefabBodyComponent.baseMoveSpeed = 12f;
            prefabBodyComponent.baseRegen = 1.5f;
            prefabBodyComponent.levelRegen = 0.3f;
            prefabBodyComponent.portraitIcon = SpikestripContent.GrooveBundle.LoadAsset<Texture>("texBlueLemurianIcon");

            // The clone gets its own name token, registered right after, so it does not show the
            // stock Lemurian's name.
            prefabBodyComponent.baseNameToken = "BLUELEMURIAN_BODY_NAME";
            LanguageAPI.Add("BLUELEMURIAN_BODY_NAME", "Blue Lemurian");

            DeathRewards deathRewards = blueLemurianBodyObject.GetComponent<DeathRewards>();
            // Clearing the log unlockable means the clone has no logbook unlock tied to its death.
            deathRewards.logUnlockableDef = null;

            CharacterMaster blueLemurianMaster = blueLemurianMasterObject.GetComponent<CharacterMaster>();
            // The master must point at the cloned body before registration, or the ally would
            // spawn as a plain Lemurian.
            blueLemurianMaster.bodyPrefab = blueLemurianBodyObject;
            // CreateAI edits the components on the master prefab, so it has to run before the
            // prefab is registered and cloned by spawns.
            CreateAI();

            // Both prefabs are added to the content lists and registered for networking so clients
            // can create the ally the server spawns.
            ContentAddition.AddMaster(blueLemurianMasterObject);
            PrefabAPI.RegisterNetworkPrefab(blueLemurianMasterObject);

            ContentAddition.AddBody(blueLemurianBodyObject);
            PrefabAPI.RegisterNetworkPrefab(blueLemurianBodyObject);

            // The ally is placed with the ground node graph for a human-sized hull and avoids
            // nodes flagged NoCharacterSpawn. It costs no director credits and does not reserve
            // its node.
            blueLemurianSpawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
            blueLemurianSpawnCard.prefab = blueLemurianMasterObject;
            blueLemurianSpawnCard.sendOverNetwork = true;
            blueLemurianSpawnCard.hullSize = HullClassification.Human;
            blueLemurianSpawnCard.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            blueLemurianSpawnCard.requiredFlags = RoR2.Navigation.NodeFlags.None;
            blueLemurianSpawnCard.forbiddenFlags = RoR2.Navigation.NodeFlags.NoCharacterSpawn;
            blueLemurianSpawnCard.directorCreditCost = 0;
            blueLemurianSpawnCard.occupyPosition = false;
            blueLemurianSpawnCard.eliteRules = SpawnCard.EliteRules.Default;
            blueLemurianSpawnCard.noElites = false;
            blueLemurianSpawnCard.forbiddenAsBoss = false;

            // Subscribed once here; the handler runs for every character death in the game, not
            // only deaths near a holder.
            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;
        }


        /// <summary>
        /// Rebuilds the master's AI: it keeps only the two stock bite-chase drivers and appends
        /// seven new ones. BaseAI picks the first driver whose conditions hold, in component order,
        /// so the kept drivers come first, then the added ones in the order written.
        /// </summary>
        public void CreateAI()
        {
            var skillDrivers = blueLemurianMasterObject.GetComponents<AISkillDriver>();
            // Every stock driver except the two named bite-chase ones is destroyed; those two are
            // kept but limited to health fractions of 0.3 or more.
            for (int i = skillDrivers.Length - 1; i >= 0; i--)
            {
                if (skillDrivers[i].customName != "ChaseAndBiteOffNodegraphWhileSlowingDown" && skillDrivers[i].customName != "ChaseAndBiteOffNodegraph")
                {
                    MonoBehaviour.Destroy(skillDrivers[i]);
                }
                else
                {
                    // This gate hands control to FleeLowHealth below 30% health. Example: at 20%
                    // health with an enemy 10 m away, the kept drivers and EngageMelee fail their
                    // health check and StrafeAndShoot fails its 15 m minimum, so FleeLowHealth is
                    // chosen.
                    skillDrivers[i].minUserHealthFraction = 0.3f;
                }
            }

            // Leash: once the ally is 100 m or more from its leader it runs back. For 3 seconds it
            // takes no other driver, and it drops its current enemy when this driver ends.
            var aiReturnLeash = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiReturnLeash.customName = "ReturnToOwnerLeash";
            aiReturnLeash.minDistance = 100f;
            aiReturnLeash.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            aiReturnLeash.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aiReturnLeash.aimType = AISkillDriver.AimType.AtCurrentLeader;
            aiReturnLeash.driverUpdateTimerOverride = 3f;
            aiReturnLeash.resetCurrentEnemyOnNextDriverSelection = true;
            aiReturnLeash.skillSlot = SkillSlot.None;

            // Melee range band of 6 to 15 m from the enemy. No skill slot is set, so this driver
            // only closes distance. It yields to fleeing below 30% health.
            var aiMelee = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiMelee.customName = "EngageMelee";
            aiMelee.skillSlot = SkillSlot.None;
            aiMelee.minDistance = 6f;
            aiMelee.maxDistance = 15f;
            aiMelee.aimType = AISkillDriver.AimType.AtMoveTarget;
            aiMelee.activationRequiresAimConfirmation = true;
            aiMelee.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aiMelee.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aiMelee.minUserHealthFraction = 0.3f;

            // Ranged band of 15 to 35 m: fires the primary skill while strafing, but only with
            // line of sight and the skill ready.
            var aiStrafe = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiStrafe.customName = "StrafeAndShoot";
            aiStrafe.skillSlot = SkillSlot.Primary;
            aiStrafe.requireSkillReady = true;
            aiStrafe.minDistance = 15f;
            aiStrafe.maxDistance = 35f;
            aiStrafe.selectionRequiresTargetLoS = true;
            aiStrafe.aimType = AISkillDriver.AimType.AtMoveTarget;
            aiStrafe.activationRequiresAimConfirmation = true;
            aiStrafe.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            aiStrafe.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;

            // Same band and line-of-sight rule as StrafeAndShoot without a skill, so it is picked
            // while the primary skill is on cooldown.
            var aiEngageWander = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiEngageWander.customName = "IdleStrafe";
            aiEngageWander.minDistance = 15f;
            aiEngageWander.maxDistance = 35f;
            aiEngageWander.selectionRequiresTargetLoS = true;
            aiEngageWander.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aiEngageWander.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            aiEngageWander.aimType = AISkillDriver.AimType.AtMoveTarget;
            aiEngageWander.skillSlot = SkillSlot.None;

            // Below 30% health with an enemy within 15 m, the ally runs away from that enemy.
            var aiEscape = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiEscape.customName = "FleeLowHealth";
            aiEscape.maxDistance = 15f;
            aiEscape.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            aiEscape.movementType = AISkillDriver.MovementType.FleeMoveTarget;
            aiEscape.aimType = AISkillDriver.AimType.MoveDirection;
            aiEscape.skillSlot = SkillSlot.None;
            aiEscape.maxUserHealthFraction = 0.3f;

            // With no enemy driver chosen and the leader 15 m or more away, the ally walks back to
            // the leader.
            var aiReturnClose = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiReturnClose.customName = "ReturnToLeaderFinal";
            aiReturnClose.minDistance = 15f;
            aiReturnClose.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            aiReturnClose.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            aiReturnClose.aimType = AISkillDriver.AimType.AtMoveTarget;
            aiReturnClose.skillSlot = SkillSlot.None;

            // Last driver with no conditions, so it is always available: the ally stands still and
            // faces the leader.
            var aiIdle = blueLemurianMasterObject.AddComponent<AISkillDriver>();
            aiIdle.customName = "IdleByLeader";
            aiIdle.aimType = AISkillDriver.AimType.AtCurrentLeader;
            aiIdle.moveTargetType = AISkillDriver.TargetType.CurrentLeader;
            aiIdle.movementType = AISkillDriver.MovementType.Stop;
            aiIdle.skillSlot = SkillSlot.None;
        }

        /// <summary>
        /// Server-side death hook: if the killer's GameObject carries BlueLemurianController, one
        /// Lunar Coin pickup is launched upward from the victim's position.
        /// </summary>
        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport damageReport)
        {
            // Pickup droplets are created by the server, so clients ignore the event.
            if (NetworkServer.active)
            {
                GameObject attackerObject = damageReport.attacker;
                // The attacker can be missing, for example for deaths with no source, so it is
                // checked before GetComponent.
                if (attackerObject && attackerObject.GetComponent<BlueLemurianController>())
                {
                    PickupDropletController.CreatePickupDroplet(PickupCatalog.FindPickupIndex("LunarCoin.Coin0"), damageReport.victim.transform.position, Vector3.up * 10f);
                }
            }
        }

        /// <summary>
        /// Builds the floating pickup model and the display prefab that follows a character
        /// carrying the item.
        /// </summary>
        public override void AssignItemModels()
        {

            // The pickup model is cloned from the bundle asset, so the edits below do not change
            // the bundle asset.
            ItemPickupModel = PrefabAPI.InstantiateClone(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("PickupComet.prefab"), "PickupComet", false);
            MeshRenderer meshRenderer = ItemPickupModel.GetComponentInChildren<MeshRenderer>();

            Material defaultPearlMat = LegacyResourcesAPI.Load<GameObject>("prefabs/pickupmodels/PickupPearl").GetComponentInChildren<MeshRenderer>().material;
            // A copy of the pearl pickup material is recoloured and has the SPLATMAP keyword
            // turned off before it is assigned to the comet mesh below.
            Material pickupMat = GameObject.Instantiate(defaultPearlMat);
            pickupMat.color = SpikestripUtil.ColorRGB(101f, 104f, 137f, 1f);
            pickupMat.DisableKeyword("SPLATMAP");

            // Two copies of the lunar coin particle system are parented to the pickup model at the
            // same offset and scale.
            var coinParticleObject = GameObject.Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/pickupmodels/PickupLunarCoin").transform.Find("Coin5Mesh/Particle System").gameObject, ItemPickupModel.transform);

            ParticleSystem coinParticleSystem = coinParticleObject.GetComponent<ParticleSystem>();
            var coinMain = coinParticleSystem.main;
            // With Hierarchy scaling the particles follow the pickup's transform scale, so they
            // shrink with it when the model is scaled down for display.
            coinMain.scalingMode = ParticleSystemScalingMode.Hierarchy;
            coinParticleObject.transform.localScale = new Vector3(1.5f, 1.5f, 2f);
            coinParticleObject.transform.localPosition = new Vector3(0f, 0.5f, 0.3f);

            var coinParticleObject2 = GameObject.Instantiate(LegacyResourcesAPI.Load<GameObject>("prefabs/pickupmodels/PickupLunarCoin").transform.Find("Coin5Mesh/Particle System").gameObject, ItemPickupModel.transform);

            ParticleSystem coinParticleSystem2 = coinParticleObject2.GetComponent<ParticleSystem>();
            var coinMain2 = coinParticleSystem2.main;
            coinMain2.scalingMode = ParticleSystemScalingMode.Hierarchy;
            coinParticleObject2.transform.localScale = new Vector3(1.5f, 1.5f, 2f);
            coinParticleObject2.transform.localPosition = new Vector3(0f, 0.5f, 0.3f);


            // The second copy draws its particles with the second shared material of the Sawmerang
            // ghost's donut mesh, so it looks different from the first copy.
            Material donutMat = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/SawmerangGhost").transform.Find("Mesh/mdlVFXDonut2").GetComponent<MeshRenderer>().sharedMaterials[1];

            var coinRenderer = coinParticleObject2.GetComponent<ParticleSystemRenderer>();

            coinRenderer.material = donutMat;

            meshRenderer.material = pickupMat;

            // The display prefab has no renderers of its own: ItemDisplay gets an empty renderer
            // list and an ItemFollower creates the pickup model as a follower.
            ItemDisplayModel = SpikestripUtil.EmptyPrefab("DisplayCometParent", false);

            var itemDisplay = ItemDisplayModel.AddComponent<ItemDisplay>();
            itemDisplay.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();

            var itemFollower = ItemDisplayModel.AddComponent<ItemFollower>();
            // The follower is aimed at the display object itself, so the pickup model trails the
            // display's position with 0.15 s damping and a 200 speed cap.
            itemFollower.targetObject = ItemDisplayModel;
            itemFollower.followerPrefab = ItemPickupModel;
            itemFollower.distanceDampTime = 0.15f;
            itemFollower.distanceMaxSpeed = 200f;
        }

        /// <summary>
        /// Each entry keys a body model name to a ParentedPrefab rule attaching the trailing
        /// display to that model's "Base" child. Offsets and scales are per model; bodies without
        /// an entry do not show the item.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.47388F, 0.28232F, -0.74573F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F)
                }
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.3799F, 0.12539F, -0.5105F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F)
                }
            });
            // Larger bodies such as this one, Croco and Scav use offsets of several units and
            // bigger scales than the roughly 0.1 used on smaller survivors.
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(4.13126F, 1.57749F, 5.81278F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.14379F, 0.14379F, 0.14379F)
                }
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.84157F, 0.10333F, -0.91052F),
                    localAngles = new Vector3(90F, 161F, 0f),
                    localScale = new Vector3(0.13107F, 0.13107F, 0.13107F)
                }
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.36147F, -0.10829F, -0.52512F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.09723F, 0.09723F, 0.09723F)
                }
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.48162F, 0.03988F, -0.57371F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F)
                }
            });
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-1.16754F, 0.21993F, -2.00235F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.20793F, 0.20793F, 0.20793F)
                }
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.66794F, -0.0829F, -0.56528F),
                    localAngles = new Vector3(90F, 161F, 0F),
                    localScale = new Vector3(0.12612F, 0.12612F, 0.12612F)
                }
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-4.89192F, -2.91616F, 5.46685F),
                    localAngles = new Vector3(90F, 0F, 0F),
                    localScale = new Vector3(0.2386F, 0.2386F, 0.2386F)
                }
            });
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.62068F, 0.06768F, -0.83758F),
                    localAngles = new Vector3(90F, 161F, 0f),
                    localScale = new Vector3(0.13429F, 0.13429F, 0.13429F)
                }
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.08996F, -0.2715F, -0.61259F),
                    localAngles = new Vector3(90F, 161F, 0f),
                    localScale = new Vector3(0.11187F, 0.11187F, 0.11187F)
                }
            });
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.43685F, -0.16056F, -0.27313F),
                    localAngles = new Vector3(90F, 161F, 0f),
                    localScale = new Vector3(0.11187F, 0.11187F, 0.11187F)
                }
            });
            // VoidSurvivor, Scav and EngiTurret use their own rotations instead of the 90, 161, 0
            // shared by most entries.
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-0.34489F, 0.34979F, 0.31015F),
                    localAngles = new Vector3(50.65422F, 3.82423F, 15.17577F),
                    localScale = new Vector3(0.11187F, 0.11187F, 0.11187F)
                }
            });
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-6.95107F, 3.02618F, 11.47887F),
                    localAngles = new Vector3(0F, 90F, 90F),
                    localScale = new Vector3(0.37861F, 0.37861F, 0.37861F)
                }
            });
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Base",
                    localPos = new Vector3(-1.68009F, 3.21618F, -0.29491F),
                    localAngles = new Vector3(0F, 0F, 0F),
                    localScale = new Vector3(0.21709F, 0.21709F, 0.21709F)
                }
            });

        }

        /// <summary>
        /// Empty on purpose: only its presence on an attacker matters, as the test in the death
        /// hook.
        /// </summary>
        public class BlueLemurianController : MonoBehaviour 
        {
            
        }

        /// <summary>
        /// Added to a body holding the item. It keeps one ally alive in the holder's deployable
        /// slot and removes it when the behaviour is destroyed.
        /// </summary>
        public class BlueLemurianBehaviourServer : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Latest ally registered by this behaviour; OnDestroy uses it to remove the ally.
            /// </summary>
            private Deployable deployableInstance = null;
            /// <summary>
            /// Starts at 0, so the first FixedUpdate with an empty slot tries to spawn at once.
            /// </summary>
            private float resummonCooldown = 0;
            public void FixedUpdate()
            {
                // The timer only counts down while the slot is empty. Example: the ally dies with
                // the timer at 10, so the next attempt comes 10 s later; while an ally is alive,
                // the timer stays where it was.
                if (body.master.GetDeployableCount(BlueLemurianDeployableSlot) == 0)
                {
                    resummonCooldown -= Time.fixedDeltaTime;
                    if (resummonCooldown <= 0)
                    {
                        // Approximate placement looks for a ground node 3 to 40 m from the holder,
                        // using the shared application random source.
                        DirectorSpawnRequest directorSpawnRequest = new DirectorSpawnRequest(blueLemurianSpawnCard, new DirectorPlacementRule
                        {
                            placementMode = DirectorPlacementRule.PlacementMode.Approximate,
                            minDistance = 3f,
                            maxDistance = 40f,
                            spawnOnTarget = transform
                        }, RoR2Application.rng);

                        // The holder's body is passed as summoner, and the callback runs on the
                        // server with the spawn result.
                        directorSpawnRequest.summonerBodyObject = gameObject;
                        directorSpawnRequest.onSpawnedServer = ModifiySpawnedBlueLemurian;

                        // A failed spawn still resets the timer below, so a new attempt follows 10
                        // s later while the slot stays empty.
                        DirectorCore.instance.TrySpawnObject(directorSpawnRequest);

                        resummonCooldown = 10f;
                    }
                }
            }

            /// <summary>
            /// Spawn callback: it boosts the new ally and ties it to the holder's deployable slot,
            /// which makes the count in FixedUpdate non-zero.
            /// </summary>
            private void ModifiySpawnedBlueLemurian(SpawnCard.SpawnResult spawnResult)
            {
                GameObject spawnedInstance = spawnResult.spawnedInstance;

                // Nothing is done if the spawn produced no object.
                if (!spawnedInstance)
                    return;

                CharacterMaster summonedMaster = spawnedInstance.GetComponent<CharacterMaster>();

                if (summonedMaster)
                {
                    // Uses the stack at spawn time; a later stack change only takes effect on the
                    // next summon. The cast truncates before the ×10, so stack 2 gives (int)(2 × 1
                    // + 0) × 10 = 20 damage items and (int)(2 × 1 + 2) × 10 = 40 health items.
                    summonedMaster.inventory.GiveItemPermanent(RoR2Content.Items.BoostDamage, (int)(stack * damageBonusPerStack + damageBonusBase) * 10);
                    summonedMaster.inventory.GiveItemPermanent(RoR2Content.Items.BoostHp, (int)(stack * healthBonusPerStack + healthBonusBase) * 10);


                    deployableInstance = summonedMaster.GetComponent<Deployable>();

                    if (deployableInstance)
                    {
                        // A fresh UnityEvent replaces any listeners from the prefab, so
                        // undeploying does only TrueKill on this ally's master.
                        deployableInstance.onUndeploy = new UnityEngine.Events.UnityEvent();
                        deployableInstance.onUndeploy.AddListener(summonedMaster.TrueKill);
                        // Once registered in the slot, the ally counts against the limit from
                        // GetBlueLemurianSlotLimit.
                        body.master.AddDeployable(deployableInstance, BlueLemurianDeployableSlot);
                    }
                }
            }

            /// <summary>
            /// When the behaviour goes away, for example when the item is lost or the body is
            /// destroyed, the recorded ally is killed through its undeploy event.
            /// </summary>
            public void OnDestroy()
            {
                if (deployableInstance)
                {
                    deployableInstance.onUndeploy.Invoke();
                }
            }

        }

    }
}
