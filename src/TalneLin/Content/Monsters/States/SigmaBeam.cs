/*
 * Runs a timed three-beam attack. Each beam is a line effect plus a stream of thin bullets cast
 * along the up axis of one of Muzzle1 to Muzzle3. OnEnter scales the state's length and shot
 * interval by attack speed. FixedUpdate then advances one stopwatch for the beam window and
 * another for shot timing. StartEffects runs once, after laserStart, to find the muzzles and spawn
 * the effects, and both the laserEnd branch and OnExit tear the effects down. Only the authority
 * fires bullets, while the visuals update wherever the state runs.
 */
using UnityEngine;
using RoR2;
using RoR2.Audio;
using EntityStates;

namespace TalneLin.Content.Monsters.States
{
    public class SigmaBeam : BaseState
    {
        /// <summary>
        /// Each bullet deals this value times damageStat. With damageStat 12, each muzzle's shot
        /// deals 9.6.
        /// </summary>
        public static float damageCoefficient = 0.8f;
        public static float maxRange = 40f;
        public static float procCoefficient = 0.75f;
        public static float force = 80f;
        /// <summary>
        /// This is the radius of both the bullet and the sphere casts, so the drawn beam and the
        /// damage test against the same thickness.
        /// </summary>
        public static float width = 0.5f;
        /// <summary>
        /// The drawn beam is the hit distance times this value, so a hit 10 units away draws a beam
        /// 12.5 units long, a quarter past the contact point.
        /// </summary>
        public static float beamEffectDistanceMult = 1.25f;
        public static GameObject muzzleFlashEffect;
        public static GameObject hitEffectPrefab;

        public static GameObject laserEffect;
        public GameObject laserEffectInstance1;
        public GameObject laserEffectInstance2;
        public GameObject laserEffectInstance3;

        /// <summary>
        /// These are set in StartEffects and stay null until then. The firing block skips a null
        /// muzzle, so no bullet leaves it.
        /// </summary>
        public Transform muzzle1;
        public Transform muzzle2;
        public Transform muzzle3;

        public static string animationLayer = "Gesture";
        public static string animationState = "Speen";
        /// <summary>
        /// laserStart and laserEnd are seconds on stopwatch and, unlike duration, are not divided
        /// by attack speed. At attack speed 2, duration is 2.5, so the state ends before laserEnd
        /// and OnExit does the cleanup instead.
        /// </summary>
        public static float laserStart = .5f;
        public static float laserEnd = 4.5f;
        public static float baseDuration = 5f;
        /// <summary>
        /// duration and fireDuration are set in OnEnter from this body's attack speed.
        /// </summary>
        public float duration = 5f;
        /// <summary>
        /// At attack speed 1, this gives one shot per muzzle every 0.1 seconds.
        /// </summary>
        public static float baseFireDuration = 0.1f;
        public float fireDuration = 0.025f;

        public static LoopSoundDef loopSoundDef;
        public LoopSoundManager.SoundLoopPtr loopPtr;

        /// <summary>
        /// Set once so that StartEffects runs on a single tick. It also gates the per-tick firing
        /// and beam updates.
        /// </summary>
        public bool hasStarted = false;
        public float stopwatch = 0f;
        /// <summary>
        /// This runs from OnEnter. The authority keeps subtracting fireDuration from it even before
        /// the beam starts, so those early intervals pass without a shot.
        /// </summary>
        public float fireStopwatch = 0f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation(animationLayer, animationState);
            duration = baseDuration / attackSpeedStat;
            fireDuration = baseFireDuration / attackSpeedStat;
        }

        /// <summary>
        /// It returns early if the model, its ChildLocator or the laserEffect prefab is missing. In
        /// that case the muzzle fields stay null, so no bullets fire and only the loop sound plays.
        /// </summary>
        public void StartEffects()
        {
            if (loopSoundDef)
            {
                this.loopPtr = LoopSoundManager.PlaySoundLoopLocal(this.gameObject, loopSoundDef);
            }
            Transform modelTransform = GetModelTransform();

            if (!modelTransform)
            {
                return;
            }

            ChildLocator childLocator = modelTransform.GetComponent<ChildLocator>();

            if (!childLocator || !laserEffect)
            {
                return;
            }
            muzzle1 = childLocator.FindChild("Muzzle1");

            if (muzzle1)
            {
                if (muzzleFlashEffect)
                {
                    EffectManager.SimpleMuzzleFlash(muzzleFlashEffect, gameObject, "Muzzle1", false);
                }

                // The effect is spawned unparented and then moved onto the muzzle. FixedUpdate
                // copies the muzzle pose again each tick so the beam follows the animated model.
                laserEffectInstance1 = Instantiate(laserEffect, Vector3.zero, Quaternion.identity);
                laserEffectInstance1.transform.position = muzzle1.transform.position;
                laserEffectInstance1.transform.rotation = muzzle1.transform.rotation;
            }
            muzzle2 = childLocator.FindChild("Muzzle2");

            if (muzzle2)
            {
                if (muzzleFlashEffect)
                {
                    EffectManager.SimpleMuzzleFlash(muzzleFlashEffect, gameObject, "Muzzle2", false);
                }

                laserEffectInstance2 = Instantiate(laserEffect, Vector3.zero, Quaternion.identity);
                laserEffectInstance2.transform.position = muzzle2.transform.position;
                laserEffectInstance2.transform.rotation = muzzle2.transform.rotation;
            }
            muzzle3 = childLocator.FindChild("Muzzle3");

            if (muzzle3)
            {
                if (muzzleFlashEffect)
                {
                    EffectManager.SimpleMuzzleFlash(muzzleFlashEffect, gameObject, "Muzzle3", false);
                }

                laserEffectInstance3 = Instantiate(laserEffect, Vector3.zero, Quaternion.identity);
                laserEffectInstance3.transform.position = muzzle3.transform.position;
                laserEffectInstance3.transform.rotation = muzzle3.transform.rotation;
            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            bool fired = false;
            stopwatch += Time.fixedDeltaTime;
            fireStopwatch += Time.fixedDeltaTime;

            // Only one branch runs per tick. Past duration nothing else runs, and StartEffects
            // happens on the first tick past laserStart.
            if (stopwatch > duration)
            {
                outer.SetNextStateToMain();
            }
            else if (!hasStarted && stopwatch > laserStart)
            {
                hasStarted = true;
                StartEffects();
            }
            else if (stopwatch > laserEnd)
            {
                // Past laserEnd the beams are removed, but the state continues until duration,
                // which is the last half second at attack speed 1. This branch repeats every tick,
                // and the existence checks skip instances that are already destroyed.
                if (laserEffectInstance1)
                {
                    EntityState.Destroy(laserEffectInstance1);
                }

                if (laserEffectInstance2)
                {
                    EntityState.Destroy(laserEffectInstance2);
                }

                if (laserEffectInstance3)
                {
                    EntityState.Destroy(laserEffectInstance3);
                }

                LoopSoundManager.StopSoundLoopLocal(loopPtr);
            }

            // Subtracting instead of zeroing keeps the leftover time, but at most one shot per
            // muzzle fires per tick. An interval shorter than a tick therefore cannot raise the
            // rate above one shot per tick.
            if (isAuthority && fireStopwatch > fireDuration)
            {
                fireStopwatch -= fireDuration;
                fired = true;
            }

            // This also runs on the tick in which StartEffects ran, so the first shot goes out
            // immediately.
            if (hasStarted && stopwatch <= laserEnd)
            {
                if (muzzle1)
                {
                    Ray laserRay1 = new Ray(muzzle1.position, muzzle1.up);

                    if (fired)
                    {
                        FireBullet(muzzle1, laserRay1, "Muzzle1");
                    }

                    if (laserEffectInstance1)
                    {
                        laserEffectInstance1.transform.position = muzzle1.transform.position;
                        laserEffectInstance1.transform.rotation = muzzle1.transform.rotation;

                        LineRenderer laserLineComponent = laserEffectInstance1.transform.GetComponent<LineRenderer>();
                        // The far line point is recomputed every tick from the sphere cast, so the
                        // drawn beam shortens when something is in the way.
                        laserLineComponent.SetPosition(1, GetBeamLength(laserRay1));
                    }
                }

                if (muzzle2)
                {
                    Ray laserRay2 = new Ray(muzzle2.position, muzzle2.up);

                    if (fired)
                    {
                        FireBullet(muzzle2, laserRay2, "Muzzle2");
                    }

                    if (laserEffectInstance2)
                    {
                        laserEffectInstance2.transform.position = muzzle2.transform.position;
                        laserEffectInstance2.transform.rotation = muzzle2.transform.rotation;

                        LineRenderer laserLineComponent = laserEffectInstance2.transform.GetComponent<LineRenderer>();
                        laserLineComponent.SetPosition(1, GetBeamLength(laserRay2));
                    }
                }

                if (muzzle3)
                {
                    Ray laserRay3 = new Ray(muzzle3.position, muzzle3.up);

                    if (fired)
                    {
                        FireBullet(muzzle3, laserRay3, "Muzzle3");
                    }

                    if (laserEffectInstance3)
                    {
                        laserEffectInstance3.transform.position = muzzle3.transform.position;
                        laserEffectInstance3.transform.rotation = muzzle3.transform.rotation;

                        LineRenderer laserLineComponent = laserEffectInstance3.transform.GetComponent<LineRenderer>();
                        laserLineComponent.SetPosition(1, GetBeamLength(laserRay3));
                    }
                }
            }

        }
        /// <summary>
        /// Fires a single bullet with zero spread along the ray, using width as its radius and
        /// maxRange as its reach. Crit is rolled separately on each call, so each muzzle's shot can
        /// crit on its own.
        /// </summary>
        public void FireBullet(Transform muzzle, Ray laserRay, string targetMuzzle)
        {
            if (isAuthority)
            {
                BulletAttack bulletAttack = new BulletAttack();
                bulletAttack.owner = base.gameObject;
                bulletAttack.weapon = base.gameObject;
                bulletAttack.origin = laserRay.origin;
                bulletAttack.aimVector = laserRay.direction;
                bulletAttack.minSpread = 0;
                bulletAttack.maxSpread = 0;
                bulletAttack.bulletCount = 1;
                bulletAttack.damage = SigmaBeam.damageCoefficient * this.damageStat;
                bulletAttack.procCoefficient = SigmaBeam.procCoefficient;
                bulletAttack.force = SigmaBeam.force;
                bulletAttack.muzzleName = targetMuzzle;
                bulletAttack.hitEffectPrefab = hitEffectPrefab;
                bulletAttack.isCrit = Util.CheckRoll(this.critStat, base.characterBody.master);
                bulletAttack.HitEffectNormal = false;
                bulletAttack.radius = width;
                bulletAttack.maxDistance = maxRange;
                // Called after every field is set, so any change it makes overrides the values
                // above.
                ModifyBullet(bulletAttack);
                bulletAttack.Fire();
            }
        }

        public void ModifyBullet(BulletAttack bulletAttack)
        {

        }

        /// <summary>
        /// Returns a local offset, not a world point: (0, 40, 0) on a miss, or (0, hit distance
        /// times beamEffectDistanceMult, 0) on a hit.
        /// </summary>
        public Vector3 GetBeamLength(Ray ray)
        {
            Vector3 result = new Vector3(0f, SigmaBeam.maxRange, 0f);
            if (Physics.SphereCast(ray.origin, width, ray.direction, out RaycastHit raycastHit, maxRange, LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
            {
                result.y = raycastHit.distance * beamEffectDistanceMult;
            }
            return result;
        }

        /// <summary>
        /// World-space counterpart of GetBeamLength. It returns the contact point on a hit,
        /// otherwise the point maxRange along the ray.
        /// </summary>
        public Vector3 GetBeamEndPoint(Ray ray)
        {
            Vector3 result = ray.GetPoint(maxRange);
            if (Physics.SphereCast(ray.origin, width, ray.direction, out RaycastHit raycastHit, maxRange, LayerIndex.world.mask | LayerIndex.entityPrecise.mask))
            {
                result = raycastHit.point;
            }
            return result;
        }
        /// <summary>
        /// Stops the loop and destroys any remaining beams, which covers exits that happen before
        /// laserEnd.
        /// </summary>
        public override void OnExit()
        {
            LoopSoundManager.StopSoundLoopLocal(this.loopPtr);
            base.PlayAnimation(animationLayer, "None");
            base.OnExit();
            if (laserEffectInstance1)
            {
                EntityState.Destroy(laserEffectInstance1);
            }

            if (laserEffectInstance2)
            {
                EntityState.Destroy(laserEffectInstance2);
            }

            if (laserEffectInstance3)
            {
                EntityState.Destroy(laserEffectInstance3);
            }
        }
    }
}
