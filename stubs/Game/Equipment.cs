// Stand-in for the game's equipment use and pickups: EquipmentSlot on a body (a charge that recharges
// over the equipment's cooldown; ExecuteIfReady runs the equipment's action through the hookable
// PerformEquipmentAction; CallCmdExecuteIfReady is the client's command to use it), target Indicators,
// pickup droplets that fall and leave a GenericPickupController, and R2API's ItemAPI for equipment.
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class EquipmentSlot : NetworkBehaviour
    {
        public struct UserTargetInfo
        {
            public HurtBox hurtBox;
            public UserTargetInfo(HurtBox source) { hurtBox = source; }
        }

        public struct NetUserTargetInfo { }

        public int stock = 1, maxStock = 1;
        public float cooldownTimer;
        public CharacterBody characterBody => gameObject.FindComponent<CharacterBody>();
        public Inventory inventory => characterBody ? characterBody.inventory : null;
        public EquipmentIndex equipmentIndex => inventory ? inventory.currentEquipmentIndex : EquipmentIndex.None;

        public Ray GetAimRay() => characterBody.inputBank.GetAimRay();

        /// <summary>With a charge left, runs the held equipment's action; a use that counts spends the charge and starts the cooldown.</summary>
        public bool ExecuteIfReady()
        {
            var def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
            if (!def || stock <= 0 || !PerformEquipmentAction(def)) return false;
            if (stock-- == maxStock) cooldownTimer = def.cooldown;
            return true;
        }

        // The game's own equipment have no action in the stand-in; plug-ins hook this for theirs.
        public bool PerformEquipmentAction(EquipmentDef equipmentDef) => global::On.RoR2.EquipmentSlot.performEquipmentAction.Chain<global::On.RoR2.EquipmentSlot.orig_PerformEquipmentAction>(
            (self, def) => false, (h, o) => (s, d) => h(o, s, d))(this, equipmentDef);

        /// <summary>The client's command to use the equipment; the host runs it at once.</summary>
        public void CallCmdExecuteIfReady(NetUserTargetInfo netUserTargetInfo) => global::On.RoR2.EquipmentSlot.callCmdExecuteIfReady.Chain<global::On.RoR2.EquipmentSlot.orig_CallCmdExecuteIfReady>(
            (self, info) => self.ExecuteIfReady(), (h, o) => (s, i) => h(o, s, i))(this, netUserTargetInfo);

        // A press of the body's equipment button sends the command; a spent charge comes back after the cooldown.
        protected void FixedUpdate()
        {
            var input = characterBody.inputBank;
            if (input && input.activateEquipment.justPressed) CallCmdExecuteIfReady(default);
            if (stock >= maxStock || (cooldownTimer -= Time.fixedDeltaTime) > 0) return;
            stock++;
            var def = EquipmentCatalog.GetEquipmentDef(equipmentIndex);
            cooldownTimer = def ? def.cooldown : 0;
        }
    }

    /// <summary>Shows its visualizer on the target (parented to it, so it follows) while active.</summary>
    public class Indicator
    {
        public GameObject visualizerInstance;
        GameObject prefab;
        Transform target;
        bool shown;

        public Indicator(GameObject owner, GameObject visualizerPrefab) => prefab = visualizerPrefab;

        public Transform targetTransform
        {
            get => target;
            set { target = value; if (visualizerInstance) visualizerInstance.transform.SetParent(value, false); }
        }

        public GameObject visualizerPrefab
        {
            get => prefab;
            set { if (prefab != value) { prefab = value; Refresh(); } }
        }

        public bool active
        {
            get => shown;
            set { if (shown != value) { shown = value; Refresh(); } }
        }

        void Refresh()
        {
            if (visualizerInstance) Object.Destroy(visualizerInstance);
            visualizerInstance = shown && prefab ? Object.Instantiate(prefab, target) : null;
        }
    }

    /// <summary>A pickup in flight: it falls until it meets the world (or, with no ground placed, comes back down to its launch height) and leaves the pickup there.</summary>
    public class PickupDropletController : MonoBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public Vector3 velocity;
        float ground;

        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)
        {
            var droplet = new GameObject("PickupDroplet").AddComponent<PickupDropletController>();
            droplet.transform.position = position;
            droplet.pickupIndex = pickupIndex;
            droplet.velocity = velocity;
            droplet.ground = position.y;
        }

        protected void FixedUpdate()
        {
            velocity += Physics.gravity * Time.fixedDeltaTime;
            var step = velocity * Time.fixedDeltaTime;
            var next = transform.position + step;
            if (Physics.Raycast(transform.position, step, out var hit, step.magnitude, LayerIndex.world.mask)) next = hit.point;
            else if (velocity.y >= 0 || next.y > ground)
            {
                transform.position = next;
                return;
            }
            else next.y = ground;
            var pickup = new GameObject("GenericPickup").AddComponent<GenericPickupController>();
            pickup.transform.position = next;
            pickup.pickupIndex = pickupIndex;
            Destroy(gameObject);
        }
    }

    public partial class GenericPickupController
    {
        public PickupIndex pickupIndex = PickupIndex.none;
    }
}

namespace R2API
{
    public static partial class ItemAPI
    {
        public static bool Add(CustomEquipment item) => ContentManager.Add(ContentManager.added.equipmentDefs, item.EquipmentDef);
    }
}
