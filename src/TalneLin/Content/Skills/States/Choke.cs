/*
 * Charge-up half of a two-part attack. It plays a prep animation, a sound and muzzle flashes at
 * both hands, then waits until its short minimum time has passed and the skill key is released
 * before handing off to ChokeFire.
 */
using EntityStates;
using Spikestrip2_0.Core;
using TalneLin.Content.Monsters;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Content.Skills.States
{

    public class Choke : BaseSkillState
    {
        public static GameObject muzzleflash;
        public float duration = 0.25f;
        public static float baseDuration = 0.25f;

        public override void OnEnter()
        {
            base.OnEnter();
            // Attack speed shortens the wait: at 2.0 attack speed the 0.25 s base becomes 0.125 s.
            duration = baseDuration / base.characterBody.attackSpeed;
            base.PlayAnimation("Gesture, Additive", "PrepWall", "PrepWall.playbackRate", duration, 0f);
            Util.PlayAttackSpeedSound("Play_voidDevastator_m1_chargeUp", base.gameObject, 1.5f * base.characterBody.attackSpeed);

            EffectManager.SimpleMuzzleFlash(MageChokeArea.muzzleFlashEffect, base.gameObject, "MuzzleLeft", false);
            EffectManager.SimpleMuzzleFlash(MageChokeArea.muzzleFlashEffect, base.gameObject, "MuzzleRight", false);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority makes the transition, and holding the key keeps this state
            // running past its duration.
            if (base.isAuthority && base.age > this.duration && !base.IsKeyDownAuthority())
            {
                this.outer.SetNextState(new ChokeFire());
                return;
            }
        }
        public override void OnExit()
        {
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
