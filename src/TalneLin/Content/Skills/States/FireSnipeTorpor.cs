/*
 * Piercing multi-bullet snipe built on the game's railgunner base fire state. OnEnter fills the
 * base's tuning fields and sets the scoped animator flag, and ModifyBullet adjusts each shot. When
 * the primary skill has no stock left at fire time, it adds a secondary stock and moves the Reload
 * machine into ReloadingAgressive. A successful boost there starts a new FireSnipeTorpor with
 * raised interrupt priority.
 */
using Spikestrip2_0.Core;
using EntityStates;
using EntityStates.Railgunner.Reload;
using EntityStates.Railgunner.Weapon;
using RoR2;
using UnityEngine;
using static RoR2.BulletAttack;

namespace TalneLin.Content.Skills.States
{
    public class FireSnipeTorpor : BaseFireSnipe
    {
        /// <summary>
        /// Set only by the one-argument constructor; when true, GetMinimumInterruptPriority returns
        /// PrioritySkill instead of the base value.
        /// </summary>
        public bool highInteruptPriority;

        /// <summary>
        /// Leaves the flag false, so the base interrupt priority applies.
        /// </summary>
        public FireSnipeTorpor()
        {
        }

        public FireSnipeTorpor(bool priority)
        {
            highInteruptPriority = priority;
        }

        public override void OnEnter()
        {
            // All fields are set before base.OnEnter so the base setup sees these values.
            this.crosshairOverridePrefab = Torpor.overrideCrosshair;
            this.hitEffectPrefab = SpikestripUtil.AddressablesLoad<GameObject>("59aeb9d13a08cee479e7d33108a8a3e9");
            this.force = 300f;
            this.fireSoundString = "Play_voidman_m2_shoot";
            this.damageCoefficient = 2f;
            this.critDamageMultiplier = 1f;
            this.bulletRadius = 0.1f;
            // Eight bullets per shot, spread between 0 and 3 degrees, each with radius 0.1 and a
            // reach of 2000 units.
            this.bulletCount = 8;
            this.baseDuration = 0.25f;
            this.animationStateName = "FireSniper";
            this.animationPlaybackRateParam = "FireSniper.playbackRate";
            this.animationLayerName = "Gesture, Override";
            this.recoilAmplitudeY = 5f;
            this.recoilAmplitudeX = 1.5f;
            this.queueReload = false;
            this.procCoefficient = 1f;
            this.piercingDamageCoefficientPerTarget = 0.5f;
            this.muzzleName = "MuzzleRight";
            this.muzzleFlashPrefab = SpikestripUtil.AddressablesLoad<GameObject>("899041d000ece5e49970ee1866cace48");
            this.minSpread = 0f;
            this.maxSpread = 3f;
            this.maxDistance = 2000f;
            this.isPiercing = true;
            this.useSmartCollision = true;
            this.useSecondaryStocks = true;
            this.tracerEffectPrefab = SpikestripUtil.AddressablesLoad<GameObject>("47a345efb5b31f54aadb66df3be99b26"); 
            this.spreadYawScale = 1f;
            this.spreadPitchScale = 0.75f;
            this.spreadBloomValue = 1f;
            selfKnockbackForce = 200;
            // The piercing coefficient is set again here to 1, replacing the 0.5 above, so the
            // per-hit multiply in ModifyBullet leaves damage unchanged from target to target.
            piercingDamageCoefficientPerTarget = 1;
            headshotSoundString = "Play_railgunner_m2_headshot";
            base.OnEnter();
            
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                // The isScoped flag is raised for the length of the shot and lowered again in
                // OnExit.
                modelAnimator.SetBool("isScoped", true);
            }
        }

        public override void ModifyBullet(BulletAttack bulletAttack)
        {

            // Sniper handling and distance falloff are turned off, and the crit is rolled here for
            // each attack.
            bulletAttack.sniper = false;
            bulletAttack.isCrit = base.characterBody.RollCrit();
            bulletAttack.falloffModel = BulletAttack.FalloffModel.None;
            EntityStateMachine entityStateMachine = EntityStateMachine.FindByCustomName(base.gameObject, "Reload");
            if (entityStateMachine)
            {
                // If the Reload machine is in the railgunner boosted state, its bonus damage is
                // added once and the boost is consumed.
                Boosted boosted = entityStateMachine.state as Boosted;
                if (boosted != null)
                {
                    bulletAttack.damage += boosted.GetBonusDamage();
                    boosted.ConsumeBoost(false);
                }
                // An empty primary starts the reload loop: one secondary stock is added and the
                // Reload machine switches to ReloadingAgressive.
                if(!(base.skillLocator.primary.stock > 0))
                {
                    this.skillLocator.secondary.AddOneStock();
                    entityStateMachine.SetNextState(new ReloadingAgressive());
                }
            }
            if (this.isPiercing)
            {
                // With piercing on, only world geometry stops the bullet, so it passes through
                // characters.
                bulletAttack.stopperMask = LayerIndex.world.mask;
            }
            // Runs for each hit. It multiplies the bullet's damage by the piercing coefficient for
            // later targets and marks the shot as a hit. Crit hits are scaled by
            // critDamageMultiplier, which is 1 here, and counted as a weakpoint.
            bulletAttack.modifyOutgoingDamageCallback = delegate (BulletAttack _bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo)
            {
                _bulletAttack.damage *= this.piercingDamageCoefficientPerTarget;
                this.wasMiss = false;
                if (damageInfo.crit)
                {
                    damageInfo.damage *= this.critDamageMultiplier;
                    this.wasAtLeastOneWeakpoint = true;
                }
            };

            var backpackMachine = EntityStateMachine.FindByCustomName(gameObject, "Backpack");
            var backpackState = InstantiateBackpackState();
            // The backpack state is only started when both the Backpack machine and a state from
            // the base exist.
            if (backpackMachine && backpackState != null)
                backpackMachine.SetNextState(backpackState);
        }

        public override void OnExit()
        {
            base.OnExit();
            Animator modelAnimator = base.GetModelAnimator();
            if (modelAnimator)
            {
                modelAnimator.SetBool("isScoped", false);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            if (highInteruptPriority)
                return InterruptPriority.PrioritySkill;

            return base.GetMinimumInterruptPriority();
        }
    }
}
