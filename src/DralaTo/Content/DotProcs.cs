/*
 * Adds a legendary item with two effects: damage-over-time ticks can trigger the holder's on-hit
 * effects, and hits of at least four times the attacker's damage stat add an extra
 * damage-over-time effect. Whenever a DOT stack is added on the server, the attacker's
 * DotProcsBehaviourServer records the proc chain mask of the hit that caused it. That mask is read
 * from the static globalServerTrackedProcChainMask, which the TakeDamage and OnHitEnemy hooks set
 * only while their original methods run. When a tick from that DotController later reaches
 * TakeDamage, the stored mask is put back on the damage, its proc coefficient is raised and a crit
 * is rolled. After the original damage runs, OnHitEnemy and OnHitAll are called by hand.
 */
using Spikestrip2_0.Core;
using System.Collections.Generic;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DralaTo.Content
{
    /// <summary>
    /// Init builds the buff, the DOT, the hit effect and the hooks. The nested
    /// DotProcsBehaviourServer on each holder keeps the masks that the hooks read back.
    /// </summary>
    public class DotProcs : ItemBase<DotProcs>
    {
        public override string ItemToken => "DOTPROCS";

        public override string ItemName => "Blood Orange";
        public override string ItemPickup => "Damage-over-time effects activate your 'On Hit' items. High damage hits also inflict damage-over-time.";

        public override string ItemDescription => $"Damage-over-time effects activate your <style=cIsDamage>On Hit</style> items at a rate of <style=cIsUtility>50%</style> <style=cStack>(+50% per stack)</style>. Hits that deal <style=cIsDamage>more than 400% damage</style> also deal an additional <style=cIsDamage>600% damage</style> over time.";

        public override string ItemLore => "Order: Blood Orange\r\nTracking Number: 976*****\r\nEstimated Delivery: 03/08/2087\r\nShipping Method: High Priority/Fragile\r\nShipping Address: 178654, Hallmark, Saturn\r\nShipping Details:\r\n\r\nI'd recommend keeping this one in the box...if you do feel the need to take it out, keep a SAFE DISTANCE! Mendelson went and touched the darn thing, started leeching the blood right out of his hand. His lower arm went grey faster than you can rhyme orange with banana. Luckily me and a few pals pulled him away; he's expected to make a full recovery within the month (needed a blood donor though, and wow are those getting pricy these days).\r\n\r\nAnyway, please don't be a Mendelson; I sort of like you. If I didn't like you then you wouldn't be recieving this wonderful gift, after all. :) - JJ\r\n";

        public override ItemTier Tier => ItemTier.Tier3;

        public override ItemTag[] ItemTags => new[] { ItemTag.Utility };

        public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texBloodOrangeIcon.png");

        /// <summary>
        /// The TakeDamage tick path requires this behaviour on the attacker. The DOT-stack hook
        /// records masks only for attackers that have it.
        /// </summary>
        public override System.Type ItemBehaviour => typeof(DotProcsBehaviourServer);

        /// <summary>
        /// The behaviour exists only on the server, which matches the server-side DOT stack hook
        /// that fills its dictionary.
        /// </summary>
        public override bool ServerOnlyBehaviour => true;

        /// <summary>
        /// Holds the mask of the hit being processed. It is set just before the original TakeDamage
        /// or OnHitEnemy runs and reset to default in their finally blocks. DOT stacks added inside
        /// those calls copy it through CompoundOrResetMask, and stacks added outside them see an
        /// empty mask.
        /// </summary>
        public static ProcChainMask globalServerTrackedProcChainMask = new ProcChainMask();
        /// <summary>
        /// Bleed's proc type doubles as this item's marker. TryApplyOrangeDot skips hits whose
        /// chain already holds BleedOnHit, and stacks of both bleed and this DOT add it to their
        /// stored masks.
        /// </summary>
        public static ProcType bloodOrangeProcType = ProcType.BleedOnHit;
        public static BuffDef bloodOrangeBuff;
        public static DotController.DotIndex bloodOrangeDotIndex;
        /// <summary>
        /// Registered during static initialisation and used as the colour of this DOT's damage
        /// numbers.
        /// </summary>
        public static DamageColorIndex orangeDamageColorIndex = ColorsAPI.RegisterDamageColor(SpikestripUtil.ColorRGB(225f, 101f, 65f, 1f));
        public static GameObject dotProcImpactEffect;

        public override void Init()
        {
            base.Init();

            // A visible, non-stacking buff that is tied to the DOT registered below.
            bloodOrangeBuff = ScriptableObject.CreateInstance<BuffDef>();
            bloodOrangeBuff.buffColor = Color.white;
            bloodOrangeBuff.canStack = false;
            bloodOrangeBuff.iconSprite = SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texBuffBloodOrangeIcon.png");
            bloodOrangeBuff.isDebuff = false;
            bloodOrangeBuff.isHidden = false;

            ContentAddition.AddBuffDef(bloodOrangeBuff);

            // With a 0.5 coefficient every 0.25 seconds, a 3-second stack (proc coefficient 1 in
            // TryApplyOrangeDot) deals 12 ticks × 0.5 = 600% damage, which matches the
            // description.
            bloodOrangeDotIndex = DotAPI.RegisterDotDef(0.25f, 0.5f, orangeDamageColorIndex, bloodOrangeBuff);

            // Clones the generic blood spurt, and the false argument leaves the clone unregistered
            // for networking.
            dotProcImpactEffect = PrefabAPI.InstantiateClone(SpikestripUtil.LegacyLoad<GameObject>("Prefabs/Effects/ImpactEffects/SpurtGenericBlood"), "DotProcImpact", false);
            ParticleSystem procImpactEffectParticles = dotProcImpactEffect.GetComponentInChildren<ParticleSystem>();
            ParticleSystem.MainModule particleSystemMainModule = procImpactEffectParticles.main;
            // Hierarchy scaling lets both the 4× child scale and the per-spawn scale applied
            // through applyScale reach the particles.
            particleSystemMainModule.scalingMode = ParticleSystemScalingMode.Hierarchy;
            procImpactEffectParticles.transform.localScale = Vector3.one * 4f;
            ParticleSystemRenderer procImpactEffectParticleRenderer = procImpactEffectParticles.GetComponent<ParticleSystemRenderer>();
            // The material is copied so that tinting it red leaves the source effect's shared
            // material unchanged.
            Material impactBloodMat = Object.Instantiate(procImpactEffectParticleRenderer.material);
            impactBloodMat.SetColor("_TintColor", Color.red);
            procImpactEffectParticleRenderer.material = impactBloodMat;
            EffectComponent procImpactEffectComponent = dotProcImpactEffect.GetComponent<EffectComponent>();
            procImpactEffectComponent.applyScale = true;

            ContentAddition.AddEffect(dotProcImpactEffect);

            // Hooks are added only after the buff, DOT index and effect exist, because every
            // handler relies on them.
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            On.RoR2.DotController.OnDotStackAddedServer += DotController_OnDotStackAddedServer;
        }

        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Set only when a tick is routed through the item, so that on-hit events are raised
            // after the original damage.
            bool procBloodOrangeEffect = false;

            // A dotIndex of -1 marks damage that is not from a DOT, so only DOT damage with a live
            // attacker is considered.
            if ((int)damageInfo.dotIndex != -1 && damageInfo.attacker)
            {
                CharacterBody iAttacker = damageInfo.attacker.GetComponent<CharacterBody>();
                if (damageInfo.attacker && iAttacker)
                {
                    DotProcsBehaviourServer iAttackerBehaviour = damageInfo.attacker.GetComponent<DotProcsBehaviourServer>();
                    // DOT damage is expected to come from a DotController inflictor, and that
                    // instance is the key for the stored masks.
                    DotController iInflictor = damageInfo.inflictor ? damageInfo.inflictor.GetComponent<DotController>() : null;
                    if (iAttacker.inventory && iAttackerBehaviour && iInflictor)
                    {
                        int stackCount = iAttacker.inventory.GetItemCountEffective(ItemDef);
                        if (stackCount > 0)
                        {
                            // Adds 0.5 per stack to the tick's existing coefficient; for example,
                            // 2 stacks on a 0 coefficient give 1.0. This raises on-hit proc
                            // chances and, through TryApplyOrangeDot, the length of any extra DOT.
                            damageInfo.procCoefficient += 0.5f * stackCount;
                            // The fresh crit roll is carried into both the damage call and the
                            // manual on-hit calls.
                            damageInfo.crit = iAttacker.RollCrit();
                            // Restores the mask recorded when this DOT type was last stacked on
                            // this controller, so the tick carries the chain of the hits that
                            // applied it. Without a record, the tick keeps its own mask.
                            if (iAttackerBehaviour.storedProcChainMasks.TryGetValue(iInflictor, out ProcChainMask[] procChainMasks))
                            {
                                damageInfo.procChainMask = procChainMasks[(int)damageInfo.dotIndex];
                            }
                            EffectData hitImpactEffectData = new EffectData()
                            {
                                origin = damageInfo.position,
                                rotation = Util.QuaternionSafeLookRotation(damageInfo.force != Vector3.zero ? damageInfo.force : Random.onUnitSphere),
                                scale = self.GetComponent<CharacterBody>() ? self.GetComponent<CharacterBody>().radius : 1f
                            };
                            // The true argument sends the effect to clients as well.
                            EffectManager.SpawnEffect(dotProcImpactEffect, hitImpactEffectData, true);
                            procBloodOrangeEffect = true;
                        }
                    }
                }
            }

            // Publishes the mask for the duration of the original damage, so any DOT stack it adds
            // records this hit's chain.
            globalServerTrackedProcChainMask = damageInfo.procChainMask;
            try
            {
                orig(self, damageInfo);
            }
            finally
            {
                // Resetting in finally keeps the mask out of later, unrelated DOT stacks even if
                // the original throws.
                globalServerTrackedProcChainMask = default(ProcChainMask);
                if (procBloodOrangeEffect)
                {
                    // Raised after the damage and outside the published window. OnHitEnemy goes
                    // through the hook below, which publishes the restored mask again, so DOTs
                    // applied by on-hit items inherit it and TryApplyOrangeDot also runs.
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, self.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, self.gameObject);
                }
            }
        }

        /// <summary>
        /// Wraps on-hit processing so that DOTs applied by on-hit items, and this item's own DOT,
        /// record the mask of the hit that caused them.
        /// </summary>
        private void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            globalServerTrackedProcChainMask = damageInfo.procChainMask;
            try
            {
                orig(self, damageInfo, victim);
                // Called inside the try so that the orange DOT stack is also added while the mask
                // is published.
                TryApplyOrangeDot(damageInfo, victim);
            }
            finally
            {
                globalServerTrackedProcChainMask = default(ProcChainMask);
            }
        }

        public void TryApplyOrangeDot(DamageInfo damageInfo, GameObject victim)
        {
            // Requires a positive proc coefficient, an unrejected hit, an active server, and both
            // attacker and victim present.
            if (damageInfo.procCoefficient != 0f && !damageInfo.rejected && NetworkServer.active && damageInfo.attacker && victim && damageInfo.procCoefficient > 0f)
            {
                CharacterBody iDamageInfoAttacker = damageInfo.attacker.GetComponent<CharacterBody>();
                Inventory iDamageInfoAttackerInv = iDamageInfoAttacker ? iDamageInfoAttacker.inventory : null;
                // A chain that already holds BleedOnHit is skipped. This covers ticks of this DOT
                // and of bleed whose stored masks were restored, so the DOT cannot feed itself.
                if (iDamageInfoAttackerInv && iDamageInfoAttackerInv.GetItemCountEffective(ItemDef) > 0 && !damageInfo.procChainMask.HasProc(bloodOrangeProcType))
                {
                    // Compares the hit with the attacker's damage stat: with damage 12, a hit of
                    // 48 gives 4.0 and qualifies, while a hit of 47 does not.
                    if (damageInfo.damage / iDamageInfoAttacker.damage >= 4f)
                    {
                        // Duration is 3 seconds per point of proc coefficient, so 1.0 gives 3 s
                        // and 0.5 gives 1.5 s. maxStacksFromAttacker of 1 limits this attacker to
                        // one stack on the victim.
                        InflictDotInfo inflictDotInfo = new InflictDotInfo
                        {
                            attackerObject = damageInfo.attacker,
                            victimObject = victim,
                            damageMultiplier = 1f,
                            dotIndex = bloodOrangeDotIndex,
                            duration = 3f * damageInfo.procCoefficient,
                            maxStacksFromAttacker = 1u
                        };
                        DotController.InflictDot(ref inflictDotInfo);
                    }
                }
            }
        }

        private void DotController_OnDotStackAddedServer(On.RoR2.DotController.orig_OnDotStackAddedServer orig, DotController self, DotController.DotStack dotStack)
        {
            // The original runs first so the new stack already exists. The current mask is then
            // recorded on the attacker's behaviour, and attackers without it keep no record.
            orig(self, dotStack);
            DotProcsBehaviourServer iAttackerBehaviour = dotStack.attackerObject ? dotStack.attackerObject.GetComponent<DotProcsBehaviourServer>() : null;
            if (iAttackerBehaviour)
            {
                iAttackerBehaviour.AddProcChainMask(self, dotStack);
            }
        }

        public override void AssignItemModels()
        {
            ItemPickupModel = PrefabAPI.InstantiateClone(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("BloodOrange.prefab"), "PickupBloodOrange", false).UpdateGameObjectShader();
            Transform orange = ItemPickupModel.transform.Find("holder/orange");
            MeshRenderer orangeMeshRenderer = orange.GetComponent<MeshRenderer>();
            orangeMeshRenderer.material.EnableKeyword("FORCE_SPEC");
            // The material is copied so that enabling dithering affects only this item's blood.
            Material bloodMat = Object.Instantiate(SpikestripUtil.AddressablesLoad<Material>("c6b7321c381a7f74a9d362ba0eb515f3"));
            bloodMat.EnableKeyword("DITHER");
            Transform blood = ItemPickupModel.transform.Find("holder/blood");
            blood.GetComponent<MeshRenderer>().material = bloodMat;
            Transform pointLight = ItemPickupModel.transform.Find("holder/Point Light");
            Light light = pointLight.GetComponent<Light>();
            light.intensity = 30f;
            light.range = 1.5f;
            FlickerLight flickerLight = pointLight.gameObject.AddComponent<FlickerLight>();
            flickerLight.light = light;
            // Two layered sine waves drive the light's flicker.
            flickerLight.sinWaves = new Wave[]
            {
                new Wave()
                {
                    amplitude = 0.5f,
                    frequency = 1f
                },
                new Wave()
                {
                    amplitude = 0.2f,
                    frequency = 0.5f
                }
            };

            // The display copy is taken here, before the pickup's trail material, drips and pin
            // removal. None of those pickup-only changes carry over to it, so the display keeps
            // its pin.
            ItemDisplayModel = PrefabAPI.InstantiateClone(ItemPickupModel, "DisplayBloodOrange", false);
            Transform bloodTrails = ItemPickupModel.transform.Find("holder/blood trails");
            bloodTrails.GetComponent<MeshRenderer>().material = bloodMat;

            // Borrows the drip particles from the cripple effect and parents them under the
            // pickup's holder, half a unit below it.
            GameObject runtimeBloodDrips = PrefabAPI.InstantiateClone(SpikestripUtil.LegacyLoad<GameObject>("prefabs/temporaryvisualeffects/CrippleEffect").transform.Find("Visual/Drips").gameObject, "blood drips", false);
            runtimeBloodDrips.transform.SetParent(ItemPickupModel.transform.Find("holder"));
            runtimeBloodDrips.transform.localPosition = new Vector3(0, -0.5f, 0);
            runtimeBloodDrips.transform.localScale = new Vector3(1.5f, 1f, 1.5f);
            ParticleSystemRenderer particleSystemRenderer = runtimeBloodDrips.GetComponent<ParticleSystemRenderer>();
            particleSystemRenderer.mesh = null;
            particleSystemRenderer.material = bloodMat;

            Object.DestroyImmediate(ItemPickupModel.transform.Find("holder/pin").gameObject);
            // The display model loses its blood trails and gets a shorter light range than the
            // pickup's 1.5.
            Object.DestroyImmediate(ItemDisplayModel.transform.Find("holder/blood trails").gameObject);
            ItemDisplayModel.transform.Find("holder/Point Light").GetComponent<Light>().range = 0.5f;

            // Renderer infos are generated after all edits, so they cover only the renderers the
            // display model still has.
            ItemDisplay itemDisplay = ItemDisplayModel.AddComponent<ItemDisplay>();
            itemDisplay.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel, false);
        }

        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            // Adds one ParentedPrefab rule per body model name. Each places ItemDisplayModel on a
            // named child transform with a tuned position, rotation and uniform scale, and most
            // use Chest.
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.23863F, 0.52669F, -0.10322F),
                    localAngles = new Vector3(316.8034F, 288.1698F, 69.26473F),
                    localScale = new Vector3(0.0835F, 0.0835F, 0.0835F)
                }
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.2561F, 0.30105F, -0.00152F),
                    localAngles = new Vector3(324.428F, 209.1001F, 115.9055F),
                    localScale = new Vector3(0.0626F, 0.0626F, 0.0626F)
                }
            });
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(2.08912F, 3.46538F, -1.49216F),
                    localAngles = new Vector3(346.9209F, 270.5325F, 92.01743F),
                    localScale = new Vector3(0.60822F, 0.60822F, 0.60822F)
                }
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.01806F, 0.61597F, -0.25157F),
                    localAngles = new Vector3(27.34335F, 265.6688F, 82.72406F),
                    localScale = new Vector3(0.11389F, 0.11389F, 0.11389F)
                }
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.13598F, 0.42375F, -0.07561F),
                    localAngles = new Vector3(1.81937F, 245.0162F, 94.79094F),
                    localScale = new Vector3(0.06598F, 0.06598F, 0.06598F)
                }
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.16931F, 0.40814F, -0.14655F),
                    localAngles = new Vector3(340.1609F, 272.3493F, 82.76094F),
                    localScale = new Vector3(0.07271F, 0.07271F, 0.07271F)
                }
            });
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    // This body uses FlowerBase instead of Chest.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "FlowerBase",
                    localPos = new Vector3(-0.30251F, 1.02777F, 0.34856F),
                    localAngles = new Vector3(48.67057F, 327.506F, 60.1874F),
                    localScale = new Vector3(0.22236F, 0.22236F, 0.22236F)
                }
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmR",
                    localPos = new Vector3(-0.00546F, 0.2461F, -0.1817F),
                    localAngles = new Vector3(326.3639F, 297.9528F, 135.4316F),
                    localScale = new Vector3(0.05818F, 0.05818F, 0.05818F)
                }
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-2.86652F, 1.99875F, 4.62465F),
                    localAngles = new Vector3(358.9185F, 62.00133F, 150.2076F),
                    localScale = new Vector3(0.8035F, 0.8035F, 0.8035F)
                }
            });
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(0.19629F, 0.51207F, -0.24692F),
                    localAngles = new Vector3(5.26093F, 90.45467F, 32.77518F),
                    localScale = new Vector3(0.07032F, 0.07032F, 0.07032F)
                }
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "ClavicleR",
                    localPos = new Vector3(0.18718F, 0.01198F, -0.12282F),
                    localAngles = new Vector3(9.06273F, 236.7618F, 147.7266F),
                    localScale = new Vector3(0.05524F, 0.05524F, 0.05524F)
                }
            });
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "ClavicleR",
                    localPos = new Vector3(0.04502F, 0.21427F, -0.15626F),
                    localAngles = new Vector3(331.2475F, 286.7206F, 105.9696F),
                    localScale = new Vector3(0.05321F, 0.05321F, 0.05321F)
                }
            });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmL",
                    localPos = new Vector3(0.19285F, 0.12577F, -0.07271F),
                    localAngles = new Vector3(331.0556F, 205.244F, 142.6228F),
                    localScale = new Vector3(0.07048F, 0.07048F, 0.07048F)
                }
            });
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(7.54384F, 4.36956F, 2.97733F),
                    localAngles = new Vector3(330.2531F, 292.9532F, 19.69187F),
                    localScale = new Vector3(1.16353F, 1.16353F, 1.16353F)
                }
            });
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule()
                {
                    // The turret carries the item on its Head.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.949F, 1.03647F, -0.23108F),
                    localAngles = new Vector3(2.10367F, 340.7558F, 29.70926F),
                    localScale = new Vector3(0.23194F, 0.23194F, 0.23194F)
                }
            });
        }

        /// <summary>
        /// Per-holder server state: for each DotController it keeps one ProcChainMask per DOT type.
        /// Masks are filled as stacks are added and read back by ticks in TakeDamage.
        /// </summary>
        public class DotProcsBehaviourServer : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Entries are removed when their controller is destroyed while this behaviour is
            /// enabled.
            /// </summary>
            public Dictionary<DotController, ProcChainMask[]> storedProcChainMasks = new Dictionary<DotController, ProcChainMask[]>();

            public void AddProcChainMask(DotController dotController, DotController.DotStack dotStack)
            {
                if (!storedProcChainMasks.TryGetValue(dotController, out ProcChainMask[] procChainMasks))
                {
                    // The array is sized from dotDefs when created, so it has a slot for every DOT
                    // index registered by then and is indexed directly by DotIndex.
                    procChainMasks = new ProcChainMask[DotController.dotDefs.Length];
                    storedProcChainMasks.Add(dotController, procChainMasks);
                }

                // Works on the array slot by reference so that the changes below persist without
                // writing back.
                ref ProcChainMask procChainMask = ref procChainMasks[(int)dotStack.dotIndex];
                CompoundOrResetMask(ref procChainMask, dotController, dotStack);

                // Each stack marks the proc type tied to its own DOT, so that DOT's ticks carry it
                // in their chain. Procs that check for that type then treat it as already used.
                if (dotStack.dotIndex == DotController.DotIndex.Bleed)
                {
                    procChainMask.AddProc(ProcType.BleedOnHit);
                }

                if (dotStack.dotIndex == bloodOrangeDotIndex)
                {
                    procChainMask.AddProc(bloodOrangeProcType);
                }

                if (dotStack.dotIndex == DotController.DotIndex.Fracture)
                {
                    procChainMask.AddProc(ProcType.FractureOnHit);
                }
            }

            /// <summary>
            /// Merges the published mask into the slot or replaces the slot with it, depending on
            /// whether the DOT type is already active on the controller.
            /// </summary>
            public void CompoundOrResetMask(ref ProcChainMask procChainMask, DotController dotController, DotController.DotStack dotStack)
            {
                for (int i = 0; i < dotController.dotStackList.Count; i++)
                {
                    DotController.DotStack currentDotStack = dotController.dotStackList[i];
                    // Another stack of the same type means the slot still describes live stacks,
                    // so the new hit's bits are OR-ed in: masks A then B give A|B. The new stack
                    // itself is skipped so it doesn't count as a prior one.
                    if (currentDotStack.dotIndex == dotStack.dotIndex && currentDotStack != dotStack)
                    {
                        procChainMask.mask |= globalServerTrackedProcChainMask.mask;
                        return;
                    }
                }
                // No other stack of this type remains, so the old mask is replaced. Outside a
                // published window, this leaves the slot empty.
                procChainMask.mask = globalServerTrackedProcChainMask.mask;
            }

            /// <summary>
            /// Drops the entry for a destroyed controller before the original runs, so the
            /// dictionary does not keep destroyed keys.
            /// </summary>
            private void DotController_OnDestroy(On.RoR2.DotController.orig_OnDestroy orig, DotController self)
            {
                if (storedProcChainMasks.ContainsKey(self))
                {
                    storedProcChainMasks.Remove(self);
                }
                orig(self);
            }

            public void OnEnable()
            {
                // Each enabled behaviour subscribes its own handler, and OnDisable removes that
                // same handler.
                On.RoR2.DotController.OnDestroy += DotController_OnDestroy;
            }

            public void OnDisable()
            {
                On.RoR2.DotController.OnDestroy -= DotController_OnDestroy;
            }
        }
    }
}
