// Stand-in for the game's projectiles (RoR2.Projectile): ProjectileManager fires a projectile prefab
// as a live copy set up from FireProjectileInfo (owner, team, damage, speed); ProjectileSimple flies
// it, falling when its rigidbody uses gravity, until it meets a collider present, where the impact
// behaviours run and it rests; the single-target impact that deals its damage to the hurt box met;
// the damage zone (ProjectileDotZone) with its overlap attack; and R2API's ContentAddition.AddProjectile.
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public class TeamFilter : NetworkBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }
}

namespace RoR2.Projectile
{
    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab, owner;
        public Vector3 position;
        public Quaternion rotation;
        public float damage, force, speedOverride;
        public bool crit, useSpeedOverride;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo? damageTypeOverride;
        public ProcChainMask procChainMask;
    }

    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        /// <summary>A live copy of the prefab at the position, owned by the owner and on its team, carrying the damage (and speed) given.</summary>
        public void FireProjectile(FireProjectileInfo info)
        {
            var projectile = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            var controller = projectile.GetComponent<ProjectileController>();
            controller.owner = info.owner;
            controller.procChainMask = info.procChainMask;
            var team = projectile.GetComponent<TeamFilter>();
            if (team) team.teamIndex = TeamComponent.GetObjectTeam(info.owner);
            var damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = info.damage;
                damage.force = info.force;
                damage.crit = info.crit;
                damage.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) damage.damageType = info.damageTypeOverride.Value;
            }
            var simple = projectile.GetComponent<ProjectileSimple>();
            if (simple && info.useSpeedOverride) simple.desiredForwardSpeed = info.speedOverride;
            NetworkServer.Spawn(projectile);
        }

        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit, DamageColorIndex damageColorIndex = DamageColorIndex.Default) =>
            FireProjectile(new FireProjectileInfo { projectilePrefab = prefab, position = position, rotation = rotation, owner = owner, damage = damage, force = force, crit = crit, damageColorIndex = damageColorIndex });
    }

    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact, estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public float procCoefficient = 1;
        public ProcChainMask procChainMask;
        public string startSound = "";
        public RoR2.Audio.LoopSoundDef flightSoundLoop;

        protected void Start()
        {
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
        }

        /// <summary>Moves by the step unless a surface or hurt box (not the owner's) is in the way: then it stops there and the impact behaviours run.</summary>
        internal bool Travel(Vector3 step)
        {
            if (step.sqrMagnitude <= 0) return false;
            var hits = Physics.SphereCastAll(transform.position, 0, step, step.magnitude, LayerIndex.world.mask | LayerIndex.entityPrecise.mask)
                .Where(h => !(Attacks.Entity(h.collider, out _) is HealthComponent entity && entity && entity.gameObject == owner)).OrderBy(h => h.distance).ToArray();
            if (hits.Length == 0)
            {
                transform.position += step;
                return false;
            }
            transform.position = hits[0].point;
            var impact = new ProjectileImpactInfo { collider = hits[0].collider, estimatedPointOfImpact = hits[0].point, estimatedImpactNormal = hits[0].normal };
            foreach (var behavior in GetComponents<IProjectileImpactBehavior>()) behavior.OnProjectileImpact(impact);
            return true;
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    /// <summary>Flies forward at its speed (falling when its rigidbody uses gravity) until it meets something, where it rests; it is destroyed after its lifetime.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed, lifetime = 5;
        float age;
        Vector3 velocity;
        bool resting;

        protected void Start() => velocity = transform.forward * desiredForwardSpeed;

        protected void FixedUpdate()
        {
            if ((age += Time.fixedDeltaTime) >= lifetime)
            {
                Destroy(gameObject);
                return;
            }
            if (resting) return;
            var body = gameObject.FindComponent<Rigidbody>();
            if (body && body.useGravity) velocity += Physics.gravity * Time.fixedDeltaTime;
            var controller = gameObject.FindComponent<ProjectileController>();
            if (controller) resting = controller.Travel(velocity * Time.fixedDeltaTime);
        }
    }

    /// <summary>The projectile's damage, from its owner and for its team, to the hurt box it meets; then the projectile ends.</summary>
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            var victim = Attacks.Entity(impactInfo.collider, out _);
            if (!victim) return;
            var controller = gameObject.FindComponent<ProjectileController>();
            var damage = gameObject.FindComponent<ProjectileDamage>();
            var team = gameObject.FindComponent<TeamFilter>();
            if (damage && FriendlyFireManager.ShouldDirectHitProceed(victim, team ? team.teamIndex : TeamIndex.None))
                Attacks.Land(victim, new DamageInfo
                {
                    attacker = controller ? controller.owner : null, inflictor = gameObject, damage = damage.damage, crit = damage.crit,
                    force = transform.forward * damage.force, procChainMask = controller ? controller.procChainMask : default, procCoefficient = controller ? controller.procCoefficient : 1,
                    damageType = damage.damageType, damageColorIndex = damage.damageColorIndex, position = impactInfo.estimatedPointOfImpact,
                });
            Destroy(gameObject);
        }
    }

    public class ProjectileExplosion : MonoBehaviour { }
    public class ProjectileFuse : MonoBehaviour { }

    /// <summary>A damage zone: its overlap attack carries the projectile's damage times the coefficient; subclasses fire and reset it.</summary>
    public class ProjectileDotZone : MonoBehaviour
    {
        public float damageCoefficient = 1, overlapProcCoefficient = 1, fireFrequency = 1, resetFrequency = 1, lifetime = -1;
        public Vector3 forceVector;
        public GameObject impactEffect;
        public string soundLoopStopString = "";
        public UnityEvent onEnd = new UnityEvent();
        public OverlapAttack attack;
        protected float totalStopwatch, resetStopwatch, fireStopwatch;

        protected void Start()
        {
            var controller = gameObject.FindComponent<ProjectileController>();
            var damage = gameObject.FindComponent<ProjectileDamage>();
            var team = gameObject.FindComponent<TeamFilter>();
            attack = new OverlapAttack
            {
                attacker = controller ? controller.owner : null, inflictor = gameObject, teamIndex = team ? team.teamIndex : TeamIndex.None,
                damage = damageCoefficient * (damage ? damage.damage : 0), isCrit = damage && damage.crit, procCoefficient = overlapProcCoefficient,
                forceVector = forceVector, hitEffectPrefab = impactEffect, damageType = damage ? damage.damageType : default,
                damageColorIndex = damage ? damage.damageColorIndex : default, procChainMask = controller ? controller.procChainMask : default,
                hitBoxGroup = GetComponent<HitBoxGroup>(),
            };
        }

        public void ResetOverlap() => attack.ResetIgnoredHealthComponents();
    }
}

namespace R2API
{
    public static partial class ContentAddition
    {
        public static bool AddProjectile(GameObject projectile) => ContentManager.Add(ContentManager.added.projectilePrefabs, projectile);
    }
}
