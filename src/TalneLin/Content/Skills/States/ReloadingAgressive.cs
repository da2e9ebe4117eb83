/*
 * Active-reload state based on the game's railgunner reload. It sets the reload tuning, swaps the
 * scope's primary override for a reload one, and requests a crosshair override. One primary press
 * inside the boost window fires a new FireSnipeTorpor on the Weapon machine, while a press outside
 * it, or no press at all, empties both primary and secondary stocks. Without a press, the state
 * moves to Waiting when progress reaches 1.
 */
using Spikestrip2_0.Core;
using EntityStates.Railgunner.Reload;
using EntityStates.Railgunner.Weapon;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace TalneLin.Content.Skills.States
{
	public class ReloadingAgressive : Reloading
	{
		public CrosshairUtils.OverrideRequest crosshairOverrideRequest;
		public GameObject crosshairOverridePrefab;
		public bool pushedButton;
		public bool playedSound = false;

        public override void OnEnter()
        {
			primaryOverride = Torpor.scriptableObject.MiscSkillDefs[1];
			overlayPrefab = Torpor.reloadOverlayPrefab;
			overlayChildLocatorEntry = "CrosshairExtras";
			failSoundString = "Play_railgunner_m2_reload_basic";
			endNoBoostSoundString = "Play_railgunner_m2_reload_fail";
			boostWindowDuration = 0.25f;
			// The window opens at a random point between 0.5 and 0.65 s into a 1 s reload and
			// stays open for 0.25 s.
			boostWindowDelay = UnityEngine.Random.Range(0.5f, 0.65f);
			boostGracePeriod = 0.015f;
			baseDuration = 1f;
			crosshairOverridePrefab = Torpor.overrideCrosshair;
            // The scope state's primary override is removed before base setup so the reload
            // override in primaryOverride takes over.
            var scopeMachine = EntityStateMachine.FindByCustomName(gameObject, "Scope");
            if (skillLocator.primary && scopeMachine) skillLocator.primary.UnsetSkillOverride(scopeMachine.state, Torpor.scriptableObject.MiscSkillDefs[0], GenericSkill.SkillOverridePriority.Contextual);

			base.OnEnter();
			if (!crosshairOverridePrefab) return;
			crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(base.characterBody, crosshairOverridePrefab, CrosshairUtils.OverridePriority.Skill);
        }

        public override void Update()
        {
            base.Update();
            if (!playedSound)
            {
                // The cue sound plays once, when fixedAge comes within boostGracePeriod (0.015 s)
                // of the adjusted window delay.
                if (adjustedBoostWindowDelay - fixedAge < boostGracePeriod)
                {
                    playedSound = true;
                    Util.PlaySound("Play_engi_seekerMissile_HUD_close", outer.gameObject);
                }
            }
            // Input is checked in both Update and FixedUpdate. pushedButton lets only the first
            // press count, and the fixedAge check ignores a press before one physics step has
            // passed.
            if(inputBank.skill1.justPressed && !pushedButton && fixedAge > Time.fixedDeltaTime)
				AttemptBoost();
		}

		public override void FixedUpdate()
		{
			// base.FixedUpdate is not called, so fixedAge is advanced here. Progress is fixedAge
			// over duration, so 0.5 s into a 1 s reload gives 0.5.
			fixedAge += Time.fixedDeltaTime;
			float progress = ((duration > 0f) ? (fixedAge / duration) : 0f);
			foreach (ActiveReloadBarController reloadUi in reloadUiList)
			{
				reloadUi.SetTValue(progress);
				reloadUi.SetIsWindowActive(IsInBoostWindow());
			}
			if (duration <= 0f || progress >= 1f)
			{
				Util.PlaySound(endNoBoostSoundString, base.gameObject);
				outer.SetNextState(new Waiting());
			}
            if (inputBank.skill1.justPressed && !pushedButton && fixedAge > Time.fixedDeltaTime)
                AttemptBoost();
        }

		public override void OnExit()
		{
			// The crosshair override is released on exit, and if no press happened, both stocks
			// are emptied.
			crosshairOverrideRequest?.Dispose();
			if (!pushedButton)
			{
				this.skillLocator.primary.RemoveAllStocks();
				this.skillLocator.secondary.RemoveAllStocks();
			}
			base.OnExit();
		}

		public bool AttemptBoost()
		{
			// pushedButton is set before the window check, so a missed press cannot be retried.
			pushedButton = true;
			if (IsInBoostWindow())
			{
				var entityStateMachine = EntityStateMachine.FindByCustomName(this.outer.gameObject, "Weapon");
				// The true flag raises the follow-up shot's interrupt priority to PrioritySkill.
				entityStateMachine.SetNextState(new FireSnipeTorpor(true));
				return true;
			}

			this.skillLocator.primary.RemoveAllStocks();
			this.skillLocator.secondary.RemoveAllStocks();
			foreach (ActiveReloadBarController reloadUi in reloadUiList)
			{
				reloadUi.SetWasFailure(true);
			}
			return false;
		}
	}
}
