/*
 * Scope-active state for the Torpor railgun secondary. It loads Torpor's camera parameters,
 * crosshair, overlay and primary override into the base scope state before it starts, hands off to
 * the Torpor wind-down state, and undoes each of those overrides on exit.
 */
using EntityStates.Railgunner.Scope;
using RoR2;
using RoR2.Audio;
using Spikestrip2_0.Core;
using UnityEngine;

namespace TalneLin.Content.Skills.States
{
    public class ActiveScopeTorpor : BaseActive
    {
        public override void OnEnter()
        {
            // These fields are assigned ahead of base.OnEnter so it starts with Torpor's values
            // rather than the defaults.
            cameraParams = Torpor.cameraParams;
            loopSound = SpikestripUtil.AddressablesLoad<LoopSoundDef>("95cebc5fd9fc83444937c4e509ab9453");
            crosshairOverridePrefab = Torpor.overrideCrosshair;
            scopeOverlayPrefab = Torpor.scopeOverlayPrefab;
            primaryOverride = Torpor.scriptableObject.MiscSkillDefs[0];
            base.OnEnter();
        }

        public override BaseWindDown GetNextState()
        {
            return new WindDownScopeTorpor();
        }

        public override void OnExit()
        {
            if (loopPtr.isValid)
            {
                LoopSoundManager.StopSoundLoopLocal(loopPtr);
            }

            GenericSkill genericSkill = base.skillLocator?.primary;
            if (genericSkill)
            {
                genericSkill.onSkillChanged -= base.TryOverrideSkill;
            }
            if (overriddenSkill)
            {
                // Removes the contextual override made with primaryOverride, which is Torpor's
                // MiscSkillDefs[0].
                overriddenSkill.UnsetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
            }

            // A zero duration ends the camera and overlay changes at once instead of blending them
            // out.
            base.EndScopeParamsOverride(0f);
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                modelAnimator.SetBool(BaseScopeState.mecanimBoolName, false);
            }
            base.RemoveOverlay(0f);

            crosshairOverrideRequest?.Dispose();
        }
    }
}
