/*
 * Orb that flies to a hurtbox and, on arrival, removes the choke skill's contextual override from
 * that body's secondary skill. It then gives the secondary one extra stock.
 */
using TalneLin.Content.Skills;
using RoR2;
using RoR2.Orbs;
using UnityEngine;

namespace TalneLin.Misc
{
    public class ChokeReturnOrb : Orb
    {
        public override void Begin()
        {
            EffectData effectData = new EffectData
            {
                scale = 1f,
                origin = origin,
                start = origin,
                rotation = Util.QuaternionSafeLookRotation(target.transform.position - origin),
                genericFloat = base.duration
            };
            effectData.SetHurtBoxReference(target);
            // Spawns the skill's fifth effect. The effect's travel time is whatever duration was
            // assigned before Begin runs.
            EffectManager.SpawnEffect(MageChokeArea.scriptableObject.Effects[4], effectData, true);
            base.Begin();
        }
        public override void OnArrival()
        {
            base.OnArrival();

            if (target && target.healthComponent && target.healthComponent.body.skillLocator)
            {
                GenericSkill genSkill = target.healthComponent.body.skillLocator.secondary;
                if (genSkill)
                {
                    // The override is removed at contextual priority, with the secondary slot as
                    // its source. The extra stock is then added to the restored secondary skill.
                    genSkill.UnsetSkillOverride(target.healthComponent.body.skillLocator.secondary, MageChokeArea.scriptableObject.MiscSkillDefs[0], GenericSkill.SkillOverridePriority.Contextual);
                    target.healthComponent.body.skillLocator.secondary.AddOneStock();
                }
            }
        }
    }
}
