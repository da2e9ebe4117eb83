/*
 * Base for alternate skills added to existing characters, optionally gated on an expansion. Init
 * builds the SkillDef, registers its tokens and the def, appends it as a new variant to each
 * target skill family and registers its entity states. When a required expansion is set, Init also
 * installs hooks. Those hooks keep the skill locked in loadout checks, put a
 * LockSkillFromExpansion component on its character-select buttons, and reset saved loadouts to
 * the family default while the expansion is off or unowned. The reset relies on skillResetInfos,
 * which is filled once the body catalog is available.
 */
using System.Collections.Generic;
using HG;
using MonoMod.Cil;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.EntitlementManagement;
using RoR2.ExpansionManagement;
using RoR2.Skills;
using RoR2.UI;
using R2API;
using Spikestrip2_0.Core;
using System;
using UnityEngine;
using UnityEngine.EventSystems;


namespace DralaTo
{
    public abstract class SpikestripAltSkillsBase<T> : ContentBase<T> where T : SpikestripAltSkillsBase<T>
    {
        /// <summary>
        /// Describes one slot on the owner body that holds a family this skill was added to,
        /// together with the variant to fall back to.
        /// </summary>
        public struct SkillResetInfo
        {
            public int skillSlotIndex;
            public BodyIndex bodyIndex;
            public uint defaultVariantIndex;
        }
        /// <summary>
        /// Filled by OnBodyCatalogAvailable and read by EnforceExpansionResets; it stays empty if
        /// the owner body is not in the catalog.
        /// </summary>
        public List<SkillResetInfo> skillResetInfos = new List<SkillResetInfo>();

        public SkillDef SkillDef;
        public abstract string SkillName { get; }
        public abstract string SkillDescription { get; }
        public abstract string SkillToken { get; }
        public abstract Sprite SkillIcon { get; }
        public abstract GameObject OwnerBodyPrefab { get; }
        public abstract SkillFamily[] SkillFamilies { get; }
        public abstract Type[] EntityStateTypes { get; }
        // In case you are controlling skill unlock through non default method, overriding this will make this skill logic aware of required expansion
        public virtual UnlockableDef UnlockableDef { get; } = null;
        public abstract SkillDef GetSkillDef();

        public override string ConfigSection => "Alternate Skills";
        public override string ConfigName => SkillName;

        public override void Init()
        {
            // Order matters: AddSkillToAssets sets skillName, which AddSkillToFamilies uses for
            // the viewable node, and every later hook compares against the SkillDef set here.
            SkillDef = GetSkillDef();

            AddSkillToAssets();
            AddSkillToFamilies();
            AddEntityStates();
            AddSkillToLockFromExpansion();
        }

        public void AddSkillToAssets()
        {
            // For a SkillToken of FOO this gives SPIKESTRIPSKILL_FOO, SPIKESTRIPSKILL_FOO_NAME and
            // SPIKESTRIPSKILL_FOO_DESCRIPTION; their English text comes from SkillName and
            // SkillDescription.
            SkillDef.skillName = "SPIKESTRIPSKILL_" + SkillToken;
            SkillDef.skillNameToken = "SPIKESTRIPSKILL_" + SkillToken + "_NAME";
            SkillDef.skillDescriptionToken = "SPIKESTRIPSKILL_" + SkillToken + "_DESCRIPTION";
            SkillDef.icon = SkillIcon;

            LanguageAPI.Add(SkillDef.skillNameToken, SkillName);
            LanguageAPI.Add(SkillDef.skillDescriptionToken, SkillDescription);
            ContentAddition.AddSkillDef(SkillDef);
        }

        public void AddSkillToFamilies()
        {
            for (int i = 0; i < SkillFamilies.Length; i++)
            {
                SkillFamily skillFamily = SkillFamilies[i];

                // Appending puts the skill after the existing variants, so its index equals the
                // family's previous variant count. The row hook and the reset logic find it by
                // comparing skillDef, not by index.
                ArrayUtils.ArrayAppend(ref skillFamily.variants, new SkillFamily.Variant
                {
                    skillDef = SkillDef,
                    unlockableDef = UnlockableDef,
                    viewableNode = new ViewablesCatalog.Node(SkillDef.skillName, false, null)
                });
            }
        }

        public void AddEntityStates()
        {
            for (int i = 0; i < EntityStateTypes.Length; i++)
            {
                ContentAddition.AddEntityState(EntityStateTypes[i], out _);
            }
        }

        public void AddSkillToLockFromExpansion()
        {
            // Without a required expansion, none of the gating hooks or the reset bookkeeping are
            // installed.
            if(RequiredExpansionHolder != null){

                On.RoR2.UnlockableCatalog.GenerateUnlockableMetaData += UnlockableCatalog_GenerateUnlockableMetaData;
                PreGameController.onPreGameControllerSetRuleBookGlobal += PreGameController_onPreGameControllerSetRuleBookGlobal;
                NetworkUser.onLoadoutChangedGlobal += NetworkUser_onLoadoutChangedGlobal;

                // Clear the skill, if player has selected it and then disables this skill's expansion
                On.RoR2.Loadout.BodyLoadoutManager.BodyLoadout.IsSkillVariantLocked += BodyLoadout_IsSkillVariantLocked;

                // Add lock to alt skills in Character selection screen, to make players aware that they must have expansion enabled
                On.RoR2.UI.LoadoutPanelController.Row.FromSkillSlot += Row_FromSkillSlot;

                // The body index and slot layout are read from the body catalog, so recording the
                // reset targets waits until that catalog is available.
                BodyCatalog.availability.CallWhenAvailable(OnBodyCatalogAvailable);
            }
        }

        private void UnlockableCatalog_GenerateUnlockableMetaData(On.RoR2.UnlockableCatalog.orig_GenerateUnlockableMetaData orig, UnlockableDef[] unlockableDefs)
        {
            // Runs the game's metadata generation first, then adds the mapping from UnlockableDef
            // to the required expansion.
            orig.Invoke(unlockableDefs);
            UnlockableCatalog.TryAddExpansionMapping(UnlockableDef, RequiredExpansionHolder);
        }

        #region Reset Skill logic
        // Reset skill if player had selection then disables Expansion, also stops player from saving this skill in their loadout when expansion is disabled
        private void NetworkUser_onLoadoutChangedGlobal(NetworkUser networkUser)
        {
            // Only users on this machine are handled, since only their profile is rewritten here.
            LocalUser localUser = networkUser ? networkUser.localUser : null;
            if (localUser == null)
                return;

            // Prefers the lobby rule book, then the run's; with neither, isEnabled is false and
            // the reset still runs.
            RuleBook ruleBook = PreGameController.instance ? PreGameController.instance.readOnlyRuleBook : RoR2.Run.instance ? RoR2.Run.instance.ruleBook : null;

            bool isEnabled = ruleBook?.IsChoiceActive(RequiredExpansionHolder.enabledChoice) ?? false;
            bool ownsEntitlement = !RequiredExpansionHolder.requiredEntitlement || EntitlementManager.localUserEntitlementTracker.UserHasEntitlement(localUser, RequiredExpansionHolder.requiredEntitlement);
            // Either condition failing triggers a reset, so a user who owns the expansion but has
            // it disabled for this lobby is reset too.
            if (!isEnabled || !ownsEntitlement)
            {
                UserProfile userProfile = localUser?.userProfile;
                // Multiplayer does not currently handle this properly, but there is no situation in which a player with duplicate local users on same machine can disable an expansion livwe during a run as it requires entering a new pregame setting.
                if (userProfile != null)
                {
                    EnforceExpansionResets(userProfile);
                }
            }
        }

        // Reset skill when Expansion is disabled in Pre Game editor
        private void PreGameController_onPreGameControllerSetRuleBookGlobal(PreGameController preGameController, RuleBook ruleBook)
        {
            // The rule book comes from the event, and the user is whichever local user owns the
            // current event system; without a user and profile, no reset happens.
            MPEventSystem mPEventSystem = EventSystem.current as MPEventSystem;
            LocalUser localUser = mPEventSystem ? mPEventSystem.localUser : null;

            bool isEnabled = ruleBook?.IsChoiceActive(RequiredExpansionHolder.enabledChoice) ?? false;
            bool ownsEntitlement = !RequiredExpansionHolder.requiredEntitlement || EntitlementManager.localUserEntitlementTracker.UserHasEntitlement(localUser, RequiredExpansionHolder.requiredEntitlement);
            if (!isEnabled || !ownsEntitlement)
            {
                if (localUser != null && localUser.userProfile != null)
                {
                    EnforceExpansionResets(localUser.userProfile);
                }
            }
        }

        public void EnforceExpansionResets(RoR2.UserProfile userProfile)
        {
            // Works on a copy and writes it back through SetLoadout; SetLoadout is called even
            // when no slot changed.
            Loadout loadout = new Loadout();
            userProfile.CopyLoadout(loadout);
            for (int i = 0; i < skillResetInfos.Count; i++)
            {
                SkillResetInfo skillResetInfo = skillResetInfos[i];

                uint checkSkill = loadout.bodyLoadoutManager.GetSkillVariant(skillResetInfo.bodyIndex, skillResetInfo.skillSlotIndex);

                SkillFamily skillFamily = BodyCatalog.GetBodyPrefabSkillSlots(skillResetInfo.bodyIndex)[skillResetInfo.skillSlotIndex].skillFamily;
                // checkSkill is a variant index, so this tests whether the variant selected in
                // that slot is this skill, and any other choice is left alone. Example: with the
                // skill appended as variant 2 and variant 2 selected, the slot is set back to the
                // family's defaultVariantIndex.
                if (skillFamily && skillFamily.variants[checkSkill].skillDef == SkillDef)
                {
                    loadout.bodyLoadoutManager.SetSkillVariant(skillResetInfo.bodyIndex, skillResetInfo.skillSlotIndex, skillResetInfo.defaultVariantIndex);
                }
            }
            userProfile.SetLoadout(loadout);
        }

        private void OnBodyCatalogAvailable()
        {
            // Bodies not in the catalog are skipped, leaving skillResetInfos empty.
            BodyIndex bodyIndex = BodyCatalog.FindBodyIndex(OwnerBodyPrefab);
            if (bodyIndex == BodyIndex.None)
                return;

            // The slot index is the GenericSkill's position among the body's GenericSkill
            // components. EnforceExpansionResets uses it both for the loadout and for
            // GetBodyPrefabSkillSlots. Example: if the second component uses one of SkillFamilies,
            // an entry with skillSlotIndex 1 is added.
            GenericSkill[] array = OwnerBodyPrefab.GetComponents<GenericSkill>();
            for (int i = 0; i < array.Length; i++)
            {
                GenericSkill genericSkill = array[i];
                for (int j = 0; j < SkillFamilies.Length; j++)
                {
                    SkillFamily skillFamily = SkillFamilies[j];

                    // A slot gets one entry for each listed family it matches.
                    if (genericSkill.skillFamily == skillFamily)
                    {
                        skillResetInfos.Add(new SkillResetInfo
                        {
                            bodyIndex = bodyIndex,
                            skillSlotIndex = i,
                            defaultVariantIndex = skillFamily.defaultVariantIndex
                        });
                    }
                }
            }
        }
        #endregion
        #region UI Locking logic
        // Adds LockSkillFromExpansion to alt skill buttons belonging to this skill
        private LoadoutPanelController.Row Row_FromSkillSlot(On.RoR2.UI.LoadoutPanelController.Row.orig_FromSkillSlot orig, LoadoutPanelController owner, BodyIndex bodyIndex, int skillSlotIndex, GenericSkill skillSlot)
        {
            // Builds the row normally first, then adds the lock component to the matching buttons.
            LoadoutPanelController.Row result = orig.Invoke(owner, bodyIndex, skillSlotIndex, skillSlot);

            SkillFamily skillFamily = skillSlot.skillFamily;

            LoadoutPanelController.Row row = result;

            if (row != null)
            {
                Transform buttonContainerTransform = row.buttonContainerTransform;

                // Button child i is taken to belong to variant i; the loop stops at the shorter of
                // the two counts, so neither index runs past its end.
                for (int i = 0; i < skillFamily.variants.Length && i < buttonContainerTransform.childCount; i++)
                {
                    if (skillFamily.variants[i].skillDef == SkillDef)
                    {
                        HGButton hgButton = buttonContainerTransform.GetChild(i).GetComponent<HGButton>();

                        if (hgButton)
                        {
                            // The component then polls the rule book and entitlement every frame
                            // and locks or unlocks this one button.
                            LockSkillFromExpansion lockSkillFromExpansion = hgButton.gameObject.AddComponent<LockSkillFromExpansion>();
                            lockSkillFromExpansion.requiredExpansion = RequiredExpansionHolder;
                        }
                    }
                }
            }

            return result;
        }

        // Makes this skill unselectable when expansion is disabled
        private bool BodyLoadout_IsSkillVariantLocked(On.RoR2.Loadout.BodyLoadoutManager.BodyLoadout.orig_IsSkillVariantLocked orig, Loadout.BodyLoadoutManager.BodyLoadout self, int skillSlotIndex, UserProfile userProfile)
        {
            Loadout.BodyLoadoutManager.BodyLoadout bodyLoadout = self;
            // Only the variant currently selected in this slot is examined; if it is not this
            // skill, the original answer is returned unchanged.
            SkillFamily skillFamily = bodyLoadout.GetSkillFamily(skillSlotIndex);
            if ((bool)skillFamily)
            {
                uint skillVariant = bodyLoadout.GetSkillVariant(skillSlotIndex);
                if ((bool)SkillDef && skillFamily.variants[skillVariant].skillDef == SkillDef)
                {
                    RuleBook ruleBook = PreGameController.instance ? PreGameController.instance.readOnlyRuleBook : RoR2.Run.instance ? RoR2.Run.instance.ruleBook : null;
                    bool isEnabled = ruleBook?.IsChoiceActive(RequiredExpansionHolder.enabledChoice) ?? false;

                    // Entitlement is checked for the first local user, not for the owner of
                    // userProfile.
                    LocalUser localUser = LocalUserManager.GetFirstLocalUser();
                    bool ownsEntitlement = !RequiredExpansionHolder.requiredEntitlement || EntitlementManager.localUserEntitlementTracker.UserHasEntitlement(localUser, RequiredExpansionHolder.requiredEntitlement);

                    // This can only add a lock, never remove one: the original result is kept and
                    // ORed with the expansion being off or unowned.
                    return orig.Invoke(self, skillSlotIndex, userProfile) || !isEnabled || !ownsEntitlement;
                }
            }
            return orig.Invoke(self, skillSlotIndex, userProfile);
        }
        #endregion
    }
}
