/*
 * Registers the Weave skill's content. Init fetches its scriptable object by SkillName, adds all
 * of its effects and its first buff, defines the Entangled keyword text, and then lets the base
 * class finish setup. FireWeave is the skill's single entity state.
 */
using Spikestrip2_0.Core;
using EntityStates;
using HG;
using TalneLin.Core;
using TalneLin.Content.Skills;
using R2API;
using RoR2;
using UnityEngine;
using RoR2.Skills;
using System;
using DralaTo;
using EntityStates.Chef;
using Spikestrip2_0.Content.Projectiles;
using RoR2.HudOverlay;
using DralaTo.Content.Skills.States;

namespace TalneLin.Content.Skills
{
    public class Weave : SpikestripVoidAltSkillsBase<Weave>
    {
        public override string SkillName => "「Weave」";
        public override string SkillDescription => scriptableObject.Description;
        public override string SkillToken => scriptableObject.SkillToken;
        public override string PrerequisiteIdentifier => scriptableObject.PrerequisiteIdentifier;
        public override string CharacterName => scriptableObject.CharacterName;
        public override string AchievementName => scriptableObject.AchievementName;
        public override Sprite SkillIcon => scriptableObject.SkillIcon;
        public override GameObject OwnerBodyPrefab => SpikestripUtil.LegacyLoad<GameObject>(scriptableObject.OwnerBodyPath);
        public override SkillFamily[] SkillFamilies => new SkillFamily[] { SpikestripUtil.LegacyLoad<SkillFamily>(scriptableObject.SkillFamilyPath) };
        public override Type[] EntityStateTypes => new Type[] { typeof(States.FireWeave) };

        public static GameObject muzzleFlashEffect;

        public static TalneLin.Core.SSSkillBaseSO scriptableObject;

        public override SkillDef GetSkillDef()
        {
            return scriptableObject.SkillDefinition;
        }

        public override void Init()
        {
            // Must run before the registration steps, which all read the object this lookup fills.
            SyneRelPlugin.skillBaseScriptableObjects.TryGetValue(SkillName, out scriptableObject);

            foreach (GameObject go in scriptableObject.Effects)
            {
                ContentAddition.AddEffect(go);
            }

            // Only buffs[0] is registered here, even if the object holds more buffs.
            ContentAddition.AddBuffDef(scriptableObject.buffs[0]);

            LanguageAPI.Add("KEYWORD_ENTANGLE", 
                $"<style=cKeywordName>Entangled</style>" +
                $"<style=cSub> enemies suffer <style=cIsVoid>50% base damage</style> when an ally is hit by this attack.</style>");

            // Runs last, after the effects, the buff and the keyword text already exist.
            base.Init();
        }
    }
}
