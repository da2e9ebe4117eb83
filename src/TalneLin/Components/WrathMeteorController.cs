/*
 * On the host only, counts down a per-instance timer every physics step and, each time it runs
 * out, drops one sky-shard projectile near every player whose master currently has a body. The
 * drop point is a random terrain position around the player's feet, snapped to a nearby ground
 * node. A static instance field keeps a single active controller. projectileToFire is copied from
 * the plugin in Awake, so the plugin's field must be set before this component is added.
 */
using TalneLin.Core;
using RoR2;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Components
{
    public class WrathMeteorController : MonoBehaviour
    {
        public static GameObject projectileToFire;

        /// <summary>
        /// Starts at 10, so the first volley comes ten seconds after spawning.
        /// </summary>
        public float timer = 10;
        public static float timerMax = 10;

        public static WrathMeteorController instance;

        public void Awake()
        {
            if (instance)
            {
                // Only the older component is destroyed, not its GameObject.
                GameObject.DestroyImmediate(instance);
            }
            instance = this;
            projectileToFire = TalneLin.Core.SyneRelPlugin.skyShardProjectile;
        }

        public void FixedUpdate()
        {
            // Clients return here, so only the server counts down and fires.
            if (!NetworkServer.active)
            {
                return;
            }

            timer -= Time.fixedDeltaTime;
            if (timer <= 0f)
            {
                // Reset rather than decremented, so any overshoot is dropped: a timer at -0.01
                // becomes 10, not 9.99.
                timer = timerMax;

                foreach (var playerController in PlayerCharacterMasterController.instances)
                {
                    // Players that are dead or have no body are skipped for this volley.
                    if (playerController.master && playerController.master.GetBody())
                    {
                        Vector3 pos = playerController.master.GetBody().footPosition;
                        pos = PlasmaUtils.GetNearestNode(PlasmaUtils.RandomTerrainPositionInCylinder(pos, 7f, 20f), 50f, HullClassification.Human, false);


                        FireProjectileInfo fireProjectileInfo = new FireProjectileInfo
                        {   
                            crit = false,
                            owner = this.gameObject,
                            position = pos,                                       
                            projectilePrefab = projectileToFire,                       
                            rotation = Quaternion.Euler(0, UnityEngine.Random.RandomRange(0f, 360f), 0),
                            damage = 150f * Run.instance.teamlessDamageCoefficient
                        };

                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);

                    }



                }

            }

        }
    }
}
