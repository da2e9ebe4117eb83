/*
 * Greys out and disables a loadout button while a required expansion is either switched off in the
 * active rule book or not owned by the local user, and restores the button when both conditions
 * clear. Start takes one snapshot of the button, tooltip and icon settings. Update polls the lobby
 * or run rule book every frame and calls RebuildButton only when the locked state flips.
 * RebuildButton either writes the locked look or writes the snapshot back. GenerateLockedTitleText
 * picks the tooltip text that names the missing requirement.
 */
using RoR2.EntitlementManagement;
using RoR2.ExpansionManagement;
using RoR2.UI;
using RoR2;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine;

namespace DralaTo
{
    public class LockSkillFromExpansion : MonoBehaviour
    {
        /// <summary>
        /// Must be assigned before the first Update; while it is null, Update does nothing and the
        /// button keeps its original state.
        /// </summary>
        public ExpansionDef requiredExpansion;

        /// <summary>
        /// Starts false so that a button whose expansion is unavailable counts as a change on the
        /// first Update and gets locked then.
        /// </summary>
        private bool isLocked = false;

        private HGButton hgButton;
        private TooltipProvider tooltipProvider;
        private Image image;

        /// <summary>
        /// These hold the original values taken in Start; RebuildButton writes them back on unlock,
        /// so they must be captured before any locking has happened.
        /// </summary>
        private bool cachedDisableGamepadClick;
        private bool cachedDisablePointerClick;
        private string cachedHoverToken;
        private Sprite cachedIcon;
        private string cachedOverrideTitleText;
        private string cachedOverrideBodyText;
        private Color cachedTitleColor;

        public void Start()
        {
            hgButton = GetComponent<HGButton>();
            tooltipProvider = GetComponent<TooltipProvider>();
            // Assumes the button's target graphic is an Image; with no HGButton the icon swap is
            // skipped entirely.
            image = hgButton ? (Image)hgButton.targetGraphic : null;

            if (hgButton)
            {
                cachedDisableGamepadClick = hgButton.disableGamepadClick;
                cachedDisablePointerClick = hgButton.disablePointerClick;
                cachedHoverToken = hgButton.hoverToken;
            }
            if (tooltipProvider)
            {
                cachedOverrideTitleText = tooltipProvider.overrideTitleText;
                cachedOverrideBodyText = tooltipProvider.overrideBodyText;
                cachedTitleColor = tooltipProvider.titleColor;
            }
            if (image)
            {
                cachedIcon = image.sprite;
            }
        }

        public void Update()
        {
            if (requiredExpansion)
            {
                RuleBook ruleBook = PreGameController.instance ? PreGameController.instance.readOnlyRuleBook : RoR2.Run.instance ? RoR2.Run.instance.ruleBook : null;

                bool isEnabled = ruleBook?.IsChoiceActive(requiredExpansion.enabledChoice) ?? false;

                MPEventSystem mPEventSystem = EventSystem.current as MPEventSystem;
                LocalUser localUser = mPEventSystem.localUser;

                bool ownsEntitlement = !requiredExpansion.requiredEntitlement || EntitlementManager.localUserEntitlementTracker.UserHasEntitlement(localUser, requiredExpansion.requiredEntitlement);

                bool shouldUnlock = isEnabled && ownsEntitlement;
                // Rebuilds only on a change: locked but should unlock, or unlocked but should not.
                // Trace: on the first frame with the expansion off, shouldUnlock is false and
                // isLocked is false, so they are equal; isLocked becomes true and the button is
                // rebuilt, and later frames compare true with false and do nothing.
                if (isLocked == shouldUnlock)
                {
                    isLocked = !shouldUnlock;
                    RebuildButton();
                }
            }
        }

        public void RebuildButton()
        {
            // Both texts are built on every rebuild, though only the locked branches below use
            // them.
            string titleText = Language.GetString("UNIDENTIFIED");
            string lockedTitleText = GenerateLockedTitleText();
            string hoverToken = Language.GetStringFormatted("LOGBOOK_HOVER_DESCRIPTION_FORMAT", titleText, lockedTitleText, ColorUtility.ToHtmlStringRGBA(new Color(0.5f, 0.5f, 0.5f, 0.2f)));

            if (hgButton)
            {
                // ORed with the cached flag so that unlocking never enables a click that was
                // already disabled before this component ran.
                hgButton.disableGamepadClick = isLocked || cachedDisableGamepadClick;
                hgButton.disablePointerClick = isLocked || cachedDisablePointerClick;
                hgButton.hoverToken = isLocked ? hoverToken : cachedHoverToken;
            }
            if (tooltipProvider)
            {
                tooltipProvider.overrideTitleText = isLocked ? titleText : cachedOverrideTitleText;
                tooltipProvider.overrideBodyText = isLocked ? lockedTitleText : cachedOverrideBodyText;
                tooltipProvider.titleColor = isLocked ? Color.gray : cachedTitleColor;
            }
            if (image)
            {
                // Swaps to the shared lock icon; the cached sprite is restored on unlock.
                image.sprite = isLocked ? LoadoutPanelController.lockedIcon : cachedIcon;
            }
        }
    
        public string GenerateLockedTitleText()
        {
            // Ownership is checked first, so a missing purchase gives the purchase-required text
            // even if the expansion is also disabled. Otherwise, including when no entitlement is
            // needed, the text asks for the expansion to be enabled.
            if (requiredExpansion.requiredEntitlement)
            {
                MPEventSystem mPEventSystem = EventSystem.current as MPEventSystem;
                LocalUser localUser = mPEventSystem.localUser;
                
                bool ownsEntitlement = EntitlementManager.localUserEntitlementTracker.UserHasEntitlement(localUser, requiredExpansion.requiredEntitlement);
                if (!ownsEntitlement)
                {
                    return Language.GetStringFormatted("EXPANSION_PURCHASED_REQUIRED_FORMAT", Language.GetString(requiredExpansion.requiredEntitlement.nameToken));
                }
            }
            return Language.GetStringFormatted("EXPANSION_ENABLED_REQUIRED_FORMAT", Language.GetString(requiredExpansion.nameToken));
        }
    }
}
