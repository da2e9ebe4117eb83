// Stand-in for the game's skills: SkillDef, SkillFamily and its variants, stepped skills, the skill
// catalog; GenericSkill (stock, recharge scaled by the body's cooldown stats, execution into the
// skill's state machine, overrides), SkillLocator, InputBankTest, CharacterMotor; and the parts the
// game's own bodies carry (state machines, skill slots with the game's families, input, motor).
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public class BaseSkillInstanceData { }

        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, cancelSprintingOnActivation = true, isCombatSkill = true, mustKeyPress, fullRestockOnAssign = true;

        public virtual BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => null;

        public virtual EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = EntityStateCatalog.InstantiateState(activationState.stateType);
            if (state is ISkillState skillState) skillState.activatorSkillSlot = skillSlot;
            return state;
        }
    }

    /// <summary>A skill whose states take turns: each execution hands the next step to a state that takes one.</summary>
    public class SteppedSkillDef : SkillDef
    {
        public interface IStepSetter { void SetStep(int i); }
        public class InstanceData : BaseSkillInstanceData { public int step; }
        public int stepCount = 2;

        public override BaseSkillInstanceData OnAssigned(GenericSkill skillSlot) => new InstanceData();

        public override EntityState InstantiateNextState(GenericSkill skillSlot)
        {
            var state = base.InstantiateNextState(skillSlot);
            var data = (InstanceData)skillSlot.skillInstanceData;
            if (state is IStepSetter setter) setter.SetStep(data.step);
            data.step = (data.step + 1) % stepCount;
            return state;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;
        public SkillDef defaultSkillDef => variants[defaultVariantIndex].skillDef;
    }

    public static class SkillCatalog
    {
        public static SkillFamily[] allSkillFamilies { get; private set; } = Array.Empty<SkillFamily>();

        /// <summary>The game's families (those its bodies carry) and the added ones.</summary>
        internal static void Init(IEnumerable<SkillFamily> skillFamilies) =>
            allSkillFamilies = BodyCatalog.allBodyPrefabs.SelectMany(b => b.GetComponents<GenericSkill>()).Select(s => s.skillFamily).Where(f => f).Concat(skillFamilies).Distinct().ToArray();
    }
}

namespace RoR2
{
    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; this.isFolder = isFolder; this.parent = parent; }
        }
    }

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Replacement, Contextual }

        public string skillName;
        public SkillFamily _skillFamily;
        public int stock;
        public float rechargeStopwatch, cooldownScale = 1, flatCooldownReduction;
        [NonSerialized] readonly List<(object source, SkillDef skillDef, SkillOverridePriority priority)> overrides = new List<(object, SkillDef, SkillOverridePriority)>();

        public event Action<GenericSkill> onSkillChanged;
        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public SkillDef.BaseSkillInstanceData skillInstanceData { get; private set; }
        public EntityStateMachine stateMachine { get; private set; }
        public CharacterBody characterBody => gameObject.FindComponent<CharacterBody>();

        /// <summary>
        /// Only the skill's base stock counts here; in the game the body's bonus stock, such as
        /// from items, is added to it.
        /// </summary>
        public int maxStock => skillDef ? skillDef.baseMaxStock : 0;
        public int rechargeStock => skillDef.rechargeStock;
        public float baseRechargeInterval => skillDef.baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd => skillDef.beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill => skillDef.isCombatSkill;
        public string skillNameToken => skillDef.skillNameToken;
        public Sprite icon => skillDef ? skillDef.icon : null;
        public SerializableEntityStateType activationState => skillDef.activationState;
        // The scaled and reduced interval, floored at half a second (or at the base, if that is shorter).
        public float finalRechargeInterval => Mathf.Max(Mathf.Min(0.5f, baseRechargeInterval), baseRechargeInterval * cooldownScale - flatCooldownReduction);
        public float cooldownRemaining => stock >= maxStock ? 0 : finalRechargeInterval - rechargeStopwatch;

        protected void Awake()
        {
            if (skillFamily) SetBaseSkill(skillFamily.defaultSkillDef);
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            UpdateSkill();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.Contains((source, skillDef, priority))) return;
            overrides.Add((source, skillDef, priority));
            UpdateSkill();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            if (overrides.Remove((source, skillDef, priority))) UpdateSkill();
        }

        // The highest-priority override (the newest among equals) replaces the base skill.
        void UpdateSkill()
        {
            var next = overrides.Count > 0 ? overrides.OrderBy(o => o.priority).Last().skillDef : baseSkill;
            if (next == skillDef) return;
            skillDef = next;
            skillInstanceData = skillDef ? skillDef.OnAssigned(this) : null;
            stateMachine = skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;
            rechargeStopwatch = 0;
            if (skillDef && skillDef.fullRestockOnAssign) stock = maxStock;
            onSkillChanged?.Invoke(this);
        }

        protected void FixedUpdate()
        {
            if (!skillDef) return;
            // A skill that cools down only once it ends does not recharge while its state runs.
            bool running = stateMachine && (stateMachine.state ?? stateMachine.nextState)?.GetType() == skillDef.activationState.stateType;
            if (!skillDef.beginSkillCooldownOnSkillEnd || !running) RunRecharge(Time.fixedDeltaTime);
        }

        public void RunRecharge(float dt)
        {
            if (stock >= maxStock) return;
            rechargeStopwatch += dt;
            if (rechargeStopwatch < finalRechargeInterval) return;
            rechargeStopwatch = 0;
            stock = Math.Min(stock + rechargeStock, maxStock);
        }

        public bool IsReady() => skillDef && stock >= skillDef.requiredStock;
        public bool CanExecute() => IsReady() && stateMachine && !stateMachine.HasPendingState() && stateMachine.CanInterruptState(skillDef.interruptPriority);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        public void OnExecute()
        {
            stateMachine.SetInterruptState(skillDef.InstantiateNextState(this), skillDef.interruptPriority);
            var body = characterBody;
            if (skillDef.cancelSprintingOnActivation && body) body.isSprinting = false;
            DeductStock(skillDef.stockToConsume);
            if (skillDef.beginSkillCooldownOnSkillEnd) rechargeStopwatch = 0;
            if (body) body.OnSkillActivated(this);
        }

        public void DeductStock(int count) => stock = Math.Max(0, stock - count);
        public void AddOneStock() => stock = Math.Min(stock + 1, maxStock);
        public void RemoveAllStocks()
        {
            stock = 0;
            rechargeStopwatch = 0;
        }
        public void Reset()
        {
            stock = maxStock;
            rechargeStopwatch = 0;
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary, secondary, utility, special;
        public GenericSkill[] allSkills => GetComponents<GenericSkill>();

        public GenericSkill GetSkill(SkillSlot skillSlot) =>
            skillSlot == SkillSlot.Primary ? primary : skillSlot == SkillSlot.Secondary ? secondary : skillSlot == SkillSlot.Utility ? utility : skillSlot == SkillSlot.Special ? special : null;

        public SkillSlot FindSkillSlot(GenericSkill skill) =>
            !skill ? SkillSlot.None : skill == primary ? SkillSlot.Primary : skill == secondary ? SkillSlot.Secondary : skill == utility ? SkillSlot.Utility : skill == special ? SkillSlot.Special : SkillSlot.None;
    }

    /// <summary>The body's controls: whoever drives the body pushes each button's state every step; the aim defaults to the body's facing.</summary>
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        public ButtonState skill1, skill2, skill3, skill4, activateEquipment;
        public Vector3 moveVector;
        Vector3 aim;
        public Vector3 aimDirection { get => aim; set => aim = value.normalized; }
        public Vector3 aimOrigin => gameObject.FindComponent<CharacterBody>() is CharacterBody body ? body.aimOrigin : transform.position;

        protected void Awake() => aim = transform.forward;
        public Ray GetAimRay() => new Ray(aimOrigin, aimDirection);
    }

    /// <summary>Moves the body by its velocity plus its move direction at the body's speed; forces change the velocity by force / mass, and the body's acceleration brings it back to rest. Off the ground it falls under gravity until it lands on the ground it stood on.</summary>
    public class CharacterMotor : MonoBehaviour
    {
        public float mass = 100;
        public Vector3 velocity, moveDirection;
        // Where a body with no placed collider under it stood before it left the ground.
        float? takeOffHeight;

        /// <summary>
        /// Both flags are ignored here; in the game disableAirControlUntilCollision takes away the
        /// body's air control until it collides.
        /// </summary>
        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false) => velocity += force / mass;
        // Standing on a placed world collider: one within a tenth of a metre below the feet.
        public bool isGrounded => Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out _, 0.6f, LayerIndex.world.mask);

        /// <summary>
        /// Movement here is a plain step with a downward raycast and no wall collision; the game's
        /// motor runs on a kinematic character controller.
        /// </summary>
        protected void FixedUpdate()
        {
            var body = gameObject.FindComponent<CharacterBody>();
            float dt = Time.fixedDeltaTime;
            // The ground: a placed world collider under the feet, else the height the body stands or took off at.
            float ground = Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out var hit, 1000, LayerIndex.world.mask) ? hit.point.y : takeOffHeight ?? transform.position.y;
            if (transform.position.y > ground || velocity.y > 0)
            {
                takeOffHeight ??= ground;
                velocity += Physics.gravity * dt;
            }
            transform.position += (velocity + moveDirection * (body ? body.moveSpeed : 0)) * dt;
            if (transform.position.y <= ground && velocity.y <= 0)
            {
                transform.position = new Vector3(transform.position.x, ground, transform.position.z);
                velocity.y = 0;
                takeOffHeight = null;
            }
            var horizontal = Vector3.MoveTowards(new Vector3(velocity.x, 0, velocity.z), Vector3.zero, (body ? body.acceleration : 0) * dt);
            velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
        }
    }

    public partial class CharacterBody
    {
        public event Action<GenericSkill> onSkillActivatedAuthority;
        public SkillLocator skillLocator => gameObject.FindComponent<SkillLocator>();
        public InputBankTest inputBank => gameObject.FindComponent<InputBankTest>();
        public CharacterMotor characterMotor => gameObject.FindComponent<CharacterMotor>();
        public Rigidbody rigidbody => gameObject.FindComponent<Rigidbody>();
        // Nothing in the stand-in aims by the timer.
        public void SetAimTimer(float duration) { }

        /// <summary>A combat skill puts the body in combat; then the authority's and the server's listeners hear of it.</summary>
        public void OnSkillActivated(GenericSkill skill)
        {
            // The authority event fires for every activation here and there is no server event;
            // the game raises the authority one only where the body has authority and has a server
            // event too.
            if (skill.isCombatSkill) outOfCombatStopwatch = 0;
            onSkillActivatedAuthority?.Invoke(skill);
        }

        // R2API's cooldown arguments: every skill's scale is 1 + cooldownMultAdd plus its slot's own
        // multiplier, and cooldownReductionAdd is a flat reduction in seconds.
        partial void ApplySkillCooldowns(R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            var locator = skillLocator;
            if (!locator) return;
            foreach (var skill in locator.allSkills)
            {
                var slot = locator.FindSkillSlot(skill);
                // A scale above 1 lengthens the cooldown here, since finalRechargeInterval has no
                // cap at the base; the game caps it at the base interval, so base 4 at scale 2
                // gives 8 here but 4 there.
                skill.cooldownScale = 1 + args.cooldownMultAdd + (slot == SkillSlot.Primary ? args.primaryCooldownMultAdd : slot == SkillSlot.Secondary ? args.secondaryCooldownMultAdd
                    : slot == SkillSlot.Utility ? args.utilityCooldownMultAdd : slot == SkillSlot.Special ? args.specialCooldownMultAdd : 0);
                skill.flatCooldownReduction = args.cooldownReductionAdd;
            }
        }
    }

    public static partial class BodyCatalog
    {
        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex bodyIndex) => GetBodyPrefab(bodyIndex)?.GetComponents<GenericSkill>() ?? Array.Empty<GenericSkill>();
    }

    internal static partial class GameCharacters
    {
        static readonly string[] slotNames = { "Primary", "Secondary", "Utility", "Special" };
        // The game's own skills are blanks that idle their machine; each slot has its own cooldown.
        static readonly float[] slotCooldowns = { 0, 4, 6, 10 };
        /// <summary>State machines a body has besides "Body" and "Weapon".</summary>
        static readonly Dictionary<string, string[]> extraMachines = new Dictionary<string, string[]>
        {
            ["LoaderBody"] = new[] { "Hook" },
            ["RailgunnerBody"] = new[] { "Scope", "Reload" },
        };
        /// <summary>Skill slots a body has after the four (no cooldown), with their families under the same keys.</summary>
        static readonly Dictionary<string, string[]> extraSlots = new Dictionary<string, string[]>
        {
            ["CrocoBody"] = new[] { "Passive" },
        };
        static string[] SlotNames(Info info) => extraSlots.TryGetValue(info.name, out var extra) ? slotNames.Concat(extra).ToArray() : slotNames;

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void RegisterSkillFamilies()
        {
            foreach (var info in bodies)
                for (int slot = 0; slot < SlotNames(info).Length; slot++)
                {
                    string name = info.name + SlotNames(info)[slot];
                    float cooldown = slot < slotCooldowns.Length ? slotCooldowns[slot] : 0;
                    PlaceholderAssets.Build($"SkillDefs/{info.name}/{name}Family", () => Family(name, cooldown));
                }
        }

        static SkillFamily Family(string name, float cooldown)
        {
            var skill = ScriptableObject.CreateInstance<SkillDef>();
            skill.name = skill.skillName = name;
            skill.skillNameToken = name.ToUpperInvariant() + "_NAME";
            skill.skillDescriptionToken = name.ToUpperInvariant() + "_DESCRIPTION";
            // Every game skill here is one blank variant that idles its machine; the game's bodies
            // have their real skills, states and several variants per slot.
            skill.activationState = new SerializableEntityStateType(typeof(Idle));
            skill.baseRechargeInterval = cooldown;
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.name = name + "Family";
            family.variants = new[] { new SkillFamily.Variant { skillDef = skill, viewableNode = new ViewablesCatalog.Node(name, false) } };
            return family;
        }

        static partial void BuildBodyParts(GameObject body, Info info)
        {
            AddMachine(body, "Body", typeof(GenericCharacterMain));
            AddMachine(body, "Weapon", typeof(Idle));
            if (extraMachines.TryGetValue(info.name, out var names))
                foreach (var name in names) AddMachine(body, name, typeof(Idle));
            var slots = SlotNames(info).Select(slot =>
            {
                var skill = body.AddComponent<GenericSkill>();
                skill.skillName = slot;
                skill._skillFamily = LegacyResourcesAPI.Load<SkillFamily>($"SkillDefs/{info.name}/{info.name}{slot}Family");
                return skill;
            }).ToArray();
            var locator = body.AddComponent<SkillLocator>();
            locator.primary = slots[0];
            locator.secondary = slots[1];
            locator.utility = slots[2];
            locator.special = slots[3];
            if (info.name == "CrocoBody") body.AddComponent<CrocoDamageTypeController>().passiveSkillSlot = slots[4];
            body.AddComponent<InputBankTest>();
            body.AddComponent<CharacterMotor>();
        }

        static void AddMachine(GameObject body, string name, Type mainState)
        {
            var machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(mainState);
        }
    }
}
