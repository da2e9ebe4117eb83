/*
 * Gives a tier-2 item that builds a stacking bleed-chance buff while the holder is in combat and
 * loses it when hit. Init creates two buff defs: a stacking bleed buff and a non-stacking cooldown
 * buff. It also hooks stat recalculation, turning each bleed stack into 5 points of bleed chance.
 * MaskBehavior runs per body holding the item. In FixedUpdate it adds one stack every 2 seconds up
 * to a cap. When it receives damage it clears the stacks and starts a 5 second cooldown. It joins
 * the health component's incoming-damage receivers in Start and leaves them in OnDestroy. Display
 * rules place the mask model on each listed character model.
 */
using RoR2;
using UnityEngine;
using R2API;
using static Spikestrip2_0.Core.SpikestripUtil;
using static Spikestrip2_0.Core.SpikestripContent;
using System;
using Spikestrip2_0.Core;
using System.Collections.ObjectModel;


namespace GarviRio
{
    class BloodyMask : ItemBase<BloodyMask>
    {

        /// <summary>
        /// Stacking buff, where each stack adds 5 to bleed chance. It is shared by every body, so
        /// the stat hook counts it wherever it appears.
        /// </summary>
        public static BuffDef bloody;
        /// <summary>
        /// Cooldown buff. While it is present, FixedUpdate adds no bleed stacks.
        /// </summary>
        public static BuffDef bloodycd;      
        public override string ItemName => "Bloody Surgical Mask";

        public override string ItemToken => "BloodMask";

        public override string ItemPickup => "Gain a stacking chance to bleed enemies during combat. Taking damage removes all stacks and puts the item on cooldown."; 

        public override string ItemDescription => "For every <style=cIsUtility>2 seconds</style> spent in combat, gain a <style=cIsdamage>5% chance to bleed enemies</style>. The buff can be stacked <style=cIsUtility>5</style> <style=cStack>(+3 per stack)</style> times. Upon getting hit lose all stacks and go on a 5 second cooldown";

        public override string ItemLore => "Silence. All that could be heard was a dull beeping sound. As she reached out, an assistant quickly prepared a scalpal for her. This was her 100th successful surgery without fail. It had to be. \n\nThe patient had a bullet lodged in between the ribcage and the left lung. She made an incision. Tension filled the room; even she looked nervous. She reached out her hand again, and was supplied with tweezers. She carefully maneuvered the tweezers down towards the bullet. This was it. At least, it should've been.\n\nA cough.\n\nHarmless to most, sure. However, it startled her enough to make her lose her focus. The tweezers punctured his lungs. In a matter of seconds, the room was filled with an ear piercing beep.\n\nHe is gone.\n\n100 perfect surgeries, gone.\n\nOne cough.\n\nShe Snapped.\n\nWith a crazed look in her eyes, she lunged at him. Still stunned from what he had done, he didn't even see her coming until it was too late.\n\nWas it really worth the pay Jacob? <style=cMono>\n=======================================================================================\nFrom the testimony of security guard Michael D. Kristie \nTrial 3748: Erica S. Steam V Jacob L. Smith</style>";

        public override ItemTier Tier => ItemTier.Tier2;

        public override Sprite ItemIconSprite => TalberiaBundle.LoadAsset<Sprite>("SurgeonIcon.png");

        public override bool ServerOnlyBehaviour => true;

        public override Type ItemBehaviour => typeof(MaskBehavior);

        public override void AssignItemModels()
        {
            // One prefab feeds two models. The pickup model gets only a shader update. The display
            // model is a separate clone, so the ItemDisplay component added below stays off the
            // pickup prefab.
            GameObject prefab = TalberiaBundle.LoadAsset<GameObject>("Surgical.prefab");

            ItemPickupModel = UpdateGameObjectShader(prefab, true);

            ItemDisplayModel = PrefabAPI.InstantiateClone(prefab, "CartDisplay", false);
            ItemDisplay display = ItemDisplayModel.AddComponent<ItemDisplay>();
            // Renderer infos are generated from the clone before its shader is updated.
            display.rendererInfos = GenerateRendererInfos(ItemDisplayModel, false);
            ItemDisplayModel = UpdateGameObjectShader(ItemDisplayModel, true);
        }


        public override void Init()
        {
            base.Init();
            // Both buff defs must exist and be added through ContentAddition before any body can
            // carry them or the stat hook can count them.
            bloody = ScriptableObject.CreateInstance<RoR2.BuffDef>();
            bloody.canStack = true;
            bloody.buffColor = ColorRGB(166, 18, 45, 1);
            bloody.iconSprite = (TalberiaBundle.LoadAsset<Sprite>("Noopfakebuff.png"));
            ContentAddition.AddBuffDef(bloody);

            bloodycd = ScriptableObject.CreateInstance<RoR2.BuffDef>();
            bloodycd.canStack = false;
            bloodycd.isCooldown = true;
            bloodycd.iconSprite = (TalberiaBundle.LoadAsset<Sprite>("Noopfakecd.png"));
            bloodycd.buffColor = ColorRGB(82, 81, 81, 1);
            ContentAddition.AddBuffDef(bloodycd);



            // The hook runs for every body that recalculates stats. It reads the bleed buff count
            // directly, whether or not the body holds the item.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }
        /// <summary>
        /// Sums the total count of all items, not just this one, over the masters on the given
        /// team. With requiresAlive, masters without a body are skipped. With requiresConnected,
        /// player masters whose controller reports disconnected are skipped. Non-player masters
        /// always pass that check. Example: a connected player with 10 items and a disconnected one
        /// with 4 gives 10 by default, or 14 when requiresConnected is false.
        /// </summary>
        public static int FetchTotalItemCount(TeamIndex index, bool requiresAlive, bool requiresConnected = true)
        {
            ReadOnlyCollection<CharacterMaster> list = CharacterMaster.readOnlyInstancesList;
            int total = 0;
            for (int i = 0; i < list.Count; i++)
            {
                CharacterMaster master = list[i];
                if (master.teamIndex == index && (!requiresAlive || master.hasBody) && !(requiresConnected && master.playerCharacterMasterController && !master.playerCharacterMasterController.isConnected))
                {
                    total += master.inventory.GetTotalItemCount();
                }
            }
            return total;
        }
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Three stacks add 15 to bleedChanceAdd, which the stat system treats as a percentage.
            args.bleedChanceAdd += (5f * sender.GetBuffCount(bloody));
        }

        /// <summary>
        /// Each entry keys a character model name to one rule. The rule parents the display clone
        /// to a named child transform with a fixed position, rotation and scale. Most entries use
        /// the head bone, so the placement values only hold for that model's rig.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00373F, 0.18251F, 0.1307F),
                    localAngles = new Vector3(356.662F, 1.95787F, 358.1002F),
                    localScale = new Vector3(0.16F, 0.16F, 0.16F),
                }
            });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,   
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00106F, 0.16048F, 0.07194F),
                    localAngles = new Vector3(355.0983F, 5.07518F, 0.06199F),
                    localScale = new Vector3(0.14F, 0.14F, 0.14F),
                }
            });
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.44267F, 2.86875F, -0.89489F),
                    localAngles = new Vector3(307.3764F, 185.3539F, 355.2917F),
                    localScale = new Vector3(0.66148F, 0.7329F, 1F),
                }
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "HeadCenter",
                    localPos = new Vector3(-0.00864F, -0.00226F, 0.08915F),
                    localAngles = new Vector3(356.3204F, 354.9214F, 359.2408F),
                    localScale = new Vector3(0.16128F, 0.16128F, 0.16128F),

                }
            });
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.00069F, 0.01666F, 0.08016F),
                    localAngles = new Vector3(15.68266F, 7.53128F, 0.85813F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F),
                }
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.00162F, 0.07753F, 0.12121F),
                    localAngles = new Vector3(10.95928F, 356.7965F, 0.48696F),
                    localScale = new Vector3(0.12F, 0.12F, 0.12F),
                }
            });
            // This model attaches to a calf bone rather than the head.
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "CalfBackR",
                    localPos = new Vector3(-0.00362F, 0.64628F, -0.20254F),
                    localAngles = new Vector3(307.4982F, 86.70875F, 271.2927F),
                    localScale = new Vector3(0.2F, 0.2F, 0.2F),

                }
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.0026F, 0.04271F, 0.08011F),
                    localAngles = new Vector3(9.05266F, 358.1694F, 2.71994F),
                    localScale = new Vector3(0.13F, 0.13F, 0.13F),
                }
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.04091F, 0.49214F, 0.46709F),
                    localAngles = new Vector3(16.75191F, 358.5439F, 358.2056F),
                    localScale = new Vector3(2F, 2F, 2F),
                }
            });
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00116F, 0.02018F, 0.11301F),
                    localAngles = new Vector3(10.43888F, 358.6753F, 1.22045F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F),
                }
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00349F, -0.11756F, -0.14204F),
                    localAngles = new Vector3(42.05348F, 51.29253F, 235.9125F),
                    localScale = new Vector3(0.1F, 0.1F, 0.1F),
                }
            });
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(5.09172F, 4.10613F, -0.67357F),
                    localAngles = new Vector3(300.3369F, 149.0084F, 208.0921F),
                    localScale = new Vector3(2F, 2F, 2F),

                }
            });
            // This model attaches to the gun scope, hence the much smaller scale.
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "GunScope",
                    localPos = new Vector3(-0.07483F, -0.15121F, 0.31329F),
                    localAngles = new Vector3(352.7529F, 354.4491F, 358.4098F),
                    localScale = new Vector3(0.05F, 0.05F, 0.05F),
                }
            });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
           {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.06568F, 0.16389F, 0.04438F),
                    localAngles = new Vector3(298.6464F, 73.51062F, 357.4098F),
                    localScale = new Vector3(0.15F, 0.15F, 0.15F),
                }
           });
        }

        /// <summary>
        /// Per-body behaviour that keeps the bleed stack count in step with combat state and damage
        /// taken. Timer carries the time left until the next stack between fixed updates.
        /// </summary>
        public class MaskBehavior : CharacterBody.ItemBehavior, IOnIncomingDamageServerReceiver
        {
            /// <summary>
            /// Seconds until the next stack. It can briefly go negative; that overshoot is kept so
            /// the average interval stays at 2 seconds.
            /// </summary>
            public float Timer;
            public GameObject effect = AddressablesLoad<GameObject>("0734bb48bb67cb6468a02ee1dfc4628e");



            public void FixedUpdate()
            {
               // The cap is recomputed every tick, so a change in item stack count takes effect at
               // once. buffcount is read before any add this tick, so at most one stack is added
               // per tick.
               int amnt = SpikestripUtil.StackScaling(5, 3, stack);
               int buffcount = body.GetBuffCount(bloody);
               // Out of combat or during the cooldown, the timer is frozen and existing stacks are
               // kept as they are.
               if(!body.outOfCombat && !body.HasBuff(bloodycd))
               {
                    // At the cap the timer counts down no further than 0. The next stack then
                    // comes as soon as there is room for it, and the rest follow every 2 seconds.
                    if (buffcount < amnt || Timer > 0f) Timer -= Time.fixedDeltaTime;
                    if (Timer <= 0f && buffcount < amnt)
                    {
                            // Adding 2 keeps the overshoot rather than resetting. With a 0.02
                            // step, the timer goes 0, then -0.02 (stack added), then 1.98. So the
                            // first stack arrives on the first in-combat tick.
                            Timer += 2.0f;
                            if (body)
                            {
                            body.AddBuff(bloody);
                            }
                    }
               }
            }


            public void OnIncomingDamageServer(DamageInfo damageInfo)
            {
                // Only self-inflicted damage is ignored. A hit with a null attacker also differs
                // from the body's object, so it resets the stacks.
                if (damageInfo.attacker != body.gameObject)
                {
                   // The 5 second cooldown blocks FixedUpdate from building stacks.
                   body.AddTimedBuff(BloodyMask.bloodycd, 5f);
                   body.SetBuffCount(bloody.buffIndex, 0);
                   // Zeroing Timer means the first stack after the cooldown comes on the first
                   // in-combat tick, not 2 seconds later.
                   Timer = 0f;
                }
               
            }


            /// <summary>
            /// Registering with the health component is what routes hits to OnIncomingDamageServer.
            /// Without it, taking damage would never reset the stacks.
            /// </summary>
            public void Start()
            {
                if (body.healthComponent)
                {
                    AppendArrayIfMissing<IOnIncomingDamageServerReceiver>(ref this.body.healthComponent.onIncomingDamageReceivers, this);
                }
            }


            /// <summary>
            /// Unregistering stops the health component from calling a destroyed behaviour.
            /// Leftover bleed stacks are removed so the stat hook no longer grants bleed chance
            /// after the item is lost. If the body has no health component, neither step runs.
            /// </summary>
            public void OnDestroy()
            {
                if (body && body.healthComponent)
                {
                    RemoveFromArray<IOnIncomingDamageServerReceiver>(ref body.healthComponent.onIncomingDamageReceivers, this);
                    // The count is read once, and the loop removes that many stacks one at a time.
                    for (int stacks = body.GetBuffCount(bloody); stacks > 0; stacks--)
                    {
                        body.RemoveBuff(bloody);
                    }
                }
            }

        }
   }
}
