/*
 * Extends the alternate-skill base so that a skill stays locked behind an achievement. The
 * achievement is earned by reaching the void ending or clearing wave 50 of the infinite-tower run
 * as the skill's owning body. Init builds the unlockable, the achievement definition and its
 * language tokens. It then hooks three UI methods that tint this skill's name and tooltips with a
 * fixed color. A nested achievement class handles the client-side ending check and installs a
 * nested server tracker for the wave count while the body requirement holds.
 */
using BepInEx.Configuration;
using EntityStates;
using R2API;
using RoR2;
using RoR2.Achievements;
using RoR2.UI;
using Spikestrip2_0.Core;
using System;
using UnityEngine;
using UnityEngine.Events;
using static Spikestrip2_0.Main;

namespace DralaTo
{
    /// <summary>
    /// The self-referencing constraint lets nested types reach ContentBase&lt;T&gt;.instance.
    /// Because the class is generic, each concrete T gets its own copy of static fields such as
    /// voidSkillColor.
    /// </summary>
    public abstract class SpikestripVoidAltSkillsBase<T> : SpikestripAltSkillsBase<T> where T : SpikestripVoidAltSkillsBase<T>
    {
        public abstract String PrerequisiteIdentifier { get; }
        public UnlockableDef VoidUnlockableDef;
        public AchievementDef VoidAchievementDef;
        public abstract String CharacterName { get; }
        public abstract String AchievementName { get; }
        public static Color voidSkillColor = SpikestripUtil.ColorRGB(176, 72, 214, 1);
        public override string ConfigSection
        {
            get
            {
                return "Alternate Skills";
            }
        }
        public override string ConfigName
        {
            get
            {
                return SkillName;
            }
        }
        public virtual string ChildLocatorString
        {
            get;
        }
        /// <summary>
        /// The base reads the unlockable through this override, so it returns whatever
        /// VoidUnlockableDef holds at the time it is read.
        /// </summary>
        public override UnlockableDef UnlockableDef => VoidUnlockableDef;
        public override void Init()
        {
            // The unlockable is created before base.Init so the UnlockableDef override returns a
            // real object rather than null during base setup. Its fields that use SkillDef and
            // SkillIcon are filled afterwards.
            VoidUnlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            base.Init();
            // For a CharacterName of Commando, this gives the identifier
            // SpikestripCommandoDefeatVoid and the name token
            // ACHIEVEMENT_SPIKESTRIPCOMMANDODEFEATVOID_NAME. Two skills for the same character
            // would therefore share these tokens.
            String achievementIdentifierToken = $"Spikestrip{CharacterName}DefeatVoid";
            String achievementNameToken = $"ACHIEVEMENT_{achievementIdentifierToken.ToUpper()}_NAME";
            String achievementDescriptionToken = $"ACHIEVEMENT_{achievementIdentifierToken.ToUpper()}_DESCRIPTION";
            VoidUnlockableDef.cachedName = $"SpikestripSkills.{CharacterName}.{SkillName}";
            VoidUnlockableDef.achievementIcon = null;
            VoidUnlockableDef.nameToken = SkillDef.skillNameToken;
            VoidUnlockableDef.displayModelPrefab = SpikestripUtil.nullModel;
            VoidUnlockableDef.achievementIcon = SkillIcon;
            // The lambdas look up the strings each time they are called, so they reflect the
            // current language rather than the one active at Init.
            VoidUnlockableDef.getHowToUnlockString = () => Language.GetStringFormatted("UNLOCK_VIA_ACHIEVEMENT_FORMAT", Language.GetString(achievementNameToken), Language.GetString(achievementDescriptionToken));
            VoidUnlockableDef.getUnlockedString = () => Language.GetStringFormatted("UNLOCKED_FORMAT", Language.GetString(achievementNameToken), Language.GetString(achievementDescriptionToken));
            ContentAddition.AddUnlockableDef(VoidUnlockableDef);
            // unlockableRewardIdentifier must equal VoidUnlockableDef.cachedName for earning the
            // achievement to unlock this skill. serverTrackerType names the nested server class
            // that SetServerTracked installs.
            VoidAchievementDef = new AchievementDef()
            {
                identifier = achievementIdentifierToken,
                unlockableRewardIdentifier = VoidUnlockableDef.cachedName,
                prerequisiteAchievementIdentifier = PrerequisiteIdentifier,
                nameToken = achievementNameToken,
                descriptionToken = achievementDescriptionToken,
                type = typeof(SpecificVoidEndingAchievement<T>),
                serverTrackerType = typeof(SpecificVoidEndingAchievement<T>.SpecificCompleteWave50ServerAchievement),
                achievedIcon = SkillIcon
            };
            UnlockableAPI.AddAchievement(VoidAchievementDef);
            LanguageAPI.Add(achievementNameToken, $"{CharacterName}: {AchievementName}");
            LanguageAPI.Add(achievementDescriptionToken, $"As {CharacterName}, escape the Planetarium or complete wave 50 in Simulacrum.");
            // Every concrete subclass adds its own three hooks, and each hook only acts on that
            // subclass's SkillDef. Several void skills therefore stack hooks without interfering.
            On.RoR2.UI.CharacterSelectController.RebuildLocal += CharacterSelectController_RebuildLocal;
            On.RoR2.UI.SkillIcon.LateUpdate += SkillIcon_Update;
            On.RoR2.UI.LoadoutPanelController.Row.AddButton += Row_AddButton;
        }

        /// <summary>
        /// The original method runs first so the skill strips already hold their final text. A
        /// strip is then matched by comparing its shown name and description with this skill's
        /// localized strings. Requiring both to match avoids tinting a different skill that shares
        /// a name. The Find paths must exist in each strip, or GetComponent is called on null.
        /// </summary>
        private void CharacterSelectController_RebuildLocal(On.RoR2.UI.CharacterSelectController.orig_RebuildLocal orig, CharacterSelectController self, bool deselectButtons)
        {
            orig.Invoke(self, deselectButtons);
            for (int i = 0; i < self.skillStripAllocator.elements.Count; i++)
            {
                RectTransform element = self.skillStripAllocator.elements[i];
                if (!element) { continue; }
                HGTextMeshProUGUI skillName = element.Find("Inner/SkillDescriptionPanel/SkillName").GetComponent<HGTextMeshProUGUI>();
                HGTextMeshProUGUI skillDescription = element.Find("Inner/SkillDescriptionPanel/SkillDescription").GetComponent<HGTextMeshProUGUI>();
                if (skillName.text == Language.GetString(SkillDef.skillNameToken)
                    && skillDescription.text == Language.GetString(SkillDef.skillDescriptionToken))
                {
                    skillName.color = voidSkillColor;
                }
            }
        }

        /// <summary>
        /// This runs after every original LateUpdate, so the tooltip title color is set again each
        /// frame for any icon bound to this SkillDef. The color's HSV value is capped at 0.7, so
        /// 0.9 becomes 0.7 while 0.5 is left as it is. Hue and saturation are kept.
        /// </summary>
        private void SkillIcon_Update(On.RoR2.UI.SkillIcon.orig_LateUpdate orig, SkillIcon self)
        {
            orig.Invoke(self);
            if (self.targetSkill && self.targetSkill.skillDef == SkillDef && self.tooltipProvider)
            {
                Color.RGBToHSV(voidSkillColor, out var h, out var s, out var v);
                v = v > 0.7f ? 0.7f : v;
                Color titleColor = Color.HSVToRGB(h, s, v);
                self.tooltipProvider.titleColor = titleColor;
            }
        }
        /// <summary>
        /// The color is swapped before the original is called, so the button is built with the
        /// tint. Matching here uses the raw name token, not localized text.
        /// </summary>
        private void Row_AddButton(On.RoR2.UI.LoadoutPanelController.Row.orig_AddButton orig, LoadoutPanelController.Row self, LoadoutPanelController owner, Sprite icon, string titleToken, string bodyToken, Color tooltipColor, UnityAction callback, string unlockableName, ViewablesCatalog.Node viewableNode, bool isWIP, int defIndex)
        {
            if (titleToken == SkillDef.skillNameToken)
            {
                tooltipColor = voidSkillColor;
            }
            orig.Invoke(self, owner, icon, titleToken, bodyToken, tooltipColor, callback, unlockableName, viewableNode, isWIP, defIndex);
        }

        /// <summary>
        /// Client side of the achievement: it is active only while the local user plays the skill's
        /// owning body, found through the concrete content's OwnerBodyPrefab.
        /// </summary>
        public class SpecificVoidEndingAchievement<A> : BaseAchievement where A : SpikestripVoidAltSkillsBase<A>
        {
            public override BodyIndex LookUpRequiredBodyIndex()
            {
                return BodyCatalog.FindBodyIndex(ContentBase<A>.instance.OwnerBodyPrefab);
            }

            /// <summary>
            /// Meeting the body requirement turns on server tracking, which installs the wave-50
            /// tracker, and listens for game over. OnBodyRequirementBroken undoes both in reverse
            /// order, so the listener is never left attached.
            /// </summary>
            public override void OnBodyRequirementMet()
            {
                base.OnBodyRequirementMet();
                this.SetServerTracked(true);
                Run.onClientGameOverGlobal += OnClientGameOverGlobal;
            }

            public override void OnBodyRequirementBroken()
            {
                Run.onClientGameOverGlobal -= OnClientGameOverGlobal;
                this.SetServerTracked(false);
                base.OnBodyRequirementBroken();
            }

            /// <summary>
            /// The Unity boolean test rejects runs that end with no ending before the comparison.
            /// Only the void ending grants the achievement.
            /// </summary>
            private void OnClientGameOverGlobal(Run run, RunReport runReport)
            {
                if (runReport.gameEnding && runReport.gameEnding == DLC1Content.GameEndings.VoidEnding)
                {
                    this.Grant();
                }
            }
            public class SpecificCompleteWave50ServerAchievement : BaseServerAchievement
            {
                public override void OnInstall()
                {
                    base.OnInstall();
                    InfiniteTowerRun.onAllEnemiesDefeatedServer += OnAllEnemiesDefeatedServer;
                }

                public override void OnUninstall()
                {
                    InfiniteTowerRun.onAllEnemiesDefeatedServer -= OnAllEnemiesDefeatedServer;
                    base.OnUninstall();
                }

                /// <summary>
                /// The `as` cast yields null for any run that is not an infinite-tower run, so the
                /// check fails there. A grant happens on any cleared wave whose index is 50 or
                /// more.
                /// </summary>
                private void OnAllEnemiesDefeatedServer(InfiniteTowerWaveController waveController)
                {
                    InfiniteTowerRun run = Run.instance as InfiniteTowerRun;
                    if (run && run.waveIndex >= 50)
                    {
                        this.Grant();
                    }
                }
            }
        }
    }
}
