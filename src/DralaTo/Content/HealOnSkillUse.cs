/*
 * Heals a character each time it uses a stock-consuming skill whose base recharge interval exceeds
 * 0.5 seconds, as long as the remaining stock passes a check. The per-body behaviour listens to
 * the body's authority-side skill activation event. It heals at once, or, for skills whose
 * cooldown begins at skill end, adds a temporary component that waits until the skill's state
 * machine leaves the activation state. The heal is 4 plus 1% of full health per stack. A server
 * applies it directly. Elsewhere it is sent as a network message, and the server clamps it against
 * the same formula using its own stack count. The remaining code registers that message and builds
 * the pickup model and the per-character display rules.
 */
using Spikestrip2_0.Core;
using UnityEngine;
using RoR2;
using System.Runtime;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;
using System;

namespace DralaTo.Content
{
	public class HealOnSkillUse : ItemBase<HealOnSkillUse>
	{
        /// <summary>
        /// Per-body component for holders of the item; body and stack come from
        /// CharacterBody.ItemBehavior.
        /// </summary>
        public class HealOnSkillUseBehaviour : CharacterBody.ItemBehavior
        {
            /// <summary>
            /// Shared by the immediate path and the deferred WaitForHealAuthority path, so both
            /// heal through the same stock check and formula.
            /// </summary>
            public void HealFromSkillAuthority(GenericSkill genericSkill)
            {
                // A skill only heals when the stock left after use is no more than maxStock minus
                // one recharge's worth. With maxStock 3 and rechargeStock 1, stockMissing is 2: a
                // remaining stock of 2 heals, 3 does not. With maxStock 1, stockMissing is 0, so
                // only a stock of 0 heals.
                var clampedStock = Mathf.Min(genericSkill.rechargeStock, genericSkill.maxStock);
                
                var stockMissing = genericSkill.maxStock - clampedStock;

                if(genericSkill.stock > stockMissing)
                {
                    return;
                }

                var HealthComp = body.healthComponent;
                if (!HealthComp)
                    //Skip this function if we can't find health component...
                    return;

                // The sound plays on whichever side runs this, before the heal is applied or sent.
                Util.PlaySound("Play_item_proc_crit_heal", base.gameObject);

                // For example, 200 full health and 2 stacks give 0.01 * 200 * 2 + 4 = 8.
                var healAmount = 0.01f * HealthComp.fullHealth * stack + 4;
                //Give the HealthComponent a little healing.
                if (NetworkServer.active)
                    HealthComp.Heal(healAmount, default(ProcChainMask), true);
                else
                {
                    // Without an active server, the heal cannot be applied locally, so the body's
                    // network id is sent for the server to resolve. If the body has no
                    // NetworkIdentity, nothing heals, but the sound has already played.
                    var networkIdentity = body.GetComponent<NetworkIdentity>();
                    if (networkIdentity)
                        new SkillUseHealServer(healAmount, networkIdentity.netId).Send(NetworkDestination.Server);
                }
            }

            public void Start()
            {
                // Paired with the unsubscribe in OnDestroy so a removed behaviour is not called by
                // a body that still exists.
                body.onSkillActivatedAuthority += OnSkillActivatedAuthority;
            }

            public void OnDestroy()
            {
                body.onSkillActivatedAuthority -= OnSkillActivatedAuthority;
            }

            /// <summary>
            /// Every heal starts from this filter, and every filter failure means no heal for that
            /// activation.
            /// </summary>
            void OnSkillActivatedAuthority(GenericSkill genericSkill)
            {
                // Skills that consume no stock never heal.
                if(genericSkill.skillDef.stockToConsume <= 0)
                {
                    return;
                }

                // Skills with a base recharge interval of 0.5 seconds or less are ignored.
                if(genericSkill.baseRechargeInterval > 0.5f)
                {
                    if(!genericSkill.beginSkillCooldownOnSkillEnd)
                    {
                        HealFromSkillAuthority(genericSkill);
                    } else
                    {
                        // Each qualifying activation adds its own waiter, so several can exist on
                        // the body at once, each tracking one skill.
                        var waitForHealAuthority = body.gameObject.AddComponent<WaitForHealAuthority>();
                        waitForHealAuthority.trackedSkill = genericSkill;
                    }
                }
            }

            //Since secondaries like Toolbots Buzzsaw start precombatting (so that the stocks return to normal early), we wait until they start being used...
            public class WaitForHealAuthority : MonoBehaviour
            {
                /// <summary>
                /// Assigned right after AddComponent, before the component's first FixedUpdate
                /// runs.
                /// </summary>
                public GenericSkill trackedSkill;

                /// <summary>
                /// Destroy only takes effect at the end of the frame, and FixedUpdate can run more
                /// than once per frame. This flag stops a second heal in that window.
                /// </summary>
                bool sentHeal;

                public void FixedUpdate()
                {
                    // If the skill or its state machine is gone, the waiter removes itself without
                    // healing.
                    if(!trackedSkill || (trackedSkill && !trackedSkill.stateMachine))
                    {
                        Destroy(this);
                        return;
                    }

                    // It uses the current state, or the queued next state when there is none.
                    // While that is still the skill's activation state, it keeps waiting. The
                    // first fixed step that sees any other state type triggers the heal.
                    if ((trackedSkill.stateMachine.state ?? trackedSkill.stateMachine.nextState).GetType() == trackedSkill.activationState.stateType || sentHeal)
                        return;

                    // If the item behaviour is no longer on this object, no heal happens, but the
                    // waiter is still removed.
                    var healOnBehaviour = GetComponent<HealOnSkillUseBehaviour>();
                    if (healOnBehaviour)
                    {
                        healOnBehaviour.HealFromSkillAuthority(trackedSkill);
                    }

                    sentHeal = true;
                    Destroy(this);
                }
            }

            /// <summary>
            /// Client-to-server request carrying the heal amount and the body's network id.
            /// </summary>
            public class SkillUseHealServer : R2API.Networking.Interfaces.INetMessage, R2API.Networking.Interfaces.ISerializableObject
            {
                /// <summary>
                /// Empty instance for the receiving side, filled afterwards by Deserialize.
                /// </summary>
                public SkillUseHealServer() { }

                public SkillUseHealServer(float healAmount, NetworkInstanceId gameObjectID)
                {
                    HealAmount = healAmount;
                    GameObjectID = gameObjectID;
                }

                float HealAmount;
                NetworkInstanceId GameObjectID;

                public void Serialize(NetworkWriter writer)
                {
                    // The write order (float, then network id) must match the read order in
                    // Deserialize, or both fields are misread.
                    writer.Write(HealAmount);
                    writer.Write(GameObjectID);
                }

                public void Deserialize(NetworkReader reader)
                {
                    HealAmount = reader.ReadSingle();
                    GameObjectID = reader.ReadNetworkId();
                }

                /// <summary>
                /// Does nothing off the server. The server never trusts the sent amount beyond the
                /// bound it recomputes itself.
                /// </summary>
                public void OnReceived()
                {
                    if (!NetworkServer.active)
                    {
                        return;
                    }

                    // An id that resolves to no object heals nothing.
                    var bodyObject = Util.FindNetworkObject(GameObjectID);
                    if (bodyObject)
                    {
                        var healOnBehaviour = bodyObject.GetComponent<HealOnSkillUseBehaviour>();
                        // The server's own copy of the body must hold the item, so a message for a
                        // body without it does nothing.
                        if (!healOnBehaviour || healOnBehaviour.stack <= 0)
                        {
                            return;
                        }

                        var HealthComp = bodyObject.GetComponent<HealthComponent>();
                        if (HealthComp)
                        {
                            // Same formula as the sender, but using the server's stack. For
                            // example, 300 full health and 1 stack give a cap of 7, so a sent 1000
                            // applies 7 and a negative amount applies 0.
                            var maxHealAmount = 0.01f * HealthComp.fullHealth * healOnBehaviour.stack + 4;
                            var appliedHealAmount = Mathf.Clamp(HealAmount, 0f, maxHealAmount);
                            // NaN fails every comparison inside Mathf.Clamp and would come back as
                            // NaN, so the cap is used instead.
                            if (float.IsNaN(HealAmount))
                            {
                                appliedHealAmount = maxHealAmount;
                            }
                            HealthComp.Heal(appliedHealAmount, default(ProcChainMask), true);
                        }
                    }
                }
            }
        }

		public override string ItemToken => "HEALONSKILLUSE";
		public override string ItemName => "Sunrise Smoothie";
		public override string ItemPickup => "Heal on skill use.";
		public override string ItemDescription => "<style=cIsHealing>Heal</style> for <style=cIsHealing>4</style> plus an additional <style=cIsHealing>1% <style=cStack>(+1% per stack)</style></style> of <style=cIsHealing>maximum health</style> upon using any skill.";
		public override string ItemLore => null;
		public override ItemTier Tier => ItemTier.Tier2;
        public override ItemTag[] ItemTags => new ItemTag[1] { ItemTag.Healing };
        public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texSmoothieIcon.png");
        public override System.Type ItemBehaviour => typeof(HealOnSkillUseBehaviour);
        /// <summary>
        /// Skill activations are observed on the authority side, which need not be the server, so
        /// the behaviour must also exist there to send its heal message.
        /// </summary>
        public override bool ServerOnlyBehaviour => false; // <---- do NOT change this unless you know what you are doing. Alternatively make a new class that derives from ItemBase, like the ItemBase class does

        public override void Init()
        {
            base.Init();

            // Registered during item setup so SkillUseHealServer can be sent and dispatched to
            // OnReceived.
            NetworkingAPI.RegisterMessageType<HealOnSkillUseBehaviour.SkillUseHealServer>();
        }

        public override void AssignItemModels()
        {
            ItemPickupModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("Smoothie.prefab"), true);

            var smoothieTransform = ItemPickupModel.transform.Find("mdlSmoothie");
            // Borrows a material from the base game's bauble pickup model to use for the drink.
            var BaseClearMaterial = LegacyResourcesAPI.Load<GameObject>("prefabs/pickupmodels/PickupBauble").transform.Find("BaubleSand").GetComponent<MeshRenderer>().material;

            var smoothieRenderer = smoothieTransform.GetComponent<MeshRenderer>();
            // Works on an instantiated copy, so the texture, colour and keyword changes below
            // leave the base game's bauble material untouched.
            smoothieRenderer.material = UnityEngine.Object.Instantiate(BaseClearMaterial);
            var smoothieMaterial = smoothieRenderer.material;
            // The texture is cleared, then the copy is tinted and its FLOWMAP keyword is turned
            // off.
            smoothieMaterial.mainTexture = null;
            smoothieMaterial.color = SpikestripUtil.ColorRGB(94, 94, 62);
            smoothieMaterial.DisableKeyword("FLOWMAP");

            var glassTransform = ItemPickupModel.transform.Find("Glass");
            var glassRenderer = glassTransform.GetComponent<MeshRenderer>();
            var shellMaterial = SpikestripUtil.artifactShellDistortionMaterial;
            // The glass gets two materials layered on the same mesh: the infusion glass and the
            // artifact shell distortion.
            glassRenderer.SetSharedMaterials(new Material[] { SpikestripUtil.infusionGlassMaterial, shellMaterial }, 2);

            ItemDisplayModel = ItemPickupModel;

            var itemDisplay = ItemDisplayModel.AddComponent<RoR2.ItemDisplay>();
            // The renderer infos are generated from the finished model, after its materials are
            // set.
            itemDisplay.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel);
        }

        public override void PopulateItemDisplayRules(R2API.ItemDisplayRuleDict itemDisplayRuleDict)
        {
            // Each entry is keyed by a character model name and parents the display model to the
            // named child transform with a hand-tuned local position, rotation and scale. Most
            // attach to "Pelvis".
            itemDisplayRuleDict.Add("mdlCommandoDualies", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.16498F, -7E-05F, 0.12158F), localAngles = new Vector3(7.23964F, 355.4908F, 192.3736F), localScale = new Vector3(0.1275F, 0.1275F, 0.1275F) } });
            itemDisplayRuleDict.Add("mdlHuntress", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.17725F, 0.00436F, 0.09635F), localAngles = new Vector3(359.4211F, 310.0719F, 173.2909F), localScale = new Vector3(0.12877F, 0.12877F, 0.12877F) } });
            // This model has no pelvis rule; the display hangs from "Chest" at a much larger
            // scale.
            itemDisplayRuleDict.Add("mdlToolbot", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Chest", localPos = new Vector3(-1.75356F, 0.00066F, -1.85672F), localAngles = new Vector3(349.1329F, 229.1895F, 17.45403F), localScale = new Vector3(0.86257F, 0.86257F, 0.86257F) } });
            itemDisplayRuleDict.Add("mdlEngi", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.14053F, 0.18327F, 0.18616F), localAngles = new Vector3(350.5919F, 310.1438F, 187.89F), localScale = new Vector3(0.15255F, 0.15255F, 0.15255F) } });
            itemDisplayRuleDict.Add("mdlMage", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.23095F, 0.27055F, 0.07664F), localAngles = new Vector3(16.19548F, 356.2919F, 183.1194F), localScale = new Vector3(0.1112F, 0.1112F, 0.1112F) } });
            itemDisplayRuleDict.Add("mdlMerc", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.15907F, 0.19584F, 0.12209F), localAngles = new Vector3(351.8815F, 296.6431F, 170.4009F), localScale = new Vector3(0.12346F, 0.12346F, 0.12346F) } });
            itemDisplayRuleDict.Add("mdlTreebot", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "FlowerBase", localPos = new Vector3(-0.04297F, 1.1141F, -0.65274F), localAngles = new Vector3(354.9275F, 244.3535F, 1.9737F), localScale = new Vector3(0.37975F, 0.37975F, 0.37975F) } });
            itemDisplayRuleDict.Add("mdlLoader", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.23052F, 0.24865F, 0.15326F), localAngles = new Vector3(15.60437F, 328.7188F, 176.2106F), localScale = new Vector3(0.11998F, 0.11998F, 0.11998F) } });
            itemDisplayRuleDict.Add("mdlCroco", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(1.53747F, 2.41937F, 1.04117F), localAngles = new Vector3(325.9153F, 301.0302F, 202.5956F), localScale = new Vector3(1.47837F, 1.47837F, 1.47837F) } });
            itemDisplayRuleDict.Add("mdlCaptain", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.37326F, 0.18336F, 0.13371F), localAngles = new Vector3(8.75352F, 330.5828F, 172.4541F), localScale = new Vector3(0.20691F, 0.20691F, 0.20691F) } });
            itemDisplayRuleDict.Add("mdlBandit2", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.23159F, 0.04986F, -0.08552F), localAngles = new Vector3(16.31518F, 9.15419F, 170.1658F), localScale = new Vector3(0.13206F, 0.13206F, 0.13206F) } });
            itemDisplayRuleDict.Add("mdlRailGunner", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.21485F, 0.28715F, 0.14081F), localAngles = new Vector3(30.42123F, 10.19867F, 172.7789F), localScale = new Vector3(0.13206F, 0.13206F, 0.13206F) } });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(0.01283F, 0.1037F, -0.21619F), localAngles = new Vector3(8.75063F, 202.0849F, 197.3424F), localScale = new Vector3(0.13206F, 0.13206F, 0.13206F) } });
            itemDisplayRuleDict.Add("mdlScav", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Pelvis", localPos = new Vector3(-7.4532F, 6.50683F, 0.51419F), localAngles = new Vector3(356.5008F, 163.627F, 187.0833F), localScale = new Vector3(1.79252F, 1.79252F, 1.79252F) } });
            // The turret attaches to its "Base" transform.
            itemDisplayRuleDict.Add("mdlEngiTurret", new[] { new ItemDisplayRule{ ruleType = ItemDisplayRuleType.ParentedPrefab, followerPrefab = ItemDisplayModel, childName = "Base", localPos = new Vector3(-0.83256F, 1.90687F, 0.00129F), localAngles = new Vector3(354.9125F, 345.6655F, 3.33064F), localScale = new Vector3(0.50893F, 0.50893F, 0.50893F) } });
        }
	}
}
