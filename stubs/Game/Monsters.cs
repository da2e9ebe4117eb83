// Stand-in for the game's monster parts: death (CharacterDeathBehavior putting the body's machine in
// its death state, GenericCharacterDeath), contact damage through a hit box group, the damage trail's
// points and the fire trail it comes from, item display rule sets and the equipment displays they
// give, the game's elite equipment, sound locators and overlays on bodies, and the game's pot body
// model (its hurt box) that the plug-in reshapes.
using System;
using System.Linq;
using EntityStates;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    /// <summary>On death the body's machine enters the death state at once.</summary>
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));

        public void OnDeath()
        {
            if (deathStateMachine) deathStateMachine.SetState(EntityStateCatalog.InstantiateState(deathState.stateType));
            else Destroy(gameObject);
        }
    }

    /// <summary>Every interval, hits what the hit box group overlaps for damage per second times the interval, with a push along the body's facing.</summary>
    public class ContactDamage : MonoBehaviour
    {
        public float damageInterval = 0.25f, damagePerSecondCoefficient = 1, pushForcePerSecond;
        public DamageType damageType;
        public bool doBlastAttackInstead;
        public HitBoxGroup hitBoxGroup;
        float timer;

        protected void FixedUpdate()
        {
            var body = GetComponent<CharacterBody>();
            if (!NetworkServer.active || !body || !body.healthComponent.alive || (timer -= Time.fixedDeltaTime) > 0) return;
            timer += damageInterval;
            new OverlapAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = body.teamIndex, damage = body.damage * damagePerSecondCoefficient * damageInterval,
                damageType = damageType, forceVector = transform.forward * (pushForcePerSecond * damageInterval), hitBoxGroup = hitBoxGroup,
            }.Fire();
        }
    }

    public class DamageTrail : MonoBehaviour
    {
        public struct TrailPoint
        {
            public Vector3 position;
            public float localStartTime, localEndTime;
            public Transform segmentTransform;
        }

        public GameObject segmentPrefab;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        [Serializable]
        public struct KeyAssetRuleGroup
        {
            public UnityEngine.Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = Array.Empty<KeyAssetRuleGroup>();
        public DisplayRuleGroup FindDisplayRuleGroup(UnityEngine.Object keyAsset) => Array.Find(keyAssetRuleGroups, g => g.keyAsset == keyAsset).displayRuleGroup;
    }

    [Serializable]
    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public partial class CharacterBody
    {
        [Flags] public enum BodyFlags : uint { None = 0, ImmuneToGoo = 1 }
        public BodyFlags bodyFlags;
    }

    public partial class CharacterModel
    {
        public ItemDisplayRuleSet itemDisplayRuleSet;
        [NonSerialized] EquipmentIndex shownEquipment = EquipmentIndex.None;

        // Shows what the rule set gives the body's equipment: each parented prefab under the model's named child, placed by the rule.
        protected void LateUpdate()
        {
            var equipment = body && body.inventory ? body.inventory.currentEquipmentIndex : EquipmentIndex.None;
            if (equipment == shownEquipment || !itemDisplayRuleSet) return;
            foreach (var display in parentedPrefabDisplays.FindAll(d => d.equipmentIndex == shownEquipment && shownEquipment != EquipmentIndex.None))
            {
                Destroy(display.instance);
                parentedPrefabDisplays.Remove(display);
            }
            shownEquipment = equipment;
            var def = EquipmentCatalog.GetEquipmentDef(equipment);
            foreach (var rule in def ? itemDisplayRuleSet.FindDisplayRuleGroup(def).rules ?? Array.Empty<ItemDisplayRule>() : Array.Empty<ItemDisplayRule>())
            {
                var parent = GetComponent<ChildLocator>()?.FindChild(rule.childName);
                if (rule.ruleType != ItemDisplayRuleType.ParentedPrefab || !parent || !rule.followerPrefab) continue;
                var instance = Instantiate(rule.followerPrefab, parent);
                instance.transform.localPosition = rule.localPos;
                instance.transform.localEulerAngles = rule.localAngles;
                instance.transform.localScale = rule.localScale;
                parentedPrefabDisplays.Add(new ParentedPrefabDisplay { equipmentIndex = equipment, instance = instance });
            }
        }
    }

    public class SfxLocator : MonoBehaviour
    {
        public string aliveLoopStart, aliveLoopStop, barkSound;
    }

    public class SetStateOnHurt : MonoBehaviour { }
    public class DestroyOnUnseen : MonoBehaviour { }

    public class TemporaryOverlay : MonoBehaviour
    {
        public Material originalMaterial;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        public float duration;
        public CharacterModel inspectorCharacterModel;
    }

    public static partial class RoR2Content
    {
        // The elites' equipment, by the keys the plug-in loads them with (legacy paths, or addresses for the newer ones).
        internal static EquipmentDef[] eliteEquipment => new[] { "EquipmentDefs/AffixRed", "EquipmentDefs/AffixWhite", "EquipmentDefs/AffixBlue",
            "EquipmentDefs/AffixPoison", "EquipmentDefs/AffixHaunted", "463f8f6917dd8af40860b023a520f051", "118960de11f213c45806f7f0d2aef4d6" }
            .Select(PlaceholderAssets.Get<EquipmentDef>).ToArray();
    }

    internal static partial class GameCharacters
    {
        // Bodies die through their "Body" machine, and carry their sounds and camera pivot.
        static partial void BuildDeathAndSounds(GameObject body)
        {
            body.AddComponent<CharacterDeathBehavior>().deathStateMachine = EntityStateMachine.FindByCustomName(body, "Body");
            body.AddComponent<SfxLocator>();
            new GameObject("CameraPivot", false).transform.SetParent(body.transform, false);
        }

        // The fire trail's segment, and the pot body's model whose "Hurtbox" is a hurt box capsule; its other parts are blank.
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterMonsterParts()
        {
            PlaceholderAssets.Build("prefabs/FireTrail", () =>
            {
                var trail = new GameObject("FireTrail", false) { placeholder = true };
                trail.AddComponent<DamageTrail>().segmentPrefab = new GameObject("FireTrailSegment", false) { placeholder = true };
                return trail;
            });
            PlaceholderAssets.Build("prefabs/characterbodies/PotMobile2Body", () =>
            {
                var body = new GameObject("PotMobile2Body", false) { placeholder = true };
                var box = body.transform.Find("Model Base/mdlPotMobile/Hurtbox").gameObject;
                box.layer = LayerIndex.entityPrecise.intVal;
                box.AddComponent<CapsuleCollider>();
                return body;
            });
        }
    }

    /// <summary>The body's default death: the model is kept for the state's use, and the body is removed at once unless the state keeps it.</summary>
    public class GenericCharacterDeath : BaseState
    {
        public Transform cachedModelTransform { get; private set; }
        public virtual bool shouldAutoDestroy => true;

        public override void OnEnter()
        {
            base.OnEnter();
            cachedModelTransform = GetModelTransform();
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            if (shouldAutoDestroy && NetworkServer.active) DestroyBodyAsapServer();
        }

        public void DestroyBodyAsapServer() => Destroy(gameObject);
        public void DestroyModel()
        {
            if (cachedModelTransform) Destroy(cachedModelTransform.gameObject);
            cachedModelTransform = null;
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }
}

namespace EntityStates.Destructible
{
    // The game's exploding pot: the charge before it bursts and the effects it shows.
    public class ExplosivePotDeath : BaseState
    {
        public static float chargeDuration = 1f;
        public static GameObject chargePrefab, explosionEffectPrefab;
    }
}
