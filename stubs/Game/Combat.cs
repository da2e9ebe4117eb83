// Stand-in for the game's combat parts: hurt boxes and their groups, the model a body carries
// (ModelLocator, ChildLocator, CharacterModel displays), the collision layers, and the attacks and
// searches that find the hurt boxes present: BulletAttack, BlastAttack, OverlapAttack (hit boxes),
// SphereSearch and BullseyeSearch; also the aim helpers of Util.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public partial class HurtBox
    {
        static readonly List<HurtBox> bullseyes = new List<HurtBox>();
        public static readonly ReadOnlyCollection<HurtBox> readOnlyBullseyesList = bullseyes.AsReadOnly();
        public bool isSniperTarget;
        public TeamIndex teamIndex => healthComponent && healthComponent.body ? healthComponent.body.teamIndex : TeamIndex.None;
        protected void OnEnable() { if (isBullseye) bullseyes.Add(this); }
        protected void OnDisable() => bullseyes.Remove(this);
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes = Array.Empty<HurtBox>();

        // Indexes the hurt boxes under the group, as the game does when the prefab is edited.
        public void OnValidate() => hurtBoxes = GetComponentsInChildren<HurtBox>(true);
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();
        public Transform FindChild(string childName) => transformPairs.FirstOrDefault(p => p.name == childName).transform;
    }

    public partial class CharacterModel
    {
        public struct ParentedPrefabDisplay
        {
            public ItemIndex itemIndex;
            public EquipmentIndex equipmentIndex;
            public GameObject instance;
        }

        public readonly List<ParentedPrefabDisplay> parentedPrefabDisplays = new List<ParentedPrefabDisplay>();
    }

    public partial class CharacterBody
    {
        public ModelLocator modelLocator => gameObject.FindComponent<ModelLocator>();
        public bool RollCrit() => Util.CheckRoll(crit, master);
    }

    internal static partial class GameCharacters
    {
        // A model (its other parts blank) holding one bullseye hurt box (a capsule on the EntityPrecise layer) in its hurt box
        // group; the body gets its own capsule collider and the equipment slot it uses equipment through.
        static partial void BuildModel(GameObject body, Info info)
        {
            var modelBase = new GameObject("ModelBase", false).transform;
            modelBase.SetParent(body.transform, false);
            var model = new GameObject("mdl" + info.name.Replace("Body", ""), false) { placeholder = true };
            model.transform.SetParent(modelBase, false);
            model.AddComponent<CharacterModel>().body = body.FindComponent<CharacterBody>();
            // The model's named children are blank parts of the game's model.
            model.AddComponent<ChildLocator>().transformPairs = info.modelChildren.Select(name =>
            {
                var child = new GameObject(name, false) { placeholder = true };
                child.transform.SetParent(model.transform, false);
                return new ChildLocator.NameTransformPair { name = name, transform = child.transform };
            }).ToArray();
            var box = new GameObject("HurtBox", false) { layer = LayerIndex.entityPrecise.intVal };
            box.transform.SetParent(model.transform, false);
            box.AddComponent<CapsuleCollider>();
            var hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = body.FindComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            model.AddComponent<HurtBoxGroup>().OnValidate();
            var locator = body.AddComponent<ModelLocator>();
            locator.modelTransform = model.transform;
            locator.modelBaseTransform = modelBase;
            body.AddComponent<CapsuleCollider>();
            body.AddComponent<EquipmentSlot>();
        }
    }

    public struct LayerIndex
    {
        public int intVal;
        public LayerMask mask => intVal >= 0 ? 1 << intVal : 0;
        public static readonly LayerIndex world = new LayerIndex { intVal = LayerMask.NameToLayer("World") };
        public static readonly LayerIndex entityPrecise = new LayerIndex { intVal = LayerMask.NameToLayer("EntityPrecise") };
    }

    public static partial class Util
    {
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward.sqrMagnitude > 1e-10f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        /// <summary>Turns the aim by a random angle between min and max spread, in a random direction, scaled per axis, plus the bonus yaw and pitch.</summary>
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            float angle = UnityEngine.Random.Range(minSpread, maxSpread), roll = UnityEngine.Random.Range(0f, 2 * Mathf.PI);
            float yaw = Mathf.Cos(roll) * angle * spreadYawScale + bonusYaw, pitch = Mathf.Sin(roll) * angle * spreadPitchScale + bonusPitch;
            return QuaternionSafeLookRotation(aimDirection) * Quaternion.Euler(-pitch, yaw, 0) * Vector3.forward;
        }
    }

    public enum AttackerFiltering { Default, NeverHitSelf }

    // How the game's attacks land a hit: damage, then the on-hit and hit-all events.
    internal static class Attacks
    {
        internal static void Land(HealthComponent victim, DamageInfo info)
        {
            victim.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
            GlobalEventManager.instance.OnHitAll(info, victim.gameObject);
        }

        internal static HealthComponent Entity(Collider collider, out HurtBox hurtBox)
        {
            hurtBox = collider.gameObject.FindComponent<HurtBox>();
            return hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent : null;
        }
    }

    /// <summary>Bullets along the aim: each hits the surfaces and hurt boxes on its way, nearest first, until one in the stopper mask stops it.</summary>
    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public struct BulletHit
        {
            public Vector3 direction, point, surfaceNormal;
            public float distance;
            public Collider collider;
            public HurtBox hitHurtBox;
        }

        public delegate bool HitCallback(BulletAttack bulletAttack, ref BulletHit hitInfo);
        public delegate void ModifyOutgoingDamageCallback(BulletAttack bulletAttack, ref BulletHit hitInfo, DamageInfo damageInfo);

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage, force, radius, procCoefficient = 1, maxDistance = 200;
        public uint bulletCount = 1;
        public bool isCrit, smartCollision, sniper, HitEffectNormal = true;
        public string muzzleName = "";
        public FalloffModel falloffModel = FalloffModel.DefaultBullet;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public LayerMask hitMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask, stopperMask = LayerIndex.world.mask | LayerIndex.entityPrecise.mask;
        public static readonly HitCallback defaultHitCallback = DefaultHitCallback;
        public HitCallback hitCallback = defaultHitCallback;
        public ModifyOutgoingDamageCallback modifyOutgoingDamageCallback;

        // Stand-in falloff: full damage up to 25 m, then down to half at 50 m and beyond.
        public float CalcFalloffFactor(float distance) => falloffModel == FalloffModel.DefaultBullet ? 1f - 0.5f * Mathf.Clamp01((distance - 25f) / 25f) : 1f;

        public void Fire()
        {
            for (int i = 0; i < bulletCount; i++) FireSingle(Util.ApplySpread(aimVector, minSpread, maxSpread, 1f, 1f).normalized);
        }

        void FireSingle(Vector3 direction)
        {
            var end = origin + direction * maxDistance;
            var struck = new HashSet<HealthComponent>();
            foreach (var found in Physics.SphereCastAll(origin, radius, direction, maxDistance, hitMask).OrderBy(h => h.distance))
            {
                var entity = Attacks.Entity(found.collider, out var hurtBox);
                // The shooter's own hurt boxes are passed through, and each entity is hit once.
                if (entity && (entity.gameObject == owner || !struck.Add(entity))) continue;
                var hit = new BulletHit { direction = direction, point = found.point, surfaceNormal = found.normal, distance = found.distance, collider = found.collider, hitHurtBox = entity ? hurtBox : null };
                if (!hitCallback(this, ref hit)) continue;
                end = hit.point;
                break;
            }
            // The tracer always starts at origin because muzzleName is never read in this stub;
            // the game starts the tracer at the muzzle of that name on the weapon's model.
            if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = end, start = origin }, true);
        }

        /// <summary>Shows the hit effect and damages a hurt box the owner's team may hit; true when the surface hit stops the bullet.</summary>
        static bool DefaultHitCallback(BulletAttack attack, ref BulletHit hitInfo)
        {
            if (attack.hitEffectPrefab) EffectManager.SimpleImpactEffect(attack.hitEffectPrefab, hitInfo.point, attack.HitEffectNormal ? hitInfo.surfaceNormal : -hitInfo.direction, true);
            var victim = hitInfo.hitHurtBox ? hitInfo.hitHurtBox.healthComponent : null;
            if (victim && FriendlyFireManager.ShouldDirectHitProceed(victim, TeamComponent.GetObjectTeam(attack.owner)))
            {
                var info = new DamageInfo
                {
                    attacker = attack.owner, inflictor = attack.weapon, damage = attack.damage * attack.CalcFalloffFactor(hitInfo.distance), crit = attack.isCrit,
                    force = hitInfo.direction * attack.force, procChainMask = attack.procChainMask, procCoefficient = attack.procCoefficient,
                    damageType = attack.damageType, damageColorIndex = attack.damageColorIndex, position = hitInfo.point,
                };
                attack.modifyOutgoingDamageCallback?.Invoke(attack, ref hitInfo, info);
                Attacks.Land(victim, info);
            }
            return (attack.stopperMask & 1 << hitInfo.collider.gameObject.layer) != 0;
        }
    }

    /// <summary>A blast: every entity with a hurt box in the radius is hit once, at its nearest hurt box, with damage and force falling off with the distance.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker, inflictor;
        public TeamIndex teamIndex;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1;
        public bool crit;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public AttackerFiltering attackerFiltering;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;

        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (Vector3 point, float distance)>();
            foreach (var collider in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                var entity = Attacks.Entity(collider, out _);
                if (!entity) continue;
                var point = collider.Closest(position).Value;
                float distance = (point - position).magnitude;
                if (!nearest.TryGetValue(entity, out var best) || distance < best.distance) nearest[entity] = (point, distance);
            }
            var result = new Result();
            foreach (var pair in nearest)
            {
                var victim = pair.Key;
                // Friendly fire decides the attacker's own team, the attacker included unless it never hits itself.
                if (victim.gameObject == attacker && attackerFiltering == AttackerFiltering.NeverHitSelf || !FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex)) continue;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(pair.Value.distance / radius) : 1f;
                Attacks.Land(victim, new DamageInfo
                {
                    attacker = attacker, inflictor = inflictor, damage = baseDamage * falloff, crit = crit, procCoefficient = procCoefficient,
                    force = (pair.Value.point - position).normalized * (baseForce * falloff) + bonusForce, position = pair.Value.point,
                    damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                });
                result.hitCount++;
            }
            return result;
        }
    }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName = "";
        public HitBox[] hitBoxes = Array.Empty<HitBox>();
    }

    /// <summary>Hits what the hit boxes overlap (each a box the size of its transform's scale); each entity once until the ignore list is reset.</summary>
    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage, procCoefficient = 1;
        public bool isCrit;
        public Vector3 forceVector;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public ProcChainMask procChainMask;
        public HitBoxGroup hitBoxGroup;
        readonly HashSet<HealthComponent> ignored = new HashSet<HealthComponent>();

        public void ResetIgnoredHealthComponents() => ignored.Clear();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            bool hitAny = false;
            foreach (var box in hitBoxGroup ? hitBoxGroup.hitBoxes : Array.Empty<HitBox>())
            {
                if (!box || !box.gameObject.activeInHierarchy) continue;
                var t = box.transform;
                foreach (var collider in Physics.OverlapBox(t.position, t.lossyScale * 0.5f, t.rotation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal))
                {
                    var victim = Attacks.Entity(collider, out var hurtBox);
                    if (!victim || victim.gameObject == attacker || ignored.Contains(victim) || !FriendlyFireManager.ShouldSplashHitProceed(victim, teamIndex)) continue;
                    ignored.Add(victim);
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, hurtBox.transform.position, -forceVector, true);
                    Attacks.Land(victim, new DamageInfo
                    {
                        attacker = attacker, inflictor = inflictor, damage = damage, crit = isCrit, procCoefficient = procCoefficient, force = forceVector,
                        position = hurtBox.transform.position, damageType = damageType, damageColorIndex = damageColorIndex, procChainMask = procChainMask,
                    });
                    hitResults?.Add(hurtBox);
                    hitAny = true;
                }
            }
            return hitAny;
        }
    }

    /// <summary>The hurt boxes whose colliders lie within a sphere, filtered and ordered step by step.</summary>
    public class SphereSearch
    {
        readonly List<(HurtBox hurtBox, float distance)> candidates = new List<(HurtBox, float)>();
        public Vector3 origin;
        public float radius;
        public LayerMask mask;

        public SphereSearch RefreshCandidates()
        {
            candidates.Clear();
            foreach (var collider in Physics.OverlapSphere(origin, radius, mask))
            {
                var hurtBox = collider.gameObject.FindComponent<HurtBox>();
                if (hurtBox) candidates.Add((hurtBox, (collider.Closest(origin).Value - origin).magnitude));
            }
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates.RemoveAll(c => !teamMask.HasTeam(c.hurtBox.teamIndex));
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(c => c.hurtBox.healthComponent && !seen.Add(c.hurtBox.healthComponent));
            return this;
        }

        public SphereSearch OrderCandidatesByDistance()
        {
            candidates.Sort((a, b) => a.distance.CompareTo(b.distance));
            return this;
        }

        public SphereSearch GetHurtBoxes(List<HurtBox> dest)
        {
            dest.AddRange(candidates.Select(c => c.hurtBox));
            return this;
        }

        public SphereSearch ClearCandidates()
        {
            candidates.Clear();
            return this;
        }
    }

    /// <summary>The bullseye hurt boxes of the chosen teams within a distance and an angle of a direction, in sight if asked, sorted.</summary>
    public class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        List<(HurtBox hurtBox, float distance, float angle)> candidates = new List<(HurtBox, float, float)>();
        public Vector3 searchOrigin, searchDirection;
        public float maxDistanceFilter = float.PositiveInfinity, maxAngleFilter = 180f;
        public TeamMask teamMaskFilter = TeamMask.all;
        public bool filterByLoS = true;
        public SortMode sortMode = SortMode.Distance;

        public void RefreshCandidates()
        {
            candidates = HurtBox.readOnlyBullseyesList.Where(h => h && teamMaskFilter.HasTeam(h.teamIndex)).Select(h =>
            {
                var offset = h.transform.position - searchOrigin;
                return (h, offset.magnitude, Vector3.Angle(searchDirection, offset));
            }).Where(c => c.Item2 <= maxDistanceFilter && c.Item3 <= maxAngleFilter
                && !(filterByLoS && Physics.Raycast(searchOrigin, c.h.transform.position - searchOrigin, out _, c.Item2, LayerIndex.world.mask))).ToList();
            // Distance and angle together: the distance weighed up to double as the target lies further off the aim.
            Func<(HurtBox, float distance, float angle), float> key = sortMode switch
            {
                SortMode.Distance => c => c.distance,
                SortMode.Angle => c => c.angle,
                SortMode.DistanceAndAngle => c => c.distance * (2f - Mathf.Cos(c.angle * Mathf.Deg2Rad)),
                _ => null,
            };
            if (key != null) candidates = candidates.OrderBy(key).ToList();
        }

        public void FilterOutGameObject(GameObject gameObject) =>
            candidates.RemoveAll(c => c.hurtBox.healthComponent && c.hurtBox.healthComponent.gameObject == gameObject);

        public IEnumerable<HurtBox> GetResults() => candidates.Select(c => c.hurtBox).ToArray();
    }
}
