// Stand-in for the game's interactables and their pickups: an interactor using a purchase
// interaction (hookable interactability, purchase event), chance shrines, drop tables, shop terminals,
// availability indicators, display parts, the objective panel's sources, expansion requirements,
// the network state machine, the string builder helpers and the lunar golem shell's effect values.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RoR2
{
    public enum Interactability { Disabled, Available }

    public enum CostTypeIndex { None }

    public class Interactor : MonoBehaviour
    {
        /// <summary>Uses the object's purchase interaction if it is available to this interactor.</summary>
        public void AttemptInteraction(GameObject interactableObject)
        {
            var purchase = interactableObject.GetComponent<PurchaseInteraction>();
            if (purchase && purchase.GetInteractability(this) == Interactability.Available) purchase.OnInteractionBegin(this);
        }
    }

    [Serializable] public class PurchaseEvent : UnityEvent<Interactor> { }

    public class PurchaseInteraction : NetworkBehaviour
    {
        public string displayNameToken, contextToken;
        public CostTypeIndex costType;
        public bool available = true;
        public GameObject lockGameObject;
        public PurchaseEvent onPurchase = new PurchaseEvent();

        public void SetAvailable(bool newAvailable) => available = newAvailable;

        // Not usable while unavailable or locked (e.g. by a teleporter event).
        public Interactability GetInteractability(Interactor activator) =>
            global::On.RoR2.PurchaseInteraction.getInteractability.Chain<global::On.RoR2.PurchaseInteraction.orig_GetInteractability>(
                (self, a) => !self.available || self.lockGameObject ? Interactability.Disabled : Interactability.Available,
                (h, o) => (s, a) => h(o, s, a))(this, activator);

        public void OnInteractionBegin(Interactor activator) => onPurchase.Invoke(activator);
    }

    public class ShrineChanceBehavior : NetworkBehaviour
    {
        public int maxPurchaseCount;
        public float failureChance;
        public PickupDropTable dropTable;
        public Color colorShrineRewardNormal;
        public int purchaseCount;

        protected void Awake() => GetComponent<PurchaseInteraction>().onPurchase.AddListener(AddShrineStack);

        /// <summary>A roll on the run's treasure generator above the failure chance drops a pickup from the table; after maxPurchaseCount uses the shrine is spent.</summary>
        public void AddShrineStack(Interactor activator)
        {
            var rng = Run.instance.treasureRng;
            if (rng.nextNormalizedFloat > failureChance) PickupDropletController.CreatePickupDroplet(dropTable.GenerateDrop(rng), transform.position + Vector3.up * 3f, Vector3.up * 20f + transform.forward * 3f);
            if (++purchaseCount >= maxPurchaseCount) GetComponent<PurchaseInteraction>().SetAvailable(false);
        }
    }

    public abstract class PickupDropTable : ScriptableObject
    {
        public abstract PickupIndex GenerateDrop(Xoroshiro128Plus rng);
    }

    public class BasicPickupDropTable : PickupDropTable
    {
        public float tier1Weight, tier2Weight, tier3Weight;

        /// <summary>Picks a tier by weight among the run's non-empty drop lists, then one of its pickups.</summary>
        public override PickupIndex GenerateDrop(Xoroshiro128Plus rng)
        {
            var run = Run.instance;
            var tiers = new[] { (tier1Weight, run.availableTier1DropList), (tier2Weight, run.availableTier2DropList), (tier3Weight, run.availableTier3DropList) }
                .Where(t => t.Item1 > 0 && t.Item2.Count > 0).ToArray();
            float roll = rng.RangeFloat(0f, tiers.Sum(t => t.Item1));
            foreach (var (weight, drops) in tiers)
            {
                if (roll < weight) return rng.NextElementUniform(drops);
                roll -= weight;
            }
            return PickupIndex.none;
        }
    }

    public class ShopTerminalBehavior : NetworkBehaviour
    {
        public Transform dropTransform;
        public Vector3 dropVelocity;
        public PickupDisplay pickupDisplay;
        public bool selfGeneratePickup;
        PickupIndex pickupIndex = PickupIndex.none;

        public void SetPickupIndex(PickupIndex newPickupIndex, bool newHidden = false) => pickupIndex = newPickupIndex;
        public void SetNoPickup() => pickupIndex = PickupIndex.none;

        // The pickup leaves from the drop transform, thrown with the drop velocity turned to the terminal's facing.
        public void DropPickup()
        {
            if (pickupIndex.isValid) PickupDropletController.CreatePickupDroplet(pickupIndex, (dropTransform ? dropTransform : transform).position, transform.TransformVector(dropVelocity));
        }
    }

    public class NetworkStateMachine : NetworkBehaviour
    {
        public EntityStateMachine[] stateMachines;
    }

    public static class StringBuilderExtensions
    {
        // Zero-padded to minDigits, keeping at most the last maxDigits digits.
        public static System.Text.StringBuilder AppendUint(this System.Text.StringBuilder stringBuilder, uint value, uint minDigits, uint maxDigits)
        {
            var digits = value.ToString().PadLeft((int)minDigits, '0');
            return stringBuilder.Append(digits.Substring(Math.Max(0, digits.Length - (int)maxDigits)));
        }
    }

    public class PickupDisplay : MonoBehaviour
    {
        public float spinSpeed;
        public Highlight highlight;
    }

    public class Highlight : MonoBehaviour { }
    public class BlueprintTerminal : MonoBehaviour { }

    /// <summary>Shows the indicator while the purchase is available and the disabled indicator while it is not.</summary>
    public class PurchaseAvailabilityIndicator : MonoBehaviour
    {
        public GameObject indicatorObject, disabledIndicatorObject;

        protected void FixedUpdate()
        {
            bool available = GetComponent<PurchaseInteraction>().available;
            if (indicatorObject) indicatorObject.SetActive(available);
            if (disabledIndicatorObject) disabledIndicatorObject.SetActive(!available);
        }
    }

    public class GenericDisplayNameProvider : MonoBehaviour
    {
        public string displayToken;
    }

    public class ChargeIndicatorController : MonoBehaviour
    {
        public Color spriteChargedColor, textBaseColor, textChargingColor;
    }

    public class PositionIndicator : MonoBehaviour
    {
        public Transform targetTransform;
    }

    public class ObjectScaleCurve : MonoBehaviour
    {
        public bool useOverallCurveOnly;
        public AnimationCurve overallCurve;
        public float timeMax;
    }
}

namespace RoR2.Hologram
{
    public class HologramProjector : UnityEngine.MonoBehaviour { }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionRequirementComponent : UnityEngine.MonoBehaviour
    {
        public ExpansionDef requiredExpansion;
    }
}

namespace RoR2.UI
{
    public class ObjectivePanelController : MonoBehaviour
    {
        public struct ObjectiveSourceDescriptor
        {
            public UnityEngine.Object source;
            public CharacterMaster master;
            public Type objectiveType;
        }

        public abstract class ObjectiveTracker
        {
            public ObjectiveSourceDescriptor sourceDescriptor;
            public abstract string GenerateString();
            public abstract bool IsDirty();
        }

        public static event Action<CharacterMaster, List<ObjectiveSourceDescriptor>> collectObjectiveSources;

        /// <summary>Stand-in entry point: the objective lines the panel shows the master, one tracker per collected source.</summary>
        public static List<string> GetObjectiveStrings(CharacterMaster master)
        {
            var sources = new List<ObjectiveSourceDescriptor>();
            collectObjectiveSources?.Invoke(master, sources);
            return sources.Select(source =>
            {
                var tracker = (ObjectiveTracker)Activator.CreateInstance(source.objectiveType, true);
                tracker.sourceDescriptor = source;
                return tracker.GenerateString();
            }).ToList();
        }
    }
}

namespace EntityStates.LunarGolem
{
    public class Shell : BaseState
    {
        public static string preShieldSoundString, shieldActivateSoundString;
        public static UnityEngine.GameObject preShieldEffect;
    }
}

namespace HG
{
    public static class StringBuilderPool
    {
        public static System.Text.StringBuilder RentStringBuilder() => new System.Text.StringBuilder();
        public static void ReturnStringBuilder(System.Text.StringBuilder stringBuilder) => stringBuilder.Clear();
    }
}
