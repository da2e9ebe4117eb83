/*
 * Defines a void-tier item that corrupts Medkits and, while a master holds it, cancels incoming
 * timed debuffs and damage-over-time effects. The inventory hook adds or removes a
 * CartridgeMasterBehaviour on each master according to its cartridge count. The AddTimedBuff and
 * InflictDot hooks skip the original call whenever the target body's master has that component.
 * Every skip goes through OnDebuffConsumed, which rolls for a BLESSING item, plays effects and, on
 * the tenth skip, swaps one cartridge for the spent item. Init also builds the two static effect
 * prefabs the behaviour spawns, so it must run before any debuff is cancelled.
 */
using R2API;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Networking;
using Spikestrip2_0.Core;
using UnityEngine;
using UnityEngine.Networking;
using static GarviRio.VoidItemConsumed;

namespace GarviRio
{
    class Voiditem : ItemBase<Voiditem>
    {
        public override string ItemName => "Abyssal Cartridge";
        public override string ItemToken => "AbyssalMedkit";

        /// <summary>
        /// The 10 debuffs and 10% chance stated in these strings match the literals in
        /// OnDebuffConsumed, so change them together.
        /// </summary>
        public override string ItemPickup => "Prevent a small amount of debuffs before breaking. Each debuff prevented has a chance to bless ALL of your stats. <style=cIsVoid>Corrupts all Medkits</style>.";
        public override string ItemDescription => "Prevent <style=cIsUtility>10 debuffs</style> before breaking. Each debuff prevented has a 10% chance to grant you a <style=cIsHealing>Blessing</style>, increasing <style=cIsUtility>ALL stats</style> by <style=cIsUtility>3%</style>. <style=cIsVoid>Corrupts all Medkits</style>.";
        public override string ItemLore => "The brain. A piece of the spine. A Couple of organs. \n\n Wrap it in skin and flesh. Add Drugs to remove the pain. \n\n ... \n\n I'm Sorry Samuel, I really am. \n\n <style=cEvent>I wont forget you, just like all the others</style>";
        public override ItemTier Tier => ItemTier.VoidTier1;

        public override Sprite ItemIconSprite => SpikestripContent.TalberiaBundle.LoadAsset<Sprite>("CartridgeIcon.png");
        /// <summary>
        /// Medkit is loaded by its legacy resource path as the single item this void item corrupts.
        /// </summary>
        public override ItemDef[] ItemsToCorrupt => new ItemDef[] { SpikestripUtil.LegacyLoad<ItemDef>("ItemDefs/Medkit") };

        /// <summary>
        /// Static so the nested CartridgeMasterBehaviour can spawn it without an item instance; it
        /// is assigned in Init and is null until then.
        /// </summary>
        public static GameObject cartridgeEffect;
        public BuffDef ticktick;
        /// <summary>
        /// Effect spawned only when the Blessing roll succeeds; it is cloned, edited and registered
        /// in Init.
        /// </summary>
        public static GameObject Blessed;

        public override void AssignItemModels()
        {
            // The same loaded prefab is the source of both the pickup model and the display clone.
            GameObject prefab = SpikestripContent.TalberiaBundle.LoadAsset<GameObject>("Cartridge.prefab");
            ItemPickupModel = SpikestripUtil.UpdateGameObjectShader(prefab, true);

            // A separate clone named CartDisplay receives the ItemDisplay component, so that
            // component does not end up on the pickup model.
            ItemDisplayModel = PrefabAPI.InstantiateClone(prefab, "CartDisplay", false);
            ItemDisplay itemDisplayComp = ItemDisplayModel.AddComponent<ItemDisplay>();

            // Renderer infos are gathered from the clone before its shader update, and the object
            // returned by UpdateGameObjectShader then replaces ItemDisplayModel.
            itemDisplayComp.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel, false);
            ItemDisplayModel = SpikestripUtil.UpdateGameObjectShader(ItemDisplayModel, true);
        }

        public override void Init()
        {
            // Base initialisation runs before the hooks and prefab setup below.
            base.Init();
            
            // hooks here
            On.RoR2.CharacterMaster.OnInventoryChanged += CharacterMaster_OnInventoryChanged;
            // Any damage-over-time inflicted through this overload is checked, not only debuff
            // buffs.
            On.RoR2.DotController.InflictDot_refInflictDotInfo += DotController_InflictDot_refInflictDotInfo;

            // Both AddTimedBuff overloads are hooked, so debuffs added with or without a max-stack
            // cap are intercepted alike.
            On.RoR2.CharacterBody.AddTimedBuff_BuffDef_float_int += CharacterBody_AddTimedBuff_BuffDef_float_int;
            On.RoR2.CharacterBody.AddTimedBuff_BuffDef_float += CharacterBody_AddTimedBuff_BuffDef_float;


            ticktick = ScriptableObject.CreateInstance<BuffDef>();
            ticktick.canStack = true;
            R2API.ContentAddition.AddBuffDef(ticktick);

            cartridgeEffect = SpikestripContent.TalberiaBundle.LoadAsset<GameObject>("CartridgeEffect.prefab");

            // EffectManager.SpawnEffect expects an EffectComponent on the prefab, and
            // DestroyOnTimer removes each spawned instance.
            cartridgeEffect.AddComponent<EffectComponent>();
            cartridgeEffect.AddComponent<DestroyOnTimer>();

            // AddComponent already created the timer, so GetComponent fetches that same one to
            // enable it with a 4-second lifetime.
            DestroyOnTimer destroyComponent = cartridgeEffect.GetComponent<DestroyOnTimer>();
            destroyComponent.enabled = true;
            destroyComponent.duration = 4;

            ParticleSystemRenderer particleRenderer = cartridgeEffect.GetComponent<ParticleSystemRenderer>();
            // The particle renderer is given a single shared Addressables material before the
            // prefab is registered as an effect.
            particleRenderer.SetSharedMaterials(new Material[] { SpikestripUtil.AddressablesLoad<Material>("40c323c18bdbce445a02361e3c26cedf") }, 1);
            R2API.ContentAddition.AddEffect(cartridgeEffect);
            // The Blessing effect is a renamed clone of an Addressables prefab, so the edits below
            // change the clone and leave the source prefab as it was.
            Blessed = R2API.PrefabAPI.InstantiateClone(SpikestripUtil.AddressablesLoad<GameObject>("732a7bd18ca8d9e4ca6019c217e6b694"), "Blessing");
            // Both named children must exist in the source prefab, because the result of Find is
            // dereferenced directly before destroying them.
            GameObject.Destroy(Blessed.transform.Find("PP").gameObject);
            GameObject.Destroy(Blessed.transform.Find("TextCamScaler").gameObject);

            Light light = Blessed.transform.GetComponentInChildren<Light>();
            // The first Light found among the children is recoloured to RGB 216, 0, 255, a purple.
            light.color = SpikestripUtil.ColorRGB(216, 0, 255);

            // Feather and wing renderers are located by fixed child paths and each given one
            // Addressables material, so those paths must exist in the clone.
            ParticleSystemRenderer featherRenderer = Blessed.transform.Find("Big Feathers").GetComponent<ParticleSystemRenderer>();
            featherRenderer.SetSharedMaterials(new Material[] { SpikestripUtil.AddressablesLoad<Material>("7eee3c438f4dd364c97a6118a6dafda9") }, 1);

            SkinnedMeshRenderer wingRenderer = Blessed.transform.Find("WingEffect/HippoEffectWingsMesh").GetComponent<SkinnedMeshRenderer>();
            wingRenderer.SetSharedMaterials(new Material[] { SpikestripUtil.AddressablesLoad<Material>("420aca1cbdc52ed45a8e01255b66f01f") }, 1);

            // Registering the clone lets OnDebuffConsumed spawn it through EffectManager.
            R2API.ContentAddition.AddEffect(Blessed);
        }

        /// <summary>
        /// Runs the original first, then keeps the component present exactly while the master's
        /// effective cartridge count is above zero. It is added at most once and its master field
        /// is set at once, since OnDebuffConsumed dereferences it. Destroying it on a count of zero
        /// discards the progress counter, so a later cartridge starts again from zero.
        /// </summary>
        void CharacterMaster_OnInventoryChanged(On.RoR2.CharacterMaster.orig_OnInventoryChanged orig, CharacterMaster self)
        {
            orig(self);
            if (self.inventory.GetItemCountEffective(ItemDef) > 0)
            {
                CartridgeMasterBehaviour cartridgeMasterBehaviour = self.GetComponent<CartridgeMasterBehaviour>();
                if (!cartridgeMasterBehaviour)
                {
                    cartridgeMasterBehaviour = self.gameObject.AddComponent<CartridgeMasterBehaviour>();
                    cartridgeMasterBehaviour.master = self;
                }
            }
            else
            {
                CartridgeMasterBehaviour cartridgeMasterBehaviour = self.GetComponent<CartridgeMasterBehaviour>();
                if (cartridgeMasterBehaviour)
                {
                    GameObject.Destroy(cartridgeMasterBehaviour);
                }
            }
        }

        /// <summary>
        /// The component's presence, not a fresh item count, decides whether a debuff is cancelled.
        /// Body, master and component are each checked, and any missing one returns false so the
        /// caller applies the debuff normally; true tells the caller to skip the original call.
        /// </summary>
        static bool TryConsumeDebuff(CharacterBody body)
        {
            if (body && body.master && body.master.TryGetComponent(out CartridgeMasterBehaviour cartridge)) 
            { 
                cartridge.OnDebuffConsumed(); 
                return true; 
            }
            return false;
        }

        void CharacterBody_AddTimedBuff_BuffDef_float(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float orig, CharacterBody self, BuffDef buffDef, float duration)
        {
            // A null BuffDef or a non-debuff buff goes straight to orig, and the short-circuit
            // keeps ordinary buffs from reaching TryConsumeDebuff and counting toward the ten.
            if ((buffDef && buffDef.isDebuff) && TryConsumeDebuff(self)) return;
            orig(self, buffDef, duration);
        }

        void CharacterBody_AddTimedBuff_BuffDef_float_int(On.RoR2.CharacterBody.orig_AddTimedBuff_BuffDef_float_int orig, CharacterBody self, BuffDef buffDef, float duration, int maxStacks)
        {
            // Same rule as the two-argument overload, with maxStacks passed through unchanged.
            if ((buffDef && buffDef.isDebuff) && TryConsumeDebuff(self)) return;
            orig(self, buffDef, duration, maxStacks);
        }

        void DotController_InflictDot_refInflictDotInfo(On.RoR2.DotController.orig_InflictDot_refInflictDotInfo orig, ref InflictDotInfo inflictDotInfo)
        {
            // A missing victim object passes null, which TryConsumeDebuff rejects, so the DoT is
            // applied. The DoT type is not checked, so every DoT on a holder is cancelled and
            // counted.
            if (TryConsumeDebuff(inflictDotInfo.victimObject ? inflictDotInfo.victimObject.GetComponent<CharacterBody>() : null)) return;
            orig(ref inflictDotInfo);
        }

        /// <summary>
        /// Lives on the CharacterMaster rather than the body, so its counter carries across body
        /// changes while the master keeps a cartridge.
        /// </summary>
        public class CartridgeMasterBehaviour : MonoBehaviour
        {
            public CharacterMaster master;
            /// <summary>
            /// One counter is shared by all stacks. With two cartridges, the 10th cancellation
            /// removes one and resets to 0, and the component stays because one remains; the next
            /// 10 remove the second, so each stack yields ten cancellations.
            /// </summary>
            public int consumedDebuffs = 0;

            public void OnDebuffConsumed()
            {
                // Without a body there is no position for effects, so the method returns before
                // rolling or counting, while the caller has still reported the debuff as
                // cancelled.
                CharacterBody body = master.GetBody();
                if (!body) return;
                Vector3 position = body.corePosition;

                // Util.CheckRoll takes a percentage, so 10 means a 10% chance, and the master is
                // passed so its luck applies to the roll.
                if (Util.CheckRoll(10, master))
                {
                    // The Blessing item is given permanently and announced with the normal pickup
                    // message, and its effect spawns at the body's core.
                    master.inventory.GiveItemPermanent(ContentBase<BLESSING>.instance.ItemDef);
                    GenericPickupController.SendPickupMessage(master, new UniquePickup { pickupIndex = PickupCatalog.FindPickupIndex(ContentBase<BLESSING>.instance.ItemDef.itemIndex) });
                    EffectManager.SpawnEffect(Voiditem.Blessed, new EffectData
                    {
                         origin = position
                    }, true);
                }
                // The cartridge effect and sound play on every cancellation, whether or not the
                // roll succeeded; passing true transmits the effect to clients.
                EffectManager.SpawnEffect(Voiditem.cartridgeEffect, new EffectData
                {
                    origin = position
                }, true);
                Util.PlaySound("Play_UI_podSteamBurst", body.gameObject);

                // Pre-increment means the check sees the new count: at 9, the next cancellation
                // makes it 10, which triggers the swap and resets the counter to 0.
                if (++consumedDebuffs >= 10)
                {
                    consumedDebuffs = 0;
                    // One cartridge is removed and one spent item given, then the transform
                    // notification shows the cartridge turning into it. If this was the last
                    // cartridge, the component is destroyed once the inventory hook runs with a
                    // count of zero.
                    master.inventory.RemoveItemPermanent(ContentBase<Voiditem>.instance.ItemDef.itemIndex);
                    master.inventory.GiveItemPermanent(ContentBase<VoidItemConsumed>.instance.ItemDef);
                    CharacterMasterNotificationQueue.PushItemTransformNotification(master, ContentBase<Voiditem>.instance.ItemDef.itemIndex, ContentBase<VoidItemConsumed>.instance.ItemDef.itemIndex, CharacterMasterNotificationQueue.TransformationType.Default);
                }
            }
        }

        /// <summary>
        /// Each entry maps a body model name to one ParentedPrefab rule that attaches the shared
        /// ItemDisplayModel to a named child transform, with its own local position, rotation and
        /// scale.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
           {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00608f, 0.45582f, -0.16325f),
                    localAngles = new Vector3(24.28383f, 128.0119f, 329.8718f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
           });
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmR",
                    localPos = new Vector3(-0.02015f, 0.21122f, -0.08182f),
                    localAngles = new Vector3(315.5638f, 92.46681f, 278.3044f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    // Unlike the 0.1 used on most models, this rule scales the display to 1.
                    // Scales are per entry, so resizing the shared prefab changes every model's
                    // display.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.02789f, -0.69875f, 1.28177f),
                    localAngles = new Vector3(23.25583f, 230.0303f, 207.5309f),
                    localScale = new Vector3(1f, 1f, 1f)
                }
            });
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmR",
                    localPos = new Vector3(-0.11937f, 0.1524f, -0.0133f),
                    localAngles = new Vector3(53.8207f, 347.5613f, 85.64195f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });

            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.01049f, 0.36774f, -0.17101f),
                    localAngles = new Vector3(355.5203f, 134.1092f, 3.37996f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmR",
                    localPos = new Vector3(-0.20663f, 0.04246f, -0.07763f),
                    localAngles = new Vector3(31.24286f, 131.7437f, 248.5761f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "CalfBackR",
                    localPos = new Vector3(-0.00362f, 0.64628f, -0.20254f),
                    localAngles = new Vector3(307.4982f, 86.70875f, 271.2927f),
                    localScale = new Vector3(0.2f, 0.2f, 0.2f)
                }
            });
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Neck",
                    localPos = new Vector3(0.00083f, 0.25068f, 0.21676f),
                    localAngles = new Vector3(349.7862f, 314.0446f, 10.93832f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Stomach",
                    localPos = new Vector3(-0.31814f, -0.56531f, 2.82175f),
                    localAngles = new Vector3(39.24161f, 245.8687f, 244.0103f),
                    localScale = new Vector3(1.5f, 1.5f, 1.5f)
                }
            });
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.04328f, 0.43248f, -0.21186f),
                    localAngles = new Vector3(35f, 119.0965f, 299.0688f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.00349f, -0.11756f, -0.14204f),
                    localAngles = new Vector3(42.05348f, 51.29253f, 235.9125f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            // mdlScav uses scale 2 on its Backpack child and mdlCroco uses 1.5, the largest values
            // in this table.
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Backpack",
                    localPos = new Vector3(2.26324f, 9.42422f, -4.77379f),
                    localAngles = new Vector3(47.34174f, 85.9677f, 269.8065f),
                    localScale = new Vector3(2, 2f, 2f)
                }
            });
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "LegBar2",
                    localPos = new Vector3(0.00966f, 0.22048f, 0.27884f),
                    localAngles = new Vector3(318.6975f, 269.9536f, 268.9743f),
                    localScale = new Vector3(0.5f, 0.5f, 0.5f)
                }
            });
            itemDisplayRuleDict.Add("mdlMEL-T2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    // The smallest scale in the table, 0.02, applies to this model's Head.
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(0.00075f, -0.02811f, -0.00794f),
                    localAngles = new Vector3(1.9252f, 45.82498f, 180.1591f),
                    localScale = new Vector3(0.02f, 0.02f, 0.02f)
                }
            });
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Backpack",
                    localPos = new Vector3(0.01912f, 0.42946f, -0.02326f),
                    localAngles = new Vector3(0f, 132.2009f, 1.06482f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Pelvis",
                    localPos = new Vector3(-0.14203f, 0.06374f, -0.029f),
                    localAngles = new Vector3(312.0996f, 333.6005f, 95.96362f),
                    localScale = new Vector3(0.1f, 0.1f, 0.1f)
                }
            });
        }
    }
}
