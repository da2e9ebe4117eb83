/*
 * Orb that travels for one second to a hurtbox. On arrival it sets the target burning with the
 * stronger burn damage-over-time, credited to attackerBody.
 */
using TalneLin.Content.Items;
using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace TalneLin.Misc
{
    public class SunSwordOrb : Orb
    {
        public override void Begin()
        {
            // The one-second duration is also sent to the effect through genericFloat, so the
            // visual lasts as long as the flight.
            base.duration = 1f;
            EffectData effectData = new EffectData
            {
                scale = 1f,
                origin = origin,
                start = origin,
                rotation = Util.QuaternionSafeLookRotation(target.transform.position - origin),
                genericFloat = base.duration
            };
            effectData.SetHurtBoxReference(target);
            EffectManager.SpawnEffect(SunSword.effect, effectData, true);
            base.Begin();
        }

        public override void OnArrival()
        {
            base.OnArrival();
            // Requires a live target body and an attacker; without an attacker, nothing is
            // inflicted.
            if (target && target.healthComponent && target.healthComponent.body && attackerBody)
            {
                // Total damage is attacker damage times sunSwordDamageMult, so an attacker with
                // damage 10 gives a total of 150. The burn lasts 1.5 seconds.
                InflictDotInfo inflictDotInfo = new InflictDotInfo
                {
                    victimObject = target.healthComponent.body.gameObject,
                    attackerObject = attackerBody.gameObject,
                    totalDamage = 1f * attackerBody.damage * sunSwordDamageMult,
                    dotIndex = DotController.DotIndex.StrongerBurn,
                    damageMultiplier = 15f,
                    duration = 1.5f,
                };
                Util.PlaySound("Play_merc_R_slicingBlades_throw", target.gameObject);
                DotController.InflictDot(ref inflictDotInfo);
            }
        }

        public CharacterBody attackerBody;

        public static float sunSwordDamageMult = 15f;
    }
}
