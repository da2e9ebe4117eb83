/*
 * When a projectile hits something, finds the choke zone owned by the projectile's owner and tags
 * the bodies inside a sphere around the impact point. Each tagged health component is added to
 * that zone's forceTargets and gets the skill's second buff for 10 seconds. If the owner has no
 * zone, nothing is tagged.
 */
using TalneLin.Components;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

public class ChokeProjectileImpactExplosionTagger : MonoBehaviour, IProjectileImpactBehavior
{
    public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
    {
        ProjectileController PC = GetComponent<ProjectileController>();
        ChokeMainZone zoneInstance = null;
        // Uses the first zone in the static instance list whose attacker is this projectile's
        // owner. Zones with no attacker body are skipped.
        foreach (var zone in ChokeMainZone.instances)
        {
            if (zone.attackerBody &&
                zone.attackerBody.gameObject == PC.owner)
            {
                zoneInstance = zone;
                break;
            }
        }
        if (!zoneInstance) return;

        // The sphere uses radius (6 by default) around the projectile's position at impact. It
        // searches the precise entity layer, so colliders carrying hurtboxes are found.
        Collider[] colliders = Physics.OverlapSphere(gameObject.transform.position, radius, LayerIndex.entityPrecise.mask);
        for (int i = 0; i < colliders.Length; i++)
        {
            HurtBox hurtBox = colliders[i].GetComponent<HurtBox>();
            if (!hurtBox) continue;
            
            HealthComponent healthComponent = hurtBox.healthComponent;
            if (healthComponent)
            {
                if (PC.owner &&
                    healthComponent.gameObject == PC.owner)
                {
                    //target owner
                    zoneInstance.forceTargets.Add(healthComponent);
                    healthComponent.body.AddTimedBuff(TalneLin.Content.Skills.MageChokeArea.scriptableObject.buffs[1], 10);
                }
                else
                {
                    // The owner is tagged without any check above. Every other body is tagged only
                    // where the splash friendly-fire check allows it for the projectile's team.
                    if (FriendlyFireManager.ShouldSplashHitProceed(healthComponent, PC.teamFilter.teamIndex))
                    {
                        zoneInstance.forceTargets.Add(healthComponent);
                        healthComponent.body.AddTimedBuff(TalneLin.Content.Skills.MageChokeArea.scriptableObject.buffs[1], 10);
                    }
                }
            }
        }
    }
    public float radius = 6f;
}
