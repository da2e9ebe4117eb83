/*
 * Orb used by the weave debuff message. After a fixed 0.2 second flight, it deals its stored
 * damage to the target with no knockback. It does so only when the target's team differs from
 * attackerBody's, and then raises the global hit events for that damage.
 */
using TalneLin.Content.Skills;
using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace TalneLin.Misc
{
    public class WeaveOrb : Orb
    {
        public override void Begin()
        {
            base.duration = 0.2f;
            EffectData effectData = new EffectData
            {
                scale = 1f,
                origin = origin,
                start = origin,
                rotation = Util.QuaternionSafeLookRotation(target.transform.position - origin),
                genericFloat = base.duration
            };
            effectData.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(Weave.scriptableObject.Effects[1], effectData, true);
            base.Begin();
        }
        public override void OnArrival()
        {
            base.OnArrival();
            // Checks every reference before use. A missing attacker, a target without a team
            // component, or a same-team target takes nothing, so the orb never damages the
            // attacker's own side.
            if (target && target.healthComponent && target.healthComponent.body && target.healthComponent.body.teamComponent && attackerBody && target.healthComponent.body.teamComponent.teamIndex != attackerBody.teamComponent.teamIndex)
            {
                // isCrit defaults to false and damage to 1.5 unless the sender sets them. The
                // weave message sets damage but not isCrit.
                DamageInfo damageInfo = new DamageInfo
                {
                    damage = damage,
                    crit = this.isCrit,
                    inflictor = attackerBody.gameObject,
                    attacker = attackerBody.gameObject,
                    force = Vector3.zero,
                    position = target.transform.position,
                    procCoefficient = 1f,
                    damageType = DamageType.Generic,
                    damageColorIndex = (DamageColorIndex)9
                };
                target.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, target.healthComponent.gameObject);
                GlobalEventManager.instance.OnHitAll(damageInfo, target.healthComponent.gameObject);
            }
        }

        public float damage = 1.5f;

        public CharacterBody attackerBody;

        public bool isCrit;
    }
}
