/*
 * Sets up the Torpor railgunner secondary. Init loads its scriptable object, swaps in its icon,
 * adds language tokens and registers the misc skill definitions. It also builds recoloured clones
 * of the scope overlay, reload UI and camera parameters, which the Torpor scope states read
 * through the static fields. A CharacterBody.Awake hook makes each railgunner body report skill
 * activations. When the secondary slot holds this skill, each activation while the secondary key
 * is up advances that slot's recharge by 1.5 seconds.
 */
using Spikestrip2_0.Core;
using EntityStates;
using HG;
using TalneLin.Core;
using TalneLin.Content.Skills;
using R2API;
using RoR2;
using RoR2.UI;
using UnityEngine;
using RoR2.Skills;
using System;
using UnityEngine.UI;
using DralaTo;
using EntityStates.Railgunner.Reload;
using RoR2.Audio;
using R2API.Utils;
using EntityStates.Railgunner.Plasma;
using JetBrains.Annotations;

namespace TalneLin.Content.Skills
{
    public class Torpor : SpikestripVoidAltSkillsBase<Torpor>
    {
        public override string SkillName => "「Torpor」";
        public override string SkillDescription => scriptableObject.Description;
        public override string SkillToken => scriptableObject.SkillToken;
        public override string PrerequisiteIdentifier => scriptableObject.PrerequisiteIdentifier;
        public override string CharacterName => scriptableObject.CharacterName;
        public override string AchievementName => scriptableObject.AchievementName;
        public override Sprite SkillIcon => scriptableObject.SkillIcon;
        public override GameObject OwnerBodyPrefab => SpikestripUtil.LegacyLoad<GameObject>(scriptableObject.OwnerBodyPath);
        public override SkillFamily[] SkillFamilies => new SkillFamily[] { SpikestripUtil.LegacyLoad<SkillFamily>(scriptableObject.SkillFamilyPath) };
        public override Type[] EntityStateTypes => new Type[] { typeof(States.WindUpScopeTorpor), typeof(States.WindDownScopeTorpor), typeof(States.ActiveScopeTorpor), typeof(States.FireSnipeTorpor), typeof(States.ReloadingAgressive) };

        public static GameObject muzzleFlashEffect;

        public static TalneLin.Core.SSSkillBaseSO scriptableObject;

        /// <summary>
        /// Static so the scope states can read them; each is filled once in Init.
        /// </summary>
        public static GameObject scopeOverlayPrefab;
        public static GameObject reloadOverlayPrefab;

        public static GameObject overrideCrosshair;

        public static CharacterCameraParams cameraParams;

        public override SkillDef GetSkillDef()
        {
            return scriptableObject.SkillDefinition;
        }

        public override void Init()
        {
            // Comes first because everything below reads the scriptable object.
            SyneRelPlugin.skillBaseScriptableObjects.TryGetValue(SkillName, out scriptableObject);

            // The scriptable object's icon is replaced with the texTorporIcon sprite from the
            // unshared bundle.
            scriptableObject.SkillIcon = SpikestripContent.UnsharedBundle.LoadAsset<Sprite>("texTorporIcon");

            LanguageAPI.Add("RAILGUNNER_AGRESSIVE_RELOAD_NAME", "Agressive Reload");
            LanguageAPI.Add("RAILGUNNER_AGRESSIVE_RELOAD_DESC", "Time your reload to <style=cIsVoid>fire repeatedly</style>.");
            LanguageAPI.Add("RAILGUNNER_SNIPE_TORPOR_NAME", "Fire 「Torpor」");
            LanguageAPI.Add("RAILGUNNER_SNIPE_TORPOR_DESC", "Fire a shot with your piercing <style=cIsVoid>2500% damage</style> plasma railgun.");
            LanguageAPI.Add("KEYWORD_DORMANT",
                "<style=cKeywordName>Dormant</style>" +
                "<style=cSub>Using other skills <style=cIsVoid>reduces</style> this skill's cooldown by <style=cIsVoid>1.5s</style>."
                );
            LanguageAPI.Add("KEYWORD_AGRESSIVE_RELOAD",
                $"<style=cKeywordName>Aggressive Reload</style>" +
                $"<style=cSub><style=cSub>Reload your railgun after firing. Executing a  <style=cIsVoid>perfect reload</style> immediately fires <style=cIsVoid>「Torpor」</style> again."
                );
            LanguageAPI.Add("RAILGUNNER_FLAVOR_SCOPETORPOR", "??? MODULE AWAKE.");

            // Each misc definition is filled by the helper and then registered; MiscSkillDefs[0]
            // becomes the primary override used while scoped.
            foreach (SkillDef skillDef in scriptableObject.MiscSkillDefs)
            {
                SpikestripUtil.FillInertSkillDef(skillDef);
                ContentAddition.AddSkillDef(skillDef);
            }

            scopeOverlayPrefab = PrefabAPI.InstantiateClone(SpikestripUtil.AddressablesLoad<GameObject>("db5a0c21c1f689c4292ae5e292fd4f0e"), "TorporScopeOverlay", false);
            // Child 1's RawImage gets a dark, translucent tint (alpha 150), and child 0's target
            // viewer spawns MiscGameObjects[0] as its visualizer.
            scopeOverlayPrefab.transform.GetChild(1).GetComponent<RawImage>().color = new Color32(19, 4, 10, 150);
            scopeOverlayPrefab.transform.GetChild(0).GetComponent<SniperTargetViewer>().visualizerPrefab = scriptableObject.MiscGameObjects[0];

            reloadOverlayPrefab = PrefabAPI.InstantiateClone(SpikestripUtil.AddressablesLoad<GameObject>("6d0dc1abdc7493b4d8875a220e487de4"), "TorporReloadUI", false);

            // Passing true includes inactive children. The eight Image components are recoloured
            // by their position in the hierarchy, so the source prefab must keep at least eight of
            // them in the same order.
            var tempImages = reloadOverlayPrefab.GetComponentsInChildren<Image>(true);
            tempImages[0].color = new Color32(57, 59, 118, 110);
            tempImages[1].color = new Color32(32, 11, 34, 197);
            tempImages[2].color = new Color32(148, 153, 255, 255);
            tempImages[3].color = new Color32(125, 16, 85, 255);
            tempImages[4].color = new Color32(207, 76, 202, 166);
            tempImages[5].color = new Color32(174, 136, 255, 255);
            tempImages[6].color = new Color32(251, 220, 255, 255);
            tempImages[7].color = new Color32(219, 55, 177, 255);

            overrideCrosshair = scriptableObject.MiscGameObjects[1];

            // A copy is taken so that the FOV of 40 affects only Torpor's scope and not the loaded
            // asset.
            cameraParams = UnityEngine.Object.Instantiate(SpikestripUtil.AddressablesLoad<CharacterCameraParams>("3c56c5a9e0a16c345b3aa02c048553f9"));
            cameraParams.data.fov.value = 40f;

            On.RoR2.CharacterBody.Awake += CharacterBody_Awake;

            base.Init();
        }

        public void CharacterBody_Awake(On.RoR2.CharacterBody.orig_Awake orig, CharacterBody self)
        {
            orig(self);
            // Only bodies whose base name token is the railgunner's get the handler, and it is
            // attached once per body when that body wakes.
            if (self.baseNameToken == "RAILGUNNER_BODY_NAME")
            {
                self.onSkillActivatedAuthority += CharacterBody_onSkillActivatedAuthority;
            }
        }

        public void CharacterBody_onSkillActivatedAuthority([NotNull] GenericSkill skill)
        {
            // The handler receives every skill the body activates, and it finds the body's locator
            // from the activated skill's object.
            SkillLocator skillLocator = skill.GetComponent<SkillLocator>();
            // Proceeds only when the secondary slot's definition has the same skill name as
            // SkillDef.
            if (skillLocator && skillLocator.secondary && skillLocator.secondary.skillDef.skillName == SkillDef.skillName)
            {
                InputBankTest input = skill.GetComponent<InputBankTest>();
                // Skipping while skill2 is held keeps the secondary's own use from cutting its
                // cooldown. A body without an input bank always gets the reduction. For example,
                // with 8 s of cooldown left, using the primary leaves 6.5 s.
                if (!input || !input.skill2.down)
                {
                    skillLocator.secondary.RunRecharge(1.5f);
                }
            }
        }
    }
}
