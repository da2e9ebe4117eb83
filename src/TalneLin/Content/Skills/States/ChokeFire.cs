/*
 * Release half of the attack started in Choke. It fires a projectile along the aim direction from
 * the body's core and gives the attacker a buff. After a brief delay it swaps the secondary skill
 * to an override from MageChokeArea with full stock and returns to the main state. FireVoidBolts
 * later removes that same override once the secondary stock runs out.
 */
using TalneLin.Content.Monsters;
using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Content.Skills.States
{
    public class ChokeFire : BaseSkillState
    {
        /// <summary>
        /// Overwritten in OnEnter from baseDuration, so the 0.25 initializer is not the value the
        /// state ends up using.
        /// </summary>
        public float duration = 0.25f;
        public static float baseDuration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            // At 2.0 attack speed this is 0.1 / 2 = 0.05 s.
            duration = baseDuration / base.characterBody.attackSpeed;
            Util.PlayAttackSpeedSound("Play_voidDevastator_m2_secondary_explo", base.gameObject, 1.5f * base.characterBody.attackSpeed);

            EffectManager.SimpleMuzzleFlash(MageChokeArea.muzzleFlashEffect, base.gameObject, "MuzzleLeft", false);
            EffectManager.SimpleMuzzleFlash(MageChokeArea.muzzleFlashEffect, base.gameObject, "MuzzleRight", false);

            base.PlayAnimation("Gesture, Additive", "FireWall");
            if (base.isAuthority)
            {
                // Projectile and buff are only created on the authority, and the damage equals the
                // full damage stat with no coefficient.
                var fireProjectileInfo = new FireProjectileInfo
                {
                    crit = RollCrit(),
                    owner = gameObject,
                    position = characterBody.corePosition,
                    projectilePrefab = MageChokeArea.scriptableObject.Projectiles[0],
                    rotation = Util.QuaternionSafeLookRotation(GetAimRay().direction),
                    damage = damageStat,
                    damageColorIndex = DamageColorIndex.Void,
                };
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                characterBody.AddBuff(MageChokeArea.scriptableObject.buffs[0]);
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (this.age > this.duration)
            {
                if (skillLocator.secondary)
                {
                    // The override is applied at Contextual priority, then the slot's stock is set
                    // to its max stock so the follow-up can be used at once.
                    skillLocator.secondary.SetSkillOverride(skillLocator.secondary, MageChokeArea.scriptableObject.MiscSkillDefs[0], GenericSkill.SkillOverridePriority.Contextual);
                    skillLocator.secondary.stock = skillLocator.secondary.maxStock;
                }
                this.outer.SetNextStateToMain();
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
