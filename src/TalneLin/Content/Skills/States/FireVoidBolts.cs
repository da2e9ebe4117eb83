/*
 * Single bolt shot that alternates hands, driven by a stepped skill. SetStep picks the gauntlet,
 * OnEnter picks the muzzle and animation, and FireGauntlet launches the second projectile in
 * MageChokeArea's asset at most once per state. Below an attack speed of 1 the shot waits for the
 * animator's fire curve; otherwise it fires at once. The hand is sent over the network, and on
 * exit the secondary override set by ChokeFire is removed once its stock is spent.
 */
using EntityStates;
using EntityStates.Mage.Weapon;
using TalneLin.Content.Monsters;
using RoR2.Skills;
using RoR2.Projectile;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;

namespace TalneLin.Content.Skills.States
{
	public class FireVoidBolts : BaseState, SteppedSkillDef.IStepSetter
	{
		private float duration;
		[SerializeField]
		public static float procCoefficient = 1f;
		[SerializeField]
		public static float damageCoefficient = 2.2f;
		[SerializeField]
		public static float force = 20f;
		public static float attackSpeedAltAnimationThreshold = 1f;
		[SerializeField]
		public static float baseDuration = 0.25f;
		[SerializeField]
		public static string attackSoundString = "Play_mage_m1_shoot";
		[SerializeField]
		public static float attackSoundPitch = 1f;
		public static float bloom = 0.2f;
		private bool hasFiredGauntlet;
		private string muzzleString;
		private Transform muzzleTransform;
		private Animator animator;
		private ChildLocator childLocator;
		private FireFireBolt.Gauntlet gauntlet;

		public void SetStep(int i)
		{
			// The stepped skill passes the current step, and the integer is cast straight to the
			// gauntlet enum, so each step maps onto the enum value with that number.
			this.gauntlet = (FireFireBolt.Gauntlet)i;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// At 2.0 attack speed this gives 0.25 / 2 = 0.125 s before returning to main.
			this.duration = FireVoidBolts.baseDuration / base.attackSpeedStat;
			Util.PlayAttackSpeedSound(FireVoidBolts.attackSoundString, base.gameObject, FireVoidBolts.attackSoundPitch);
			// Keeps the body in aim mode for two seconds after the shot.
			base.characterBody.SetAimTimer(2f);
			this.animator = base.GetModelAnimator();
			if (this.animator)
			{
				this.childLocator = this.animator.GetComponent<ChildLocator>();
			}
			switch (this.gauntlet)
			{

				case FireFireBolt.Gauntlet.Right:
					this.muzzleString = "MuzzleRight";
					// Attack speed below 1 plays the slower cast crossfade and clears the per-hand
					// layers, and the bolt then fires from FixedUpdate when the fire curve goes
					// positive. At 1 or above, the hand animation plays and the bolt fires right
					// away.
					if (base.attackSpeedStat < FireVoidBolts.attackSpeedAltAnimationThreshold)
					{
						base.PlayCrossfade("Gesture, Additive", "Cast1Right", "FireGauntlet.playbackRate", this.duration, 0.1f);
						base.PlayAnimation("Gesture Left, Additive", "Empty");
						base.PlayAnimation("Gesture Right, Additive", "Empty");
					}
                    else
                    {
						base.PlayAnimation("Gesture Right, Additive", "FireGauntletRight", "FireGauntlet.playbackRate", this.duration, 0f);
						base.PlayAnimation("Gesture, Additive", "HoldGauntletsUp", "FireGauntlet.playbackRate", this.duration, 0f);
						this.FireGauntlet();
					}
					return;
				case FireFireBolt.Gauntlet.Left:
					this.muzzleString = "MuzzleLeft";
					if (base.attackSpeedStat < FireVoidBolts.attackSpeedAltAnimationThreshold)
					{
						base.PlayCrossfade("Gesture, Additive", "Cast1Left", "FireGauntlet.playbackRate", this.duration, 0.1f);
						base.PlayAnimation("Gesture Left, Additive", "Empty");
						base.PlayAnimation("Gesture Right, Additive", "Empty");
					}
                    else
                    {
						base.PlayAnimation("Gesture Left, Additive", "FireGauntletLeft", "FireGauntlet.playbackRate", this.duration, 0f);
						base.PlayAnimation("Gesture, Additive", "HoldGauntletsUp", "FireGauntlet.playbackRate", this.duration, 0f);
						this.FireGauntlet();
					}
					return;

			}
		}

		public override void OnExit()
		{
			base.OnExit();

			// Once the secondary slot has no stock left, the override ChokeFire placed on it is
			// removed with the same skill def and priority, and any remaining stock is cleared.
			if (skillLocator.secondary && skillLocator.secondary.stock <= 0)
			{
				skillLocator.secondary.UnsetSkillOverride(skillLocator.secondary, MageChokeArea.scriptableObject.MiscSkillDefs[0], GenericSkill.SkillOverridePriority.Contextual);
				skillLocator.secondary.RemoveAllStocks();
			}
		}

		private void FireGauntlet()
		{
			// hasFiredGauntlet guards the shot, since both OnEnter and FixedUpdate can call this
			// method.
			if (!this.hasFiredGauntlet)
			{
				base.characterBody.AddSpreadBloom(FireVoidBolts.bloom);
				this.hasFiredGauntlet = true;
				Ray aimRay = base.GetAimRay();
				if (this.childLocator)
				{
					// The muzzle transform is looked up, but the projectile itself starts from the
					// aim ray's origin.
					this.muzzleTransform = this.childLocator.FindChild(this.muzzleString);
				}
				if (MageChokeArea.muzzleFlashEffect)
				{
					EffectManager.SimpleMuzzleFlash(MageChokeArea.muzzleFlashEffect, base.gameObject, this.muzzleString, false);
				}
				// Only the authority spawns the projectile: damage is 2.2 times the damage stat,
				// force is 0, and the crit is rolled from critStat.
				if (base.isAuthority)
				{
					ProjectileManager.instance.FireProjectile(
						MageChokeArea.scriptableObject.Projectiles[1],
						aimRay.origin,
						Util.QuaternionSafeLookRotation(aimRay.direction),
						base.gameObject,
						FireVoidBolts.damageCoefficient * this.damageStat,
						0f,
						Util.CheckRoll(this.critStat, base.characterBody.master)
					);
				}
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Catches the delayed shot on the slow path; once hasFiredGauntlet is set, this check
			// does nothing.
			if (this.animator.GetFloat("FireGauntlet.fire") > 0f && !this.hasFiredGauntlet)
			{
				this.FireGauntlet();
			}
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}

		public override void OnSerialize(NetworkWriter writer)
		{
			base.OnSerialize(writer);
			// The gauntlet is written as one byte and read back in OnDeserialize, so remote copies
			// play the same hand.
			writer.Write((byte)this.gauntlet);
		}

		public override void OnDeserialize(NetworkReader reader)
		{
			base.OnDeserialize(reader);
			this.gauntlet = (FireFireBolt.Gauntlet)reader.ReadByte();
		}
	}
}
