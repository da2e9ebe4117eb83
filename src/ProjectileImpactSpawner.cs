/*
 * On impact, the server fires a second projectile from prefab at this projectile's position. The
 * new projectile carries over this one's owner, damage, force, crit and damage colour.
 */
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(ProjectileController))]
public class ProjectileImpactSpawner : MonoBehaviour, IProjectileImpactBehavior
{
    public GameObject prefab;

    public bool useRotation;

    public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        // The rotation is identity unless useRotation is set, in which case the new projectile
        // copies this projectile's facing.
        Quaternion rotation = Quaternion.identity;
        if (useRotation)
        {
            rotation = base.transform.rotation;
        }

        ProjectileController pC = GetComponent<ProjectileController>();
        ProjectileDamage dmg = GetComponent<ProjectileDamage>();

        // Nothing is spawned if either the controller or the damage component is missing.
        if (dmg && pC)
            ProjectileManager.instance.FireProjectile(this.prefab, base.transform.position, rotation, pC.owner, dmg.damage, dmg.force, dmg.crit, dmg.damageColorIndex);
    }
}
