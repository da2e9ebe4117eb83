/*
 * Replaces a passive skill's on-hit poison with a stacking void affliction. When the owner's
 * passive slot holds this skill, the damage-type hook makes its attacks carry PoisonOnHit and
 * BlightOnHit. The on-hit hook then strips the poison bit and adds a 12-second stack of buffs[1]
 * instead, and the stat hook turns those stacks into slower attacks, slower movement and longer
 * cooldowns. At five stacks on a target without buffs[0], the rot DOT is inflicted for 20 seconds,
 * and the AddDot hook raises each of its ticks to at least 2.5% of the victim's full combined
 * health per second. Overlay materials and temporary effects show which of the two buffs a body
 * carries.
 */
using EntityStates;
using EntityStates.GlobalSkills.VoidSurvivor;
using HG;
using TalneLin.Core;
using R2API;
using RoR2;
using RoR2.Orbs;
using RoR2.Skills;
using System;
using System.Linq;
using UnityEngine;
using DralaTo;
using Spikestrip2_0.Core;
using Spikestrip2_0.Content;
using Spikestrip2_0.Content.Projectiles;
using DralaTo.Content.Skills.States;
using On.EntityStates.Huntress;

namespace TalneLin.Content.Skills
{
    public class DeepRot : SpikestripVoidAltSkillsBase<Content.Skills.DeepRot>
    {
        public override string SkillName => "「Deeprot」";
        public override string SkillDescription => scriptableObject.Description;
        public override string SkillToken => scriptableObject.SkillToken;
        public override string PrerequisiteIdentifier => scriptableObject.PrerequisiteIdentifier;
        public override string CharacterName => scriptableObject.CharacterName;
        public override string AchievementName => scriptableObject.AchievementName;
        public override Sprite SkillIcon => scriptableObject.SkillIcon;
        public override GameObject OwnerBodyPrefab => SpikestripUtil.LegacyLoad<GameObject>(scriptableObject.OwnerBodyPath);
        public override SkillFamily[] SkillFamilies => new SkillFamily[] { SpikestripUtil.LegacyLoad<SkillFamily>(scriptableObject.SkillFamilyPath) };
        /// <summary>
        /// The skill has no entity states of its own; its behaviour comes from the hooks registered
        /// in Init.
        /// </summary>
        public override Type[] EntityStateTypes => new Type[0];

        public static GameObject muzzleFlashEffect;

        public static TalneLin.Core.SSSkillBaseSO scriptableObject;

        public static Material deepRotMinor;
        public static Material deepRotMajor;
        public static DotController.DotIndex deepRotDOT;

        public override SkillDef GetSkillDef()
        {
            // The helper completes the scriptable object's definition in place, and that same
            // instance is returned, so it is also the reference the GetDamageType hook compares
            // against.
            SpikestripUtil.FillInertSkillDef(scriptableObject.SkillDefinition);

            return scriptableObject.SkillDefinition;
        }

        public override void Init()
        {
            // Every later step reads scriptableObject, so this lookup by SkillName has to come
            // first.
            SyneRelPlugin.skillBaseScriptableObjects.TryGetValue(SkillName, out scriptableObject);

            // Ticks every 0.333 s. buffs[0] is the buff tied to this DOT, which is why the on-hit
            // and overlay logic treat buffs[0] as the sign that rot is active.
            deepRotDOT = DotAPI.RegisterDotDef(new DotController.DotDef()
            {
                interval = 0.333f,
                damageCoefficient = 0.6666f,
                damageColorIndex = DamageColorIndex.Void,
                associatedBuff = scriptableObject.buffs[0]
            }
            );

            LanguageAPI.Add("KEYWORD_SOULROT",
                $"<style=cKeywordName>Soulrot</style>" +
                "<style=cSub>Deals <style=cIsVoid>fatal damage</style> equal to <style=cIsVoid>62.5%</style> of their maximum health over 25s.</style>"
            );

            // The shared poison material is copied before _RemapTex is swapped, so the game's own
            // matPoisoned stays unchanged. The minor copy gets MiscTextures[0] and the major copy
            // gets MiscTextures[1].
            deepRotMinor = UnityEngine.Object.Instantiate(SpikestripUtil.LegacyLoad<Material>("Materials/matPoisoned"));
            deepRotMinor.SetTexture("_RemapTex", scriptableObject.MiscTextures[0]);

            deepRotMajor = UnityEngine.Object.Instantiate(SpikestripUtil.LegacyLoad<Material>("Materials/matPoisoned"));
            deepRotMajor.SetTexture("_RemapTex", scriptableObject.MiscTextures[1]);

            ContentAddition.AddBuffDef(scriptableObject.buffs[0]);
            ContentAddition.AddBuffDef(scriptableObject.buffs[1]);

            On.RoR2.CrocoDamageTypeController.GetDamageType += CrocoDamageTypeController_GetDamageType;
            On.RoR2.GlobalEventManager.OnHitEnemy += GlobalEventManager_OnHitEnemy;
            On.RoR2.DotController.AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 += DotController_AddDot;

            // The major overlay follows the DOT buff (buffs[0]) and the minor overlay follows the
            // stacking buff (buffs[1]).
            OverlayMaterials.Register(deepRotMajor, self => self.body.HasBuff(scriptableObject.buffs[0]));
            OverlayMaterials.Register(deepRotMinor, self => self.body.HasBuff(scriptableObject.buffs[1]));

            TempVisualEffectAPI.AddTemporaryVisualEffect(scriptableObject.MiscGameObjects[0], body => body.bestFitRadius, body => body.HasBuff(scriptableObject.buffs[0]), "Head");
            // The fog shows only while stacks exist and the DOT buff is absent, so a body never
            // shows this effect and the head effect above at the same time.
            TempVisualEffectAPI.AddTemporaryVisualEffect(SpikestripUtil.LegacyLoad<GameObject>("Prefabs/TemporaryVisualEffects/VoidFogMildEffect"), body => body.bestFitRadius, body => body.HasBuff(scriptableObject.buffs[1]) && !body.HasBuff(scriptableObject.buffs[0]));

            base.Init();

            // Registered after base.Init; on every stat recalculation it reads the body's stack
            // count of buffs[1].
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// Each stack of buffs[1] adds linearly. With 5 stacks, cooldownMultAdd rises by 1.5,
        /// attackSpeedMultAdd falls by 0.5 and moveSpeedReductionMultAdd rises by 0.5. With no
        /// stacks nothing is touched.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            int buffCount = sender.GetBuffCount(scriptableObject.buffs[1]);
            if (buffCount > 0)
            {
                args.cooldownMultAdd += buffCount * 0.3f;
                args.attackSpeedMultAdd -= buffCount * 0.1f;
                args.moveSpeedReductionMultAdd += buffCount * 0.1f;
            }
        }

        /// <summary>
        /// Lets the game add the DOT first. It then treats the newest entry in dotStackList as the
        /// stack just added and, if that entry is the rot DOT, raises its per-tick damage.
        /// </summary>
        private void DotController_AddDot(On.RoR2.DotController.orig_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1 orig, DotController self, GameObject attackerObject, float duration, HurtBox hitHurtBox, DotController.DotIndex dotIndex, float damageMultiplier, ProcChainMask procChainMask, uint? maxStacksFromAttacker, float? totalDamage, DotController.DotIndex? preUpgradeDotIndex)
        {
            orig(self, attackerObject, duration, hitHurtBox, dotIndex, damageMultiplier, procChainMask, maxStacksFromAttacker, totalDamage, preUpgradeDotIndex);

            DotController.DotStack dotStack = self.dotStackList[self.dotStackList.Count - 1];
            if (dotStack.dotIndex == deepRotDOT)
            {
                // Sets a floor of 2.5% of full combined health per second, scaled by the tick
                // interval. At 1000 health that is 1000/100*2.5 = 25 per second, times 0.333 =
                // 8.325 per tick. Max keeps the existing damage if it is already larger.
                dotStack.damage = Mathf.Max(((self.victimBody.healthComponent.fullCombinedHealth / 100f) * 2.5f) * dotStack.dotDef.interval, dotStack.damage);
            }
        }

        private void GlobalEventManager_OnHitEnemy(On.RoR2.GlobalEventManager.orig_OnHitEnemy orig, GlobalEventManager self, DamageInfo damageInfo, GameObject victim)
        {
            const RoR2.DamageType poisonDamageType = DamageType.PoisonOnHit;

            // Only hits that carry the poison bit, can proc, weren't rejected, have an attacker
            // and land on a character body are considered.
            if ((damageInfo.damageType & poisonDamageType) == poisonDamageType && damageInfo.procCoefficient > 0 && !damageInfo.rejected && damageInfo.attacker && victim.GetComponent<CharacterBody>())
            {
                CrocoDamageTypeController crocoDamageTypeController = damageInfo.attacker.GetComponent<CrocoDamageTypeController>();

                // The passive is recognised by comparing its name token with this skill's
                // definition, so other passives on a Croco controller fall through to the normal
                // poison.
                if (crocoDamageTypeController && crocoDamageTypeController.passiveSkillSlot.skillNameToken == PlasmaUtils.GetSkillMemberDefName(Content.Skills.DeepRot.scriptableObject.SkillDefinition, "skillNameToken"))
                {
                    // Clearing the poison bit before orig runs keeps the base on-hit handling from
                    // applying ordinary poison for this hit.
                    damageInfo.damageType &= ~poisonDamageType;
                    CharacterBody victimBody = victim.GetComponent<CharacterBody>();

                    // Without the DOT buff, stacks build toward the threshold, and the immediate
                    // RecalculateStats applies the stat hook's penalties at once.
                    if (!victimBody.HasBuff(scriptableObject.buffs[0]))
                    {
                        victimBody.AddTimedBuff(scriptableObject.buffs[1], 12);
                        victimBody.RecalculateStats();

                        // The fifth live stack, or any later one while the DOT buff is still
                        // absent, starts the 20-second DOT with a damage multiplier of 1.
                        if (victimBody.GetBuffCount(scriptableObject.buffs[1]) >= 5)
                        {
                            Util.PlaySound("Play_acrid_m2_bite_hit", victim);

                            DotController.InflictDot(victim, damageInfo.attacker, deepRotDOT, 20, 1f);
                        }
                    }
                    else
                    {
                        // While the DOT buff is up, hits only add and refresh stacks; no further
                        // DOT is started.
                        victimBody.AddTimedBuff(scriptableObject.buffs[1], 12);
                        victimBody.RecalculateStats();
                    }
                }

            }

            orig(self, damageInfo, victim);
        }

        private DamageTypeCombo CrocoDamageTypeController_GetDamageType(On.RoR2.CrocoDamageTypeController.orig_GetDamageType orig, CrocoDamageTypeController self)
        {
            // Compared by reference with the definition returned from GetSkillDef. A match gives
            // the attacks both the poison and blight bits, and the poison bit is what OnHitEnemy
            // intercepts.
            if (self.passiveSkillSlot.skillDef == scriptableObject.SkillDefinition)
            {
                return DamageType.PoisonOnHit | DamageType.BlightOnHit;
            }

            return orig(self);
        }
    }
}
