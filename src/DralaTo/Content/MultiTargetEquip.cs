/*
 * Defines an equipment that, when fired on the server, gathers the enemies in view and sends one
 * damaging orb through them in a chain, one target after another. Activation copies the target
 * list into a CourierOrb and empties the user's equipment slot. Each orb hits its target on
 * arrival and queues the next orb on the same shared list, skipping targets whose hurtbox is gone.
 * When the list runs out, a coroutine on the user's EquipmentSlot waits briefly, drops any
 * equipment held then as a pickup, and puts this equipment back. The orb starts from the display
 * sphere that orbits the character.
 */
using R2API;
using Rewired.ComponentControls.Effects;
using RoR2;
using RoR2.Orbs;
using Spikestrip2_0.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DralaTo.Content
{
    public class MultiTargetEquip : EquipmentBase<MultiTargetEquip>
    {
        public override string EquipmentToken => "MULTITARGET";
        public override string EquipmentName => "Courier Sphere";
        public override string EquipmentPickup => "Unleash the Courier Sphere on all monsters in view.";
        /// <summary>
        /// The percentage is built from damageCoef each time the text is read; with damageCoef at 7
        /// it reads 700% damage.
        /// </summary>
        public override string EquipmentDescription => "Target all monsters in view with the Courier Sphere, dealing <style=cIsDamage>" + (MultiTargetEquip.damageCoef * 100) + "% damage</style> to each.";
        public override string EquipmentLore => null;

        public override Sprite EquipmentIcon => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texCourierSphereIcon.png");

        public override float Cooldown => 30;

        /// <summary>
        /// OnActivationServer looks for a component of this behaviour's base type on the slot's
        /// object, so activation does nothing unless that targeting component is there.
        /// </summary>
        public override Type EquipmentBehaviour => typeof(MultiTargetEquipTargetBehaviour);
        public override bool CanBeRandomlyTriggered => false;
        /// <summary>
        /// These prefabs and the material are built once in Init and shared by every activation,
        /// orb and indicator.
        /// </summary>
        public static GameObject orbEffect;
        public static GameObject impactEffect;
        public static GameObject mainIndicator;
        public static GameObject partialIndicator;
        public static Material trailMaterial;
        public static Material matTracerBright = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/tracers/TracerCaptainDefenseMatrix").transform.Find("TracerHead/Flash").gameObject.GetComponent<ParticleSystemRenderer>().material;


        /// <summary>
        /// The trail material is an instantiated copy, so tinting it and clearing its texture leave
        /// the loaded effect's shared material unchanged.
        /// </summary>
        public override void Init()
        {
            Material trailMatReference = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/LevelUpEffect").transform.Find("Spinner").GetComponent<ParticleSystemRenderer>().sharedMaterials[1];
            trailMaterial = UnityEngine.Object.Instantiate<Material>(trailMatReference);
            trailMaterial.SetColor("_TintColor", SpikestripUtil.ColorRGB(177, 187, 237, 1));
            trailMaterial.mainTexture = null;

            base.Init();

            OrbAPI.AddOrb(typeof(CourierOrb));

            // The impact is a renamed copy of an existing explosion with one debris child removed
            // and a taser sound added; it is registered here and then set as the orb visual's end
            // effect.
            impactEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/OmniExplosionVFXFMJ"), "CourierSphereImpactEffect", false);
            GameObject.DestroyImmediate(impactEffect.transform.Find("Chunks (1)").gameObject);
            EffectComponent impactEc = impactEffect.GetComponent<EffectComponent>();
            impactEc.soundName = "Play_captain_m2_tazer_impact";
            ContentAddition.AddEffect(impactEffect);

            // The orb visual is a copy of a wisp orb with its mesh, sound event and sound object
            // components stripped; each of the two AkEvent calls removes one such component.
            orbEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OrbEffects/WispOrbEffect"), "CourierSphereOrbEffect", false);
            GameObject.DestroyImmediate(orbEffect.transform.Find("Mesh").gameObject);
            GameObject.DestroyImmediate(orbEffect.GetComponent<AkEvent>());
            GameObject.DestroyImmediate(orbEffect.GetComponent<AkEvent>());
            GameObject.DestroyImmediate(orbEffect.GetComponent<AkGameObj>());

            Material orbParticleMaterial = LegacyResourcesAPI.Load<GameObject>("prefabs/projectileghosts/SawmerangGhost").transform.Find("Mesh/mdlVFXDonut2").GetComponent<MeshRenderer>().sharedMaterials[1];
            orbEffect.transform.Find("Flames").GetComponent<ParticleSystemRenderer>().material = orbParticleMaterial;

            // Reads EquipmentPickupModel, which AssignEquipmentValues sets, so that method must
            // have run before this line; the copied sphere rides the orb visual at a quarter of
            // its size.
            GameObject courierSphereCopy = PrefabAPI.InstantiateClone(EquipmentPickupModel.transform.Find("mdlCourierSphere").gameObject, "CourierSphere", false);
            courierSphereCopy.transform.SetParent(orbEffect.transform);
            courierSphereCopy.transform.localScale = Vector3.one * 0.25f;

            EffectComponent orbEc = orbEffect.GetComponent<EffectComponent>();
            orbEc.soundName = "Play_commando_M2";
            VFXAttributes vfxAttribute = orbEffect.GetComponent<VFXAttributes>();
            vfxAttribute.vfxPriority = VFXAttributes.VFXPriority.Always;
            OrbEffect eff = orbEffect.GetComponent<OrbEffect>();
            // When the orb visual reaches its target, the impact effect is played there.
            eff.endEffect = impactEffect;

            // The trail lasts 0.5 seconds and tapers from width 1 to 0, scaled by 0.6, so it is
            // 0.6 units wide at the sphere and fades from blue to white.
            GameObject trail = new GameObject("CourierTrail");
            TrailRenderer trailRenderer = trail.AddComponent<TrailRenderer>();
            trailRenderer.startColor = SpikestripUtil.ColorRGB(58, 58, 255, 1);
            trailRenderer.endColor = Color.white;
            trailRenderer.startWidth = 1f;
            trailRenderer.endWidth = 0f;
            trailRenderer.time = 0.5f;
            trailRenderer.widthMultiplier = 0.6f;
            trailRenderer.material = trailMaterial;
            trail.transform.SetParent(orbEffect.transform);

            // Registered only after the sphere model and trail are parented under it, so the
            // registered prefab carries both.
            ContentAddition.AddEffect(orbEffect);

            Color spriteColor = SpikestripUtil.ColorRGB(208, 217, 237, 1);
            mainIndicator = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/WoodSpriteIndicator"), "CourierSphereMainIndicator", false);
            SpriteRenderer spriteRenderer = mainIndicator.GetComponentInChildren<SpriteRenderer>();
            spriteRenderer.color = spriteColor;
            spriteRenderer.sprite = SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texCourierSphereIndicatorMain.png");
            TextMeshPro tmp = mainIndicator.GetComponentInChildren<TextMeshPro>();
            tmp.color = spriteColor;
            RotateAroundAxis rotateAroundAxis = mainIndicator.GetComponentInChildren<RotateAroundAxis>();
            rotateAroundAxis.fastRotationSpeed = 180f;
            rotateAroundAxis.speed = RotateAroundAxis.Speed.Fast;
            // The indicator keeps its tinted sprite and text but loses its scale-in and spin
            // components, and its holder is shrunk to 0.35.
            GameObject.DestroyImmediate(mainIndicator.GetComponentInChildren<ObjectScaleCurve>());
            GameObject.DestroyImmediate(mainIndicator.GetComponentInChildren<RotateAroundAxis>());
            mainIndicator.transform.Find("Holder").localScale = Vector3.one * 0.35f;

            // Cloned after mainIndicator is fully set up so it shares its color, sprite and scale;
            // removing the TextMeshPro child leaves secondary targets marked by the icon alone.
            partialIndicator = PrefabAPI.InstantiateClone(mainIndicator, "CourierSpherePartialIndicator", false);
            GameObject.DestroyImmediate(partialIndicator.transform.Find("TextMeshPro").gameObject);
        }

        /// <summary>
        /// Finds where the orb should start: the live follower instance of this equipment's display
        /// on the body's model, searched from the last parented display back to the first. If the
        /// body has no model locator, model, CharacterModel, matching display or spawned follower,
        /// the body's core position is used.
        /// </summary>
        public Vector3 OriginFromBody(CharacterBody body)
        {
            if (body.modelLocator)
            {
                Transform modelTransform = body.modelLocator.modelTransform;
                if (modelTransform)
                {
                    CharacterModel characterModel = modelTransform.GetComponent<CharacterModel>();
                    if (characterModel)
                    {
                        EquipmentIndex equipmentIndex = EquipmentDef.equipmentIndex;
                        for (int i = characterModel.parentedPrefabDisplays.Count - 1; i >= 0; i--)
                        {
                            CharacterModel.ParentedPrefabDisplay itemDisplay = characterModel.parentedPrefabDisplays[i];
                            if (itemDisplay.equipmentIndex == equipmentIndex)
                            {
                                GameObject displayInstance = itemDisplay.instance;
                                if (displayInstance)
                                {
                                    ItemFollower followerScript = displayInstance.GetComponentInChildren<ItemFollower>();
                                    if (followerScript && followerScript.followerInstance)
                                    {
                                        return followerScript.followerInstance.transform.position;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return body.corePosition;
        }

        /// <summary>
        /// Returns true only when an orb chain was queued; with no body, no targeting component or
        /// no target in view it returns false and the slot is left as it was.
        /// </summary>
        public override bool OnActivationServer(EquipmentSlot equipmentSlot)
        {
            CharacterBody body = equipmentSlot.characterBody;
            EquipmentMultiTargetBehaviour behaviour = equipmentSlot.gameObject.GetComponent<EquipmentMultiTargetBehaviour>();
            if (body && behaviour)
            {
                // Targets are refreshed here so the chain is built from what is in view at the
                // moment of activation.
                behaviour.UpdateTargets();
                List<EquipmentSlot.UserTargetInfo> targets = behaviour.currentTargets;
                if (targets.Count > 0)
                {
                    CourierOrb courierOrb = new CourierOrb();
                    courierOrb.attacker = equipmentSlot.gameObject;
                    courierOrb.effectPrefab = orbEffect;
                    courierOrb.damageColorIndex = DamageColorIndex.Item;
                    // Damage, crit and proc settings are fixed now and reused by every orb in the
                    // chain; a body damage of 12 gives 12 × 7 = 84 per target, and either all hits
                    // crit or none do.
                    courierOrb.damageValue = body.damage * damageCoef;
                    courierOrb.isCrit = body.RollCrit();
                    courierOrb.origin = OriginFromBody(body);
                    courierOrb.procChainMask = new ProcChainMask();
                    courierOrb.procCoefficient = 1f;
                    // Copied because the orb chain removes entries as it goes and the behaviour's
                    // list is invalidated just below; every later orb shares this one copy.
                    courierOrb.safeTargetsList = new List<EquipmentSlot.UserTargetInfo>(behaviour.currentTargets);
                    courierOrb.scale = 1f;
                    courierOrb.speed = 100f;
                    courierOrb.teamIndex = body.teamComponent.teamIndex;
                    OrbManager.instance.AddOrb(courierOrb);
                    if (equipmentSlot.inventory)
                    {
                        // The equipment leaves the slot while the sphere is out;
                        // ReturnCourierSphereServer puts it back once the chain ends, if the
                        // attacker still has an EquipmentSlot then.
                        equipmentSlot.inventory.SetEquipmentIndex(EquipmentIndex.None);
                    }
                    behaviour.InvalidateCurrentTargets();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the pickup model, then a display made of a parent that spins around world Y with
        /// a holder set 3 units off its center, so the holder circles the attach point. An
        /// ItemFollower on the holder spawns a copy of the sphere that chases it.
        /// </summary>
        public override void AssignEquipmentValues()
        {
            EquipmentPickupModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("CourierSphere.prefab"), true);
            MeshRenderer renderer = EquipmentPickupModel.GetComponentInChildren<MeshRenderer>();
            renderer.material.EnableKeyword("FORCE_SPEC");
            renderer.material.SetFloat("_SpecularStrength", 0.6f);

            GameObject CourierSphereCopy = PrefabAPI.InstantiateClone(EquipmentPickupModel, "CourierSphereDisplay", false);
            // Every follower spawned from this copy fades in through CourierTeleportInController.
            CourierSphereCopy.AddComponent<CourierTeleportInController>();
            Transform model = CourierSphereCopy.transform.Find("mdlCourierSphere");
            model.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward);

            EquipmentDisplayModel = SpikestripUtil.EmptyPrefab("DisplayCourierSphereParent", false);
            RotateAroundAxis parentRotater = EquipmentDisplayModel.AddComponent<RotateAroundAxis>();
            parentRotater.rotateAroundAxis = RotateAroundAxis.RotationAxis.Y;
            parentRotater.speed = RotateAroundAxis.Speed.Slow;
            parentRotater.slowRotationSpeed = 60f;
            parentRotater.relativeTo = Space.World;

            GameObject CourierSphereHolder = new GameObject("CourierSphereHolder");
            CourierSphereHolder.transform.SetParent(EquipmentDisplayModel.transform);
            // The offset and scale are scaled again by each display rule; with the common rule
            // scale of 0.32757 the holder circles about 3 × 0.32757 ≈ 0.98 units from the attach
            // point.
            CourierSphereHolder.transform.localPosition = new Vector3(3, 0, 0);
            CourierSphereHolder.transform.localScale = Vector3.one * 0.15f;

            RotateAroundAxis holderRotater = CourierSphereHolder.AddComponent<RotateAroundAxis>();
            holderRotater.rotateAroundAxis = RotateAroundAxis.RotationAxis.Y;
            holderRotater.speed = RotateAroundAxis.Speed.Slow;
            holderRotater.slowRotationSpeed = 60f;
            holderRotater.relativeTo = Space.World;

            ItemDisplay itemDisplay = CourierSphereHolder.AddComponent<ItemDisplay>();
            itemDisplay.rendererInfos = new CharacterModel.RendererInfo[0];

            // The follower lags the holder with a 0.15 second damp capped at 200 units per second;
            // OriginFromBody reads this follower instance's position as the orb's start.
            ItemFollower itemFollower = CourierSphereHolder.AddComponent<ItemFollower>();
            itemFollower.targetObject = CourierSphereHolder;
            itemFollower.followerPrefab = CourierSphereCopy;
            itemFollower.distanceDampTime = 0.15f;
            itemFollower.distanceMaxSpeed = 200;
        }

        /// <summary>
        /// Builds a single ParentedPrefab rule that attaches the display to the model's Base child
        /// with no rotation and a uniform scale.
        /// </summary>
        private ItemDisplayRule[] BaseDisplayRules(Vector3 localPos, float scale)
        {
            return new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = this.EquipmentDisplayModel,
                    childName = "Base",
                    localPos = localPos,
                    localAngles = new Vector3(0F, 0F, 0F),
                    localScale = new Vector3(scale, scale, scale)
                }
            };
        }

        /// <summary>
        /// Most survivors share one scale on Base; some bodies get larger scales, the Treebot
        /// display is moved 1.5 back along z, and the equipment drone attaches to HeadCenter
        /// instead.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlHuntress", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlToolbot", BaseDisplayRules(Vector3.zero, 2.281123F));
            itemDisplayRuleDict.Add("mdlEngi", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlMage", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlMerc", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlTreebot", BaseDisplayRules(new Vector3(0F, 0F, -1.5F), 0.7898852F));
            itemDisplayRuleDict.Add("mdlLoader", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlCroco", BaseDisplayRules(Vector3.zero, 3.321737F));
            itemDisplayRuleDict.Add("mdlCaptain", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlBandit2", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlRailGunner", BaseDisplayRules(Vector3.zero, 0.32757F));
            itemDisplayRuleDict.Add("mdlVoidSurvivor", BaseDisplayRules(Vector3.zero, 0.4437197F));
            itemDisplayRuleDict.Add("mdlScav", BaseDisplayRules(Vector3.zero, 6.516652F));

            itemDisplayRuleDict.Add("mdlEquipmentDrone", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = this.EquipmentDisplayModel,
                    childName = "HeadCenter",
                    localPos = new Vector3(0F, 0F, 0F),
                    localAngles = new Vector3(0F, 0F, 0F),
                    localScale = new Vector3(0.5482084F, 0.5482084F, 0.5482084F)
                }
            });
        }

        /// <summary>
        /// Multiplier applied to the user's damage stat for each hit; it also feeds the description
        /// text.
        /// </summary>
        public static float damageCoef = 7f;
        /// <summary>
        /// Targeting settings read by the base behaviour: enemies within 150 units with a filter
        /// angle of 50, sorted by distance and angle. The sort decides which target is first in
        /// currentTargets, and so which one the chain hits first.
        /// </summary>
        public class MultiTargetEquipTargetBehaviour : EquipmentMultiTargetBehaviour
        {
            public override float MaxAngleFilter => 50;
            public override float MaxDistance => 150;

            public override BullseyeSearch.SortMode SortMode => BullseyeSearch.SortMode.DistanceAndAngle;

            public override TargetOption TargetType => TargetOption.Enemy;

            public override GameObject GetTargetIndicatorPrefab(EquipmentSlot.UserTargetInfo info)
            {
                // The first target, which the orb chain also hits first, gets the indicator with
                // text and every other target the icon alone; currentTargets must not be empty
                // when this is asked.
                return info.hurtBox == currentTargets[0].hurtBox ? mainIndicator : partialIndicator;
            }
        }

        /// <summary>
        /// One leg of the chain: each instance flies to the front entry of safeTargetsList and, on
        /// arrival, queues the next instance with the same list object. Field defaults only matter
        /// when a creator leaves them unset; both creators in this file set every one.
        /// </summary>
        public class CourierOrb : Orb
        {
            public float damageValue;
            public GameObject attacker;
            public TeamIndex teamIndex;
            public bool isCrit;
            public ProcChainMask procChainMask;
            public DamageColorIndex damageColorIndex;
            public List<EquipmentSlot.UserTargetInfo> safeTargetsList;
            public GameObject effectPrefab;
            public float speed = 20f;
            public float scale = 1f;
            public float procCoefficient = 0.2f;

            public override void Begin()
            {
                // Removes the front target, so the list must hold at least one entry here;
                // OnActivationServer checks the count and OnArrival only queues a new orb when the
                // front hurtbox still exists.
                target = safeTargetsList[0].hurtBox;
                safeTargetsList.RemoveAt(0);
                // Flight time grows with distance: 50 units at speed 100 takes 0.5 seconds, and
                // that time is passed to the visual through genericFloat so it arrives together
                // with the hit.
                duration = distanceToTarget / speed;
                EffectData effectData = new EffectData
                {
                    scale = scale,
                    origin = origin,
                    genericFloat = duration
                };
                effectData.SetHurtBoxReference(target);
                EffectManager.SpawnEffect(effectPrefab, effectData, true);
            }

            /// <summary>
            /// A target destroyed in flight takes no damage, but the chain still continues with the
            /// remaining targets.
            /// </summary>
            public override void OnArrival()
            {
                if (target)
                {
                    HealthComponent healthComponent = target.healthComponent;
                    if (healthComponent)
                    {
                        // The hit carries no force and no inflictor; it is reported through
                        // OnHitEnemy and OnHitAll after TakeDamage so on-hit effects run with the
                        // orb's proc coefficient, which is 1 for chains started by activation.
                        DamageInfo info = new DamageInfo();
                        info.damage = damageValue;
                        info.attacker = attacker;
                        info.inflictor = null;
                        info.force = Vector3.zero;
                        info.crit = isCrit;
                        info.procChainMask = procChainMask;
                        info.procCoefficient = procCoefficient;
                        info.position = target.transform.position;
                        info.damageColorIndex = damageColorIndex;
                        healthComponent.TakeDamage(info);
                        GlobalEventManager.instance.OnHitEnemy(info, healthComponent.gameObject);
                        GlobalEventManager.instance.OnHitAll(info, healthComponent.gameObject);
                    }
                }
                // Targets that no longer have a hurtbox (for example, they died while the orb
                // was in flight) are dropped from the front until a live one is found. Only
                // one follow-up orb is queued per arrival, so the chain visits targets one at
                // a time. A current target that is gone sends the next orb from this orb's
                // origin.
                while (safeTargetsList.Count > 0)
                {
                    HurtBox hurtBox = safeTargetsList[0].hurtBox;
                    if (hurtBox)
                    {
                        OrbManager.instance.AddOrb(new CourierOrb
                        {
                            attacker = attacker,
                            damageColorIndex = damageColorIndex,
                            damageValue = damageValue,
                            effectPrefab = effectPrefab,
                            isCrit = isCrit,
                            origin = target ? target.transform.position : origin,
                            procChainMask = procChainMask,
                            procCoefficient = procCoefficient,
                            safeTargetsList = safeTargetsList,
                            scale = scale,
                            speed = speed,
                            teamIndex = teamIndex,
                        });
                        return;
                    }
                    else
                    {
                        safeTargetsList.RemoveAt(0);
                    }
                }
                // This is reached when the list is used up or when every remaining hurtbox is
                // gone.
                EquipmentSlot attackerSlot = attacker ? attacker.GetComponent<EquipmentSlot>() : null;
                // The coroutine runs on the slot's MonoBehaviour because the orb is not a
                // component and cannot host one; it stops if that object is destroyed.
                if (attackerSlot)
                {
                    attackerSlot.StartCoroutine(ReturnCourierSphereServer(attackerSlot.gameObject));
                }
            }

            /// <summary>
            /// After 0.5 seconds, if the owner still exists and has an inventory, drops whatever
            /// equipment is in the slot at that moment, when it maps to a pickup, and puts this
            /// equipment back. Equipment picked up while the sphere was out is thrown out as a
            /// droplet rather than overwritten.
            /// </summary>
            private IEnumerator ReturnCourierSphereServer(GameObject ownerObject)
            {
                yield return new WaitForSeconds(0.5f);
                if (!ownerObject) { yield break; }

                CharacterBody characterBody = ownerObject.GetComponent<CharacterBody>();
                Inventory userInventory = characterBody ? characterBody.inventory : null;
                if (userInventory)
                {
                    EquipmentIndex userEquipmentIndex = userInventory.currentEquipmentIndex;
                    PickupIndex equipDrop = PickupCatalog.FindPickupIndex(userEquipmentIndex);
                    if (equipDrop != PickupIndex.none)
                    {
                        // Launched from the body's core with a random sideways speed between -4
                        // and 4 on x and z and 20 upward.
                        PickupDropletController.CreatePickupDroplet(equipDrop, characterBody.corePosition, new Vector3(UnityEngine.Random.Range(-4f, 4f), 20f, UnityEngine.Random.Range(-4f, 4f)));
                    }
                    userInventory.SetEquipmentIndex(MultiTargetEquip.instance.EquipmentDef.equipmentIndex);
                }
            }
        }

        /// <summary>
        /// Fades in the sphere on a newly spawned display follower: an extra material is appended
        /// on Start, its alpha driven by an eased curve over 2 seconds, then removed.
        /// </summary>
        public class CourierTeleportInController : MonoBehaviour
        {
            private static float timeMax = 2f;
            /// <summary>
            /// Runs from 1 at age 0 to 0 at age 2 with flat ends; at age 1 the value is 0.5.
            /// </summary>
            private static AnimationCurve alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            private float age;
            private Material materialInstance;
            private MeshRenderer meshRenderer;

            public void Start()
            {
                Util.PlaySound(EntityStates.SpawnTeleporterState.soundString, gameObject);
                materialInstance = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<Material>("materials/matSummonRoboBall"));
                meshRenderer = GetComponentInChildren<MeshRenderer>();
                var materialArray = meshRenderer.sharedMaterials;
                // The instance is appended after the model's own materials; OnDestroy removes
                // index 1, so the renderer must have had exactly one material before.
                HG.ArrayUtils.ArrayAppend(ref materialArray, ref materialInstance);
                meshRenderer.sharedMaterials = materialArray;
            }

            public void Update()
            {
                age += Time.deltaTime;
                if (age >= timeMax)
                {
                    // Destroy removes only this component, and only after the current frame, so
                    // the alpha below is still set once more before OnDestroy cleans up.
                    Destroy(this);
                }
                if (materialInstance)
                {
                    materialInstance.SetFloat("_ExternalAlpha", alphaCurve.Evaluate(age / timeMax));
                }
            }

            public void OnDestroy()
            {
                var materialArray = meshRenderer.sharedMaterials;
                // Removes one material at index 1, where Start appended the instance, and destroys
                // that copy so it does not outlive the fade.
                HG.ArrayUtils.ArrayRemoveAtAndResize(ref materialArray, 1, 1);
                meshRenderer.sharedMaterials = materialArray;
                UnityEngine.Object.Destroy(materialInstance);
            }
        }
    }
}
