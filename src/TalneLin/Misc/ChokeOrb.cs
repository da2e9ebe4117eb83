/*
 * Chained orb for the choke skill. Each orb flies from its origin to one hurtbox and then either
 * damages that body or pulls it toward the choke zone. Enemies take damage that grows with how
 * many zone characters stand near the target. A body the friendly-fire check spares is only
 * pulled, and only if it holds the skill's first buff, which the pull consumes. On arrival each
 * orb launches the next one at the first live entry of the shared futureTargets list, so one list
 * drives the whole chain until it is empty.
 */
using TalneLin.Components;
using TalneLin.Content.Skills;
using RoR2;
using RoR2.Orbs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TalneLin.Misc
{
    public class ChokeOrb : Orb
    {
        public override void Begin()
        {
            // The flight is fixed at 0.2 seconds. The same value goes to the effect through
            // genericFloat, so the visual matches the travel time.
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
            EffectManager.SpawnEffect(MageChokeArea.scriptableObject.Effects[0], effectData, true);
            base.Begin();
        }
        public override void OnArrival()
        {
            base.OnArrival();
            // With no zone or no attacker, the orb does nothing and the chain stops here.
            if(!chokeMainZone || !chokeMainZone.attackerBody)
                return;
            if (target && target.healthComponent && target.healthComponent.body)
            {
                int characterCount = 0;
                // Counts zone characters within crushRange of the target by comparing squared
                // distances. Destroyed entries are removed in place, and i steps back so the
                // element shifted into slot i is not skipped.
                for(int i = 0; i < chokeMainZone.allCharacters.Count; i++)
                {
                    if (chokeMainZone.allCharacters[i])
                    {
                        if ((chokeMainZone.allCharacters[i].gameObject.transform.position - target.transform.position).sqrMagnitude <= (chokeMainZone.crushRange * chokeMainZone.crushRange))
                        {
                            characterCount++;
                        }
                    }
                    else
                    {
                        chokeMainZone.allCharacters.RemoveAt(i);
                        i--;
                    }
                }

                // A body without a Rigidbody is treated as having mass 2.
                float mass = 2;
                if (target.healthComponent.gameObject.GetComponent<Rigidbody>())
                    mass = target.healthComponent.gameObject.GetComponent<Rigidbody>().mass;

                if (FriendlyFireManager.ShouldDirectHitProceed(target.healthComponent, chokeMainZone.attackerBody.teamComponent.teamIndex))
                {
                    Vector3 toZone = chokeMainZone.transform.position - target.gameObject.transform.position;
                    // Damage is attacker damage times damageCoef times (1 + 0.25 per nearby
                    // character): attacker damage 12 with 3 nearby gives 12 × 1.5 × 1.75 = 31.5.
                    // Force points at the zone, with the distance capped at 20 before scaling: at
                    // 30 units and mass 100 it is 20 × 1 × 100 × 2 = 4000.
                    DamageInfo damageInfo = new DamageInfo
                    {
                        damage = chokeMainZone.attackerBody.damage * damageCoef * (1 + characterCount * 0.25f),
                        crit = chokeMainZone.attackerBody.RollCrit(),
                        inflictor = chokeMainZone.attackerBody.gameObject,
                        attacker = chokeMainZone.attackerBody.gameObject,
                        force = toZone.normalized * (Mathf.Min(toZone.magnitude, 20) * baseForce * mass * massForceBonusMult),
                        position = target.transform.position,
                        procCoefficient = 1f,
                        damageType = DamageType.Generic,
                        damageColorIndex = (DamageColorIndex)9
                    };
                    target.healthComponent.TakeDamage(damageInfo);
                    // Raises the global hit events for this damage right after applying it.
                    GlobalEventManager.instance.OnHitEnemy(damageInfo, target.healthComponent.gameObject);
                    GlobalEventManager.instance.OnHitAll(damageInfo, target.healthComponent.gameObject);
                }
                else
                {
                    // One buff stack is removed per pull, so each stack allows one pull of a
                    // spared body.
                    if (target.healthComponent.body.HasBuff(MageChokeArea.scriptableObject.buffs[0]))
                    {
                        target.healthComponent.body.RemoveBuff(MageChokeArea.scriptableObject.buffs[0]);
                        Vector3 toZone = chokeMainZone.transform.position - target.gameObject.transform.position;

                        target.healthComponent.TakeDamageForce(toZone.normalized * (Mathf.Min(toZone.magnitude, 20) * baseForce * mass * massForceBonusMult),true);
                    }
                }

                Util.PlaySound("Play_item_proc_novaonheal_spawn", target.gameObject);

                // The chain continues from the target just hit. Null or destroyed entries at the
                // front are discarded first, and an emptied list ends the chain.
                if (futureTargets.Count <= 0) return;
                while (!futureTargets[0])
                {
                    futureTargets.Remove(futureTargets[0]);
                    if (futureTargets.Count == 0) return;
                }

                //NEXT TARGET
                ChokeOrb newOrb = new ChokeOrb();
                newOrb.origin = target.transform.position;
                newOrb.target = futureTargets[0];
                futureTargets.Remove(futureTargets[0]);
                // The same list object is passed on, so every orb in a chain consumes entries from
                // one shared list.
                newOrb.futureTargets = futureTargets;
                newOrb.chokeMainZone = this.chokeMainZone;
                OrbManager.instance.AddOrb(newOrb);
            }
            else
            {
                if (futureTargets.Count <= 0) return;
                while (!futureTargets[0])
                {
                    futureTargets.Remove(futureTargets[0]);
                    if (futureTargets.Count == 0) return;
                }

                //NEXT TARGET
                ChokeOrb newOrb = new ChokeOrb();
                // When the target is gone, the next orb starts from this orb's own origin instead
                // of the missing target's position.
                newOrb.origin = this.origin;
                newOrb.target = futureTargets[0];
                futureTargets.Remove(futureTargets[0]);
                newOrb.futureTargets = futureTargets;
                newOrb.chokeMainZone = this.chokeMainZone;
                OrbManager.instance.AddOrb(newOrb);
            }
        }

        public List<HurtBox> futureTargets;

        public ChokeMainZone chokeMainZone;

        /// <summary>
        /// These static tuning values are shared by every ChokeOrb.
        /// </summary>
        public static float damageCoef = 1.5f;

        public static float baseForce = 1f;

        public static float massForceBonusMult = 2f;
    }
}
