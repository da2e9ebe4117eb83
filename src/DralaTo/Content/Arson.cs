/*
 * Defines a green-tier item that, at the start of each stage, gives every player holding it a
 * number of random items drawn from a fixed list, set by their stack count. On the server
 * stage-begin event it walks all player controllers, reads each effective stack count and starts a
 * coroutine on that player's master. The coroutine grants one item per second and sends a pickup
 * message for each. The rest of the file loads and re-materials the pickup and display prefabs,
 * then pins the display model to a named bone on each listed body.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using Spikestrip2_0.Core;
using System;
using UnityEngine;

namespace DralaTo.Content
{
    /// <summary>
    /// The type argument is the class itself, so the generic base can refer to this concrete item
    /// type.
    /// </summary>
    public class Arson : Spikestrip2_0.Core.ItemBase<Arson>
    {
        public override String ItemToken => "ARSON";

        public override String ItemName => "Arsonist's Satchel";

        public override String ItemPickup => "Gain random 'Gasoline' items at the start of each stage.";

        /// <summary>
        /// The numbers in this text are only display text; the amount actually granted comes from
        /// the StackScaling call in the stage handler.
        /// </summary>
        public override String ItemDescription => "Gain <style=cIsUtility>2</style> <style=cStack>(+1 per stack)</style> random <style=cIsUtility>'Gasoline' items</style> at the start of each stage.";

        /// <summary>
        /// A null lore string is passed straight to the base, which decides how a missing lore
        /// entry is handled.
        /// </summary>
        public override String ItemLore => null;

        //Place in Green Tier
        public override ItemTier Tier => ItemTier.Tier2;

        //The Icon of your Item. What is rendered on the Scoreboard UI and such.
        public override Sprite ItemIconSprite => Spikestrip2_0.Core.SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texArsonIcon.png");
        /// <summary>
        /// A static list filled once when the class is first used. It holds a single entry, so
        /// every uniform draw in GrantGasolineServer returns that item. Adding more ItemDefs here
        /// widens the random pool with no other change.
        /// </summary>
        public static System.Collections.Generic.List<ItemDef> gasolineItemDefs =
            new System.Collections.Generic.List<ItemDef>()
            {
                SpikestripUtil.LegacyLoad<ItemDef>("ItemDefs/IgniteOnKill")
            };
        /// <summary>
        /// The stage hook is added after base.Init, so it is in place before any stage begins. It
        /// is never removed.
        /// </summary>
        public override void Init()
        {
            base.Init();
            Stage.onServerStageBegin += Stage_onServerStageBegin;
        }

        /// <summary>
        /// The handler is attached to Stage.onServerStageBegin, so it runs on the server only.
        /// Items are therefore granted by the host and reach clients through normal inventory sync.
        /// </summary>
        private void Stage_onServerStageBegin(Stage stage)
        {
            // The loop covers every player controller, including players whose master or inventory
            // is missing. Those players are skipped one by one without ending the loop.
            for (int i = 0; i < PlayerCharacterMasterController.instances.Count; i++)
            {
                PlayerCharacterMasterController instance = PlayerCharacterMasterController.instances[i];
                // The Unity boolean test also skips controllers that are destroyed but still in
                // the list.
                if (!instance)
                {
                    continue;
                }

                //Check if has item
                Inventory inventory = instance.master ? instance.master.inventory : null;
                // The master test above guards the dereference of instance.master, and this test
                // guards the inventory. A player without either gets nothing this stage.
                if (inventory)
                {
                    // The count is of effective stacks, so a zero result (item not held) starts no
                    // coroutine.
                    int itemCount = inventory.GetItemCountEffective(ItemDef);
                    if (itemCount > 0)
                    {
                        // The arguments match the description: 2 for the first stack and 1 per
                        // extra stack. For example, 3 stacks asks for 4 items.
                        int selectedAmount = SpikestripUtil.StackScaling(2, 1, itemCount);
                        // The coroutine runs on the master's MonoBehaviour, so Unity stops it if
                        // that master object is destroyed or disabled before all items are given.
                        instance.master.StartCoroutine(GrantGasolineServer(instance.master, inventory, selectedAmount));
                    }
                }
            }
        }

        /// <summary>
        /// Grants count items one at a time with a one-second wait before each, so 4 items finish
        /// about 4 seconds after stage start. A count of zero or less gives nothing.
        /// </summary>
        public System.Collections.IEnumerator GrantGasolineServer(CharacterMaster master, Inventory inventory, int count)
        {
            while (count > 0)
            {
                yield return new WaitForSeconds(1.0f);
                // The run's treasure RNG picks the item, so results follow the run seed rather
                // than a fresh random source.
                var selectedItemDef = Run.instance.treasureRng.NextElementUniform(gasolineItemDefs);
                // The grant uses the inventory reference captured at start, so it does not depend
                // on the master check below.
                inventory.GiveItemPermanent(selectedItemDef, 1);

                PickupIndex pickupIndex = PickupCatalog.FindPickupIndex(selectedItemDef.itemIndex);

                // The master is checked only for the chat/pickup notice. If the master is gone,
                // the item is still added to the captured inventory, but no message is sent.
                if (master)
                {
                    GenericPickupController.SendPickupMessage(master, new UniquePickup() { pickupIndex = pickupIndex });
                }
                // The counter drops only after a grant, so every loop pass adds exactly one item.
                count--;
            }
            yield break;
        }

        /// <summary>
        /// Both prefabs are loaded from the asset bundle with their shaders updated. A child glass
        /// mesh on each is then given the shared infusion glass material. The child names must
        /// match the prefab hierarchy exactly, or Find returns null and the next line throws.
        /// </summary>
        public override void AssignItemModels()
        {
            ItemPickupModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("ArsonistsSatchelPickup.prefab"), true);
            Transform Transform_SatchelPickupGlass = ItemPickupModel.transform.Find("SatchelPickupGlass");
            var Mesh_SatchelPickupGlass = Transform_SatchelPickupGlass.GetComponent<MeshRenderer>();
            Mesh_SatchelPickupGlass.material = SpikestripUtil.infusionGlassMaterial;

            ItemDisplayModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("ArsonistsSatchelDisplay.prefab"), true);
            Transform Transform_SatchelGlass = ItemDisplayModel.transform.Find("SatchelDisplay2Glass");
            var Mesh_SatchelGlass = Transform_SatchelGlass.GetComponent<MeshRenderer>();
            Mesh_SatchelGlass.material = SpikestripUtil.infusionGlassMaterial;

            // The ItemDisplay component and its renderer infos, built from the display model's
            // renderers, let the game control those renderers when the model is attached to a
            // body.
            ItemDisplay itemDisplay = ItemDisplayModel.AddComponent<ItemDisplay>();
            itemDisplay.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel, false);
        }

        //The ItemDisplayRule Dictionary. Set which limbs get the Display Model
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            // Each key is a body model name, and each rule attaches ItemDisplayModel to the named
            // child transform with the given local offset, rotation and scale. This relies on
            // AssignItemModels having set ItemDisplayModel first; otherwise every rule carries a
            // null prefab.
            itemDisplayRuleDict.Add("mdlCommandoDualies",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // ParentedPrefab instantiates followerPrefab as a child of the childName
                        // transform, so the position and angles are relative to that bone, not the
                        // body root.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.23606F, -0.2273F, -0.04909F),
                        localAngles = new Vector3(2.5127F, 269.1554F, 356.4477F),
                        localScale = new Vector3(0.30388F, 0.30388F, 0.30388F),
                    }
                }
            );
            //Huntress
            itemDisplayRuleDict.Add("mdlHuntress",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.17173F, -0.29898F, 0.15772F),
                        localAngles = new Vector3(1.45841F, 247.5903F, 12.2867F),
                        localScale = new Vector3(0.27634F, 0.27634F, 0.27634F),
                    }
                }
            );
            //Toolbot
            itemDisplayRuleDict.Add("mdlToolbot",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The offsets and scale are about ten times larger than most others, in
                        // step with the larger model they attach to.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(3.35741F, -1.79558F, 0.26201F),
                        localAngles = new Vector3(4.6551F, 266.0097F, 4.26354F),
                        localScale = new Vector3(2.44493F, 2.44493F, 2.44493F),
                    }
                }
            );
            //Engi
            itemDisplayRuleDict.Add("mdlEngi",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.26784F, -0.46835F, -0.0937F),
                        localAngles = new Vector3(359.8552F, 276.7462F, 358.8177F),
                        localScale = new Vector3(0.41169F, 0.41169F, 0.41169F),
                    }
                }
            );
            //Mage
            itemDisplayRuleDict.Add("mdlMage",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.22036F, -0.30703F, -0.16499F),
                        localAngles = new Vector3(5.78869F, 286.6394F, 357.0594F),
                        localScale = new Vector3(0.27919F, 0.27919F, 0.27919F),
                    }
                }
            );
            //Merc
            itemDisplayRuleDict.Add("mdlMerc",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.25888F, -0.2089F, -0.00476F),
                        localAngles = new Vector3(11.96696F, 283.2347F, 3.86942F),
                        localScale = new Vector3(0.26217F, 0.26217F, 0.26217F),
                    }
                }
            );
            //Treebot
            itemDisplayRuleDict.Add("mdlTreebot",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // This body has no Chest entry here, so the satchel is parented to
                        // PlatformBase with its own offsets.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "PlatformBase",
                        localPos = new Vector3(-1.00588F, -0.02891F, -0.205F),
                        localAngles = new Vector3(354.2916F, 97.05015F, 354.2017F),
                        localScale = new Vector3(0.40692F, 0.40692F, 0.40692F),
                    }
                }
            );
            //Loader
            itemDisplayRuleDict.Add("mdlLoader",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The satchel sits on the upper arm, so it follows that arm's animation
                        // rather than the torso.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "MechUpperArmL",
                        localPos = new Vector3(0.10299F, 0.61095F, 0.22914F),
                        localAngles = new Vector3(20.13691F, 280.0426F, 151.4142F),
                        localScale = new Vector3(0.26758F, 0.26758F, 0.26758F),
                    }
                }
            );
            //Croco
            itemDisplayRuleDict.Add("mdlCroco",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The large position values place the satchel relative to the SpineChest2
                        // bone in that model's own scale.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "SpineChest2",
                        localPos = new Vector3(-0.29003F, 2.3309F, 2.78043F),
                        localAngles = new Vector3(85.39041F, 149.4303F, 337.5902F),
                        localScale = new Vector3(1.61891F, 1.61891F, 1.61891F),
                    }
                }
            );
            //Captain
            itemDisplayRuleDict.Add("mdlCaptain",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.32244F, -0.13995F, -0.08176F),
                        localAngles = new Vector3(20.97677F, 289.485F, 7.6021F),
                        localScale = new Vector3(0.34443F, 0.34443F, 0.34443F),
                    }
                }
            );
            //Bandit
            itemDisplayRuleDict.Add("mdlBandit2",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.18257F, -0.11415F, 0.02641F),
                        localAngles = new Vector3(359.8872F, 269.6226F, 6.8642F),
                        localScale = new Vector3(0.23078F, 0.23078F, 0.23078F),
                    }
                }
            );
            //Railgunner
            itemDisplayRuleDict.Add("mdlRailGunner",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The scale differs on the Y axis (0.27502 against 0.30691), which
                        // squashes the satchel slightly in height on this body only.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Backpack",
                        localPos = new Vector3(-0.00596F, -0.38906F, -0.08976F),
                        localAngles = new Vector3(350.9116F, 357.3613F, 359.0928F),
                        localScale = new Vector3(0.30691F, 0.27502F, 0.30691F),
                    }
                }
            );
            //Void Fiend
            itemDisplayRuleDict.Add("mdlVoidSurvivor",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Chest",
                        localPos = new Vector3(0.32079F, -0.14121F, -0.11763F),
                        localAngles = new Vector3(27.74245F, 277.7913F, 2.221F),
                        localScale = new Vector3(0.2915F, 0.2915F, 0.2915F),
                    }
                }
            );
            //Scav 
            itemDisplayRuleDict.Add("mdlScav",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The offsets are given in the large scale of this model's Backpack bone,
                        // which is why they reach several units.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Backpack",
                        localPos = new Vector3(-11.76367F, 8.26526F, 1.85352F),
                        localAngles = new Vector3(-0.00315F, 90.01396F, 354.5456F),
                        localScale = new Vector3(1.98546F, 1.98546F, 1.98546F),
                    }
                }
            );
            //Engineer Turret
            itemDisplayRuleDict.Add("mdlEngiTurret",
                new ItemDisplayRule[]{
                    new ItemDisplayRule
                    {
                        // The turret rule uses the Base transform, so the satchel stays fixed
                        // while the turret head turns.
                        ruleType = ItemDisplayRuleType.ParentedPrefab,
                        followerPrefab = ItemDisplayModel,
                        childName = "Base",
                        localPos = new Vector3(-1.12108F, 1.46076F, 0.33407F),
                        localAngles = new Vector3(6.41269F, 112.7309F, 354.4511F),
                        localScale = new Vector3(0.4207F, 0.4207F, 0.4207F),
                    }
                }
            );
        }
    }
}
