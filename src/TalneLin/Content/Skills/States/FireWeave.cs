/*
 * Dual-pistol shot for a stepped skill. Each step fires one bullet from alternating muzzles with
 * recoil and spread bloom. Every live target hit that passes the friendly-fire check also triggers
 * a network message asking the server to apply a weave debuff with a second damage value.
 */
using RoR2.Skills;
using RoR2.Projectile;
using EntityStates;
using EntityStates.Commando;
using EntityStates.Commando.CommandoWeapon;
using TalneLin.Misc;
using RoR2;
using UnityEngine.Networking;
using UnityEngine;
using R2API.Networking.Interfaces;
using R2API.Networking;

namespace TalneLin.Content.Skills.States
{
	public class FireWeave : BaseSkillState, SteppedSkillDef.IStepSetter
	{
		/// <summary>
		/// Step index from the stepped skill; even values fire from the left muzzle and odd values
		/// from the right.
		/// </summary>
		private int pistol;

		public static float damageCoefficient = 0.5f;

		public static float damageCoefficientBounce = 0.5f;

		public static float force = 200f;

		public static float baseDuration = 0.15f;

		public static float recoilAmplitude = 1.25f;

		public static float spreadBloomValue = 0.25f;

		public static string firePistolSoundString = "Play_commando_R";

		private UnityEngine.Ray aimRay;

		private float duration;

		void SteppedSkillDef.IStepSetter.SetStep(int i)
		{
			this.pistol = i;
		}

		private void FireBullet(string targetMuzzle)
		{
			// Sound, muzzle flash, recoil and bloom run on every copy of the state, while only the
			// bullet itself is built on the authority.
			Util.PlaySound(FirePistol2.firePistolSoundString, base.gameObject);
			if (FirePistol2.muzzleEffectPrefab)
			{
				EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, base.gameObject, targetMuzzle, false);
			}
			// With an amplitude of 1.25, the recoil ranges are -0.5 to -1.0 and -0.375 to 0.375.
			AddRecoil(-0.4f * FireWeave.recoilAmplitude, -0.8f * FireWeave.recoilAmplitude, -0.3f * FireWeave.recoilAmplitude, 0.3f * FireWeave.recoilAmplitude);
			if (base.isAuthority)
			{
				BulletAttack bulletAttack = new BulletAttack();
				bulletAttack.owner = base.gameObject;
				bulletAttack.weapon = base.gameObject;
				bulletAttack.origin = this.aimRay.origin;
				bulletAttack.aimVector = this.aimRay.direction;
				bulletAttack.minSpread = 0f;
				// Spread uses the body's current bloom angle, and bloom is added after each shot,
				// so quick successive shots spread wider.
				bulletAttack.maxSpread = characterBody.spreadBloomAngle;
				bulletAttack.damage = FireWeave.damageCoefficient * this.damageStat;
				bulletAttack.force = force;
				bulletAttack.tracerEffectPrefab = TalneLin.Content.Skills.Weave.scriptableObject.Effects[0];
				bulletAttack.muzzleName = targetMuzzle;
				bulletAttack.hitEffectPrefab = TalneLin.Content.Skills.Weave.scriptableObject.Effects[2];
				bulletAttack.isCrit = RoR2.Util.CheckRoll(this.critStat, base.characterBody.master);
				bulletAttack.radius = 0.1f;
				bulletAttack.smartCollision = true;
				bulletAttack.hitCallback = delegate (BulletAttack _bulletAttack, ref BulletAttack.BulletHit info)
				{
					// Default hit handling runs first and its result is returned unchanged, so the
					// debuff request comes on top of the normal hit.
					bool result = BulletAttack.defaultHitCallback(_bulletAttack, ref info);
					HealthComponent healthComponent = info.hitHurtBox ? info.hitHurtBox.healthComponent : null;
					if (healthComponent && healthComponent.alive && FriendlyFireManager.ShouldDirectHitProceed(healthComponent, GetTeam()))
					{
						new ApplyWeaveDebuffNetworkMessage
						{
							// The bounce damage is 0.5 times the damage stat and is carried in the
							// message to the server.
							attacker = this.characterBody.gameObject,
							damage = FireWeave.damageCoefficientBounce * this.damageStat,
							target = healthComponent.body.gameObject
						}.Send(NetworkDestination.Server);
					}
					return result;
				};

				bulletAttack.Fire();
			}
			characterBody.AddSpreadBloom(FireWeave.spreadBloomValue);
		}

		public override void OnEnter()
		{
			base.OnEnter();
			// At 2.0 attack speed the state lasts 0.15 / 2 = 0.075 s.
			duration = FireWeave.baseDuration / base.attackSpeedStat;
			aimRay = base.GetAimRay();
			// The aim ray is captured once on entry and reused for the bullet, and aim mode lasts
			// three seconds.
			base.StartAimMode(aimRay, 3f, false);
			if (this.pistol % 2 == 0)
			{
				this.PlayAnimation("Gesture Additive, Left", "FirePistol, Left");
				this.FireBullet("MuzzleLeft");
			}
			else
			{
				this.PlayAnimation("Gesture Additive, Right", "FirePistol, Right");
				this.FireBullet("MuzzleRight");
			}
		}

		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (base.fixedAge >= this.duration && base.isAuthority)
			{
				this.outer.SetNextStateToMain();
			}
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.Skill;
		}
	}
}
