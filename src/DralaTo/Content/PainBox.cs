/*
 * Defines a lunar item that raises armor by stack count and hides its holder's health from that
 * player's own view. Init registers hooks: one on stat recalculation adds the armor, and four on
 * screen damage, music, health bar values and health bar drawing make each of them act as if the
 * holder were at full health or show a masked bar. Three hooks write a full-health value before
 * the original method runs and then restore the real values, so the real health is only changed
 * for the length of that call. AssignItemModels builds the pickup and display models from bundled
 * and addressable assets, and PopulateItemDisplayRules places the display model on each listed
 * body. A server-only item behaviour raises health and shield to at least full when it is
 * disabled.
 */
using RoR2;
using UnityEngine;
using System;
using System.Linq;
using RoR2.UI;
using R2API;
using RoR2.Orbs;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Spikestrip2_0.Core;

namespace DralaTo.Content
{
    public class PainBox : Spikestrip2_0.Core.ItemBase<PainBox>
    {
        public override string ItemToken { get => "PAINBOX"; }
        public override string ItemName { get => "Box of Agony"; }
        public override string ItemPickup { get => "Reduce incoming damage... <color=#FF7F7F>BUT your health is hidden from view.</color>\n"; }
        public override string ItemDescription { get => "<style=cIsHealing>Increase armor</style> by <style=cIsHealing>40</style> <style=cStack>(+10 per stack)</style>. Your <style=cIsHealing>health</style> is <style=cIsUtility>hidden from view</style>."; }
        public override string ItemLore { get => "I must not fear.\n\nFear is the mind-killer. Fear is the little-death that brings total obliteration.\n\nI will face my fear. I will permit it to pass over me and through me. And when it has gone past I will turn the inner eye to see its path. Where the fear has gone there will be nothing.\n\nOnly I will remain."; }
        public override ItemTier Tier { get => ItemTier.Lunar; }
        public override ItemTag[] ItemTags { get => new ItemTag[] { ItemTag.Utility }; }

        public override Sprite ItemIconSprite { get => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texPainBoxIcon.png"); }

        /// <summary>
        /// The base class attaches this behaviour type to bodies holding the item; with
        /// ServerOnlyBehaviour true it is attached only on the server.
        /// </summary>
        public override Type ItemBehaviour => typeof(PainBoxBehaviourServer);
        public override bool ServerOnlyBehaviour => true;
        /// <summary>
        /// Loaded once when the instance is created; ApplyBars reuses the same sprite for both the
        /// overhealth bar and the low-health marker.
        /// </summary>
        public Sprite painBoxHealthbarSprite = SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texPainBoxHealthbar.png");

        /// <summary>
        /// Runs base setup first so ItemDef exists, since every hook below compares inventory
        /// counts against ItemDef.
        /// </summary>
        public override void Init()
        {
            base.Init();

            On.RoR2.PostProcessing.ScreenDamage.Update += ScreenDamage_Update;

            On.RoR2.MusicController.RecalculateHealth += MusicController_RecalculateHealth;

            On.RoR2.HealthComponent.GetHealthBarValues += HealthComponent_GetHealthBarValues; // To adjust combat ui bar

            On.RoR2.UI.HealthBar.ApplyBars += HealthBar_ApplyBars;

            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
        }

        /// <summary>
        /// Calls orig first so the armor bonus is added on top of the freshly computed stats;
        /// adding it before orig would have the bonus overwritten. Bodies without an inventory or
        /// without the item are left as orig set them.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig(self);

            if (self.inventory)
            {
                int count = self.inventory.GetItemCountEffective(ItemDef);

                if (count > 0)
                {
                    // Passes base 40 and per-stack 10, matching the item description's 40 (+10 per
                    // stack) armor.
                    self.armor += SpikestripUtil.StackScaling(40, 10, count);
                }
            }
        }

        // Prevent the screen damage UI from appearing by telling the post processing manager your health is full for one frame
        private void ScreenDamage_Update(On.RoR2.PostProcessing.ScreenDamage.orig_Update orig, RoR2.PostProcessing.ScreenDamage self)
        {
            // These stay at their defaults unless the camera's target holds the item, so the
            // restore step below only runs when health was actually changed.
            float health = 0;
            HealthComponent hc = null;

            // The camera rig may have no target, for example while spectating or between stages,
            // so a missing rig or body skips the swap.
            CharacterBody body = self.cameraRigController ? self.cameraRigController.targetBody : null;

            if (body && body.inventory && body.inventory.GetItemCountEffective(ItemDef) > 0)
            {
                hc = body.healthComponent;

                if (hc)
                {
                    health = hc.health; // Copy health

                    // Swapping in full health for just the orig call makes the effect read full
                    // health; the real value is written back right after.
                    hc.health = hc.fullHealth; // Set to full health
                }
            }

            orig(self); // Run base function

            // hc is only non-null when health was overwritten, so a body without the item never
            // has its health rewritten.
            if (hc != null)
            {
                hc.health = health; // Reapply health
            }
        }

        // Prevent low health sound effect by telling the music controller your health is 100%
        private void MusicController_RecalculateHealth(On.RoR2.MusicController.orig_RecalculateHealth orig, MusicController self, GameObject playerObject)
        {
            // orig runs first and then its result is overwritten, so the value set below wins for
            // the holder; other players' controllers are untouched.
            orig(self, playerObject);

            CharacterBody cb = self.target ? self.target.GetComponent<CharacterBody>() : null;

            if (cb && cb.inventory && cb.inventory.GetItemCountEffective(ItemDef) > 0)
            {
                // The health value passed to audio is forced to 100 on every recalculation while
                // the item is held.
                self.rtpcPlayerHealthValue.value = 100;
            }
        }

        /// <summary>
        /// Saves health and shield, then for holders shows health as the full combined pool and
        /// shield as zero, so the bar reads full. For example, with 200 health, 50 shield and
        /// fullCombinedHealth 300, orig sees health 300 and shield 0, then 200 and 50 are restored.
        /// The restore runs whether or not the item is held, which leaves non-holders unchanged.
        /// </summary>
        private HealthComponent.HealthBarValues HealthComponent_GetHealthBarValues(On.RoR2.HealthComponent.orig_GetHealthBarValues orig, HealthComponent self)
        {
            float health = self.health;
            float shield = self.shield;
            Inventory inventory = self.body ? self.body.inventory : null;
            if (inventory && inventory.GetItemCountEffective(ItemDef) > 0)
            {
                self.health = self.fullCombinedHealth;
                self.shield = 0f;
            }

            HealthComponent.HealthBarValues orig_return = orig(self);

            // Restoring after orig is required; skipping it would leave the holder's real health
            // set to full.
            self.health = health;
            self.shield = shield;

            return orig_return;
        }

        /// <summary>
        /// All changes are made before orig so the drawing pass that orig performs uses the masked
        /// text and bar settings.
        /// </summary>
        private void HealthBar_ApplyBars(On.RoR2.UI.HealthBar.orig_ApplyBars orig, HealthBar self)
        {
            CharacterBody body = self.source ? self.source.body : null;
            if (body && body.inventory && body.inventory.GetItemCountEffective(ItemDef) > 0)
            {
                // Change health text
                if (self.currentHealthText)
                {
                    // The text may be missing on some health bars, hence the check before
                    // replacing it.
                    self.currentHealthText.text = "???";
                }

                // Disable shield bar
                self.barInfoCollection.shieldBarInfo.enabled = false;

                // On the overhealth bar, make the bar color match our theme
                ref HealthBar.BarInfo barInfo = ref self.barInfoCollection.trailingOverHealthbarInfo; //Reference to temporarily store the info of our overhealth bar to then write...
                // The ref local writes the three settings straight into the stored overhealth bar
                // entry, so the bar is drawn with the custom color and sprite.
                barInfo.enabled = true;
                barInfo.color = SpikestripUtil.ColorRGB(47, 132, 126);
                barInfo.sprite = painBoxHealthbarSprite; // An alternative to this would be hiding it, which might provide a better aesthetic, or adding custom particle effects
                // Replace icon with custom hidden health icon
                self.barInfoCollection.lowHealthOverBarInfo.sprite = painBoxHealthbarSprite;
            }

            orig(self);
        }

        /// <summary>
        /// Builds the pickup model from the bundle prefab, giving its button mesh a tinted copy of
        /// an addressable material and its shadow a cloth shader. It then clones an addressable
        /// display prefab, removes its held mesh, retints the arm, and attaches a small copy of the
        /// button to a hand bone.
        /// </summary>
        public override void AssignItemModels()
        {
            ItemPickupModel = SpikestripContent.GrooveBundle.LoadAsset<GameObject>("PainBox.prefab");

            // Dithered button
            Material mat = SpikestripUtil.AddressablesLoad<Material>("f79c2b0bd0a1fff4aa5bd546ba199545");
            // Instantiating gives a private copy, so the color and keyword changes do not alter
            // the shared addressable material.
            Material dither = UnityEngine.Object.Instantiate(mat);
            dither.color = SpikestripUtil.ColorRGB(31, 57, 47);
            dither.EnableKeyword("DITHER");

            Transform button = ItemPickupModel.transform.Find("mdlPainBox");
            button.GetComponent<MeshRenderer>().material = dither;

            // Shadow
            Transform shadow = ItemPickupModel.transform.Find("shadow");
            // The shadow is parented to the button before the button is rotated, so it turns with
            // it and later clones of the button carry it along.
            shadow.SetParent(button);

            button.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward);

            Shader hgWavyClothShader = SpikestripUtil.LegacyLoad<Shader>("Shaders/Deferred/HGWavyCloth");

            MeshRenderer shadowRenderer = shadow.GetComponent<MeshRenderer>();
            // Renderer.material returns a per-renderer instance, so changing its shader and color
            // affects only this shadow.
            Material ShadowMaterial = shadowRenderer.material;
            ShadowMaterial.shader = hgWavyClothShader;
            ShadowMaterial.color = SpikestripUtil.ColorRGB(78, 123, 108);
            ShadowMaterial.EnableKeyword("DITHER");

            // Display model

            GameObject goldCrystalDisplay = SpikestripUtil.AddressablesLoad<GameObject>("845aa38562b22b8489056e900ab1fe52");
            // Passing false to InstantiateClone keeps the clone from being registered as a
            // networked prefab.
            ItemDisplayModel = PrefabAPI.InstantiateClone(goldCrystalDisplay, "DisplayPainBox", false);

            GameObject goldCrystalHeld = ItemDisplayModel.transform.Find("mdlDaggerDisplay/DaggerHeldMesh").gameObject;
            // DestroyImmediate is used because the clone is a prefab-like object outside normal
            // frame updates, so the held mesh must be gone before the renderer info is built
            // below.
            UnityEngine.Object.DestroyImmediate(goldCrystalHeld);

            // Snowier armour
            SkinnedMeshRenderer skinnedArmLeft = ItemDisplayModel.transform.Find("mdlDaggerDisplay/DaggerArmMesh").GetComponent<SkinnedMeshRenderer>();
            // The arm material is copied, its texture cleared and its tint replaced, so only this
            // display's arm changes.
            Material skinnedArmMat = UnityEngine.Object.Instantiate(skinnedArmLeft.material);
            skinnedArmMat.mainTexture = null;
            skinnedArmMat.SetColor("_TintColor", SpikestripUtil.ColorRGB(51, 130, 147));
            skinnedArmLeft.material = skinnedArmMat;

            // Add my button

            GameObject displayButton = PrefabAPI.InstantiateClone(button.gameObject, "mdlDisplayPainBox", false);
            // The button clone includes the shadow reparented above, which is removed so only the
            // button appears on the display.
            UnityEngine.Object.DestroyImmediate(displayButton.transform.Find("shadow").gameObject);

            // Parented to the dagger bone so the button follows the hand; local position is zeroed
            // and the scale shrunk to 0.045 of the pickup size.
            displayButton.transform.SetParent(ItemDisplayModel.transform.Find("mdlDaggerDisplay/DaggerArmature/upper_arm.r/lower_arm.r/hand.r/dagger"));
            displayButton.transform.localPosition = Vector3.zero;
            displayButton.transform.localScale = Vector3.one * 0.045f;
            // Both rotations are in world space and applied in order, first 150 degrees about up
            // and then 50 degrees about forward; swapping them gives a different final
            // orientation.
            displayButton.transform.Rotate(Vector3.up, 150f, Space.World);
            displayButton.transform.Rotate(Vector3.forward, 50f, Space.World);

            // Rendererinfos

            ItemDisplay display = ItemDisplayModel.GetComponent<ItemDisplay>();

            // Runs last so the renderer list is built from the finished model, including the
            // button attached above.
            display.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel, true);
        }
        /// <summary>
        /// Adds one parented-prefab rule per body model name, attaching ItemDisplayModel to a named
        /// child transform with a hand-tuned position, angle and scale. Every rule uses a negative
        /// x scale, which mirrors the display; the magnitude grows with body size, for example 6 on
        /// the toolbot arm against 0.5 on the mage chest.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
            // commando
            itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.09085F, 0.45307F, -0.09882F),
                    localAngles = new Vector3(312.8834F, 328.0389F, 1.46064F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // huntress
            itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.04833F, 0.32582F, -0.13447F),
                    localAngles = new Vector3(295.0777F, 262.5839F, 24.96688F),
                    localScale = new Vector3(-0.7F, 0.7F, 0.7F),
                }
            });

            // toolbot
            itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "UpperArmL",
                    localPos = new Vector3(1.02579F, -0.87221F, 0.03931F),
                    localAngles = new Vector3(41.09282F, 201.7994F, 227.9452F),
                    localScale = new Vector3(-6F, 6F, 6F),
                }
            });

            // engi
            itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.43914F, 0.73593F, -0.04122F),
                    localAngles = new Vector3(21.71623F, 356.9213F, 19.60459F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // mage
            itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.13001F, 0.28353F, 0.02077F),
                    localAngles = new Vector3(338.4518F, 352.4123F, 357.4706F),
                    localScale = new Vector3(-0.5F, 0.5F, 0.5F),
                }
            });

            // merc
            itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.15166F, 0.22584F, -0.00187F),
                    localAngles = new Vector3(338.1407F, 350.9364F, 0.25935F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // treebot
            itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "PlatformBase",
                    localPos = new Vector3(-0.92173F, 1.16228F, -0.28341F),
                    localAngles = new Vector3(13.88799F, 330.2061F, 13.8456F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // loader
            itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.22704F, 0.25721F, -0.07928F),
                    localAngles = new Vector3(357.9956F, 352.6357F, 358.499F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // croco
            itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(2.9446F, 1.87029F, 1.41043F),
                    localAngles = new Vector3(310.6325F, 186.554F, 355.9327F),
                    localScale = new Vector3(-5F, 5F, 5F),
                }
            });

            // captain
            itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.26834F, 0.31055F, 0.05537F),
                    localAngles = new Vector3(309.3522F, 25.49826F, 357.8659F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // bandit
            itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "ClavicleL",
                    localPos = new Vector3(-0.047F, 0.02766F, -0.00076F),
                    localAngles = new Vector3(355.8817F, 136.7875F, 249.4395F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // railgunner
            itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.29022F, 0.36264F, -0.20977F),
                    localAngles = new Vector3(343.8759F, 308.0452F, 30.74546F),
                    localScale = new Vector3(-0.86029F, 0.86029F, 0.86029F),
                }
            });

            // void survivor
            itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Chest",
                    localPos = new Vector3(-0.20697F, 0.13112F, -0.25777F),
                    localAngles = new Vector3(289.6892F, 304.1104F, 32.67938F),
                    localScale = new Vector3(-1F, 1F, 1F),
                }
            });

            // scav
            itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Weapon",
                    localPos = new Vector3(3.89388F, 16.68199F, 3.09051F),
                    localAngles = new Vector3(317.2897F, 199.9094F, 306.977F),
                    localScale = new Vector3(-5F, 5F, 5F),
                }
            });

            // engi turret
            itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
            {
                new ItemDisplayRule
                {
                    ruleType = ItemDisplayRuleType.ParentedPrefab,
                    followerPrefab = ItemDisplayModel,
                    childName = "Head",
                    localPos = new Vector3(-0.62321F, 0.07351F, 0.16657F),
                    localAngles = new Vector3(348.5144F, 330.5276F, 18.23479F),
                    localScale = new Vector3(-1.91032F, 1.91032F, 1.91032F),
                }
            });
        }

        /// <summary>
        /// Attached while the item is held; when the stack is removed or the body is disabled,
        /// OnDisable tops up health.
        /// </summary>
        public class PainBoxBehaviourServer : CharacterBody.ItemBehavior
        {
            private void OnDisable()
            {
                // When the behaviour is disabled, raise health and shield to at least full to prevent a death glitch
                HealthComponent hc = body ? body.healthComponent : null;

                if (hc)
                {
                    // The Network setters are used so the raised values are synced from the
                    // server. Values only ever go up: with 30 health and fullHealth 200, health
                    // becomes 200, while 250 health stays 250.
                    hc.Networkhealth = Mathf.Max(hc.health, hc.fullHealth);
                    hc.Networkshield = Mathf.Max(hc.shield, hc.fullShield);
                }
            }
        }
    }
}
