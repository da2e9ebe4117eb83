// Stand-in for the game's entity states: EntityState and its common bases, the entity state
// machines that run them (a state enters when set, is stepped by its machine's FixedUpdate and
// Update, and exits when replaced), the state catalog, and the idle and character-main states that
// the game's bodies run (the main state reads the input bank and executes the skills).
using System;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Frozen, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        [SerializeField] string _typeName;
        public SerializableEntityStateType(Type stateType) { _typeName = stateType?.AssemblyQualifiedName; }
        public Type stateType { get => string.IsNullOrEmpty(_typeName) ? null : Type.GetType(_typeName); set => _typeName = value?.AssemblyQualifiedName; }
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float age { get; set; }
        public float fixedAge { get; set; }

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public bool isAuthority => Util.HasEffectiveAuthority(gameObject);
        public CharacterBody characterBody => gameObject.FindComponent<CharacterBody>();
        public HealthComponent healthComponent => gameObject.FindComponent<HealthComponent>();
        public SkillLocator skillLocator => gameObject.FindComponent<SkillLocator>();
        public InputBankTest inputBank => gameObject.FindComponent<InputBankTest>();
        public CharacterMotor characterMotor => gameObject.FindComponent<CharacterMotor>();
        public ModelLocator modelLocator => gameObject.FindComponent<ModelLocator>();
        public TeamComponent teamComponent => gameObject.FindComponent<TeamComponent>();

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public T GetComponent<T>() where T : Component => outer.GetComponent<T>();
        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Transform GetModelBaseTransform() => modelLocator ? modelLocator.modelBaseTransform : null;
        public Animator GetModelAnimator() => GetModelTransform() ? GetModelTransform().GetComponent<Animator>() : null;
        public ChildLocator GetModelChildLocator() => GetModelTransform() ? GetModelTransform().GetComponent<ChildLocator>() : null;
        public Transform FindModelChild(string childName) => GetModelChildLocator() ? GetModelChildLocator().FindChild(childName) : null;

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam = null, float duration = 0, float transitionDuration = 0)
        {
            var animator = GetModelAnimator();
            if (!animator) return;
            if (playbackRateParam != null) animator.SetFloat(playbackRateParam, duration);
            animator.Play(animationStateName, animator.GetLayerIndex(layerName));
        }
        /// <summary>
        /// In this stub the crossfade duration is ignored and the state plays at once, unlike the
        /// game's method, which blends into it over that time.
        /// </summary>
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration) =>
            PlayAnimation(layerName, animationStateName, playbackRateParam, duration);

        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);
        public void StartAimMode(Ray aimRay, float duration = 2, bool snap = false)
        {
            if (characterBody) characterBody.SetAimTimer(duration);
        }
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { } // no camera in the stand-in

        public static void Destroy(UnityEngine.Object obj) => UnityEngine.Object.Destroy(obj);
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) => UnityEngine.Object.Instantiate(original, position, rotation);
        public static GameObject Instantiate(GameObject original, Transform parent) => UnityEngine.Object.Instantiate(original, parent);
    }

    /// <summary>Takes the body's stats when it enters.</summary>
    public class BaseState : EntityState
    {
        public float damageStat, attackSpeedStat = 1, critStat;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            // This stub copies only these three stats; the game's base state also takes movement
            // speed and others.
            damageStat = characterBody.damage;
            attackSpeedStat = characterBody.attackSpeed;
            critStat = characterBody.crit;
        }

        public bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }

    public interface ISkillState
    {
        GenericSkill activatorSkillSlot { get; set; }
    }

    /// <summary>A state started by a skill: knows the skill that started it and whether its button is held.</summary>
    public class BaseSkillState : BaseState, ISkillState
    {
        public GenericSkill activatorSkillSlot { get; set; }

        public bool IsKeyDownAuthority()
        {
            if (!skillLocator || !inputBank) return false;
            switch (skillLocator.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return inputBank.skill1.down;
                case SkillSlot.Secondary: return inputBank.skill2.down;
                case SkillSlot.Utility: return inputBank.skill3.down;
                case SkillSlot.Special: return inputBank.skill4.down;
                default: return false;
            }
        }
    }

    public class Idle : EntityState { }

    /// <summary>The body machine's main state: moves the body as its input asks and executes each skill whose button is held (or just pressed, for skills that need a press).</summary>
    public class GenericCharacterMain : BaseState
    {
        /// <summary>
        /// In this stub only movement and skills are handled, unlike the game's main state, which
        /// also jumps, sprints and turns the body toward its aim.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor && inputBank) characterMotor.moveDirection = inputBank.moveVector;
            if (!isAuthority || !inputBank || !skillLocator) return;
            Use(skillLocator.primary, inputBank.skill1);
            Use(skillLocator.secondary, inputBank.skill2);
            Use(skillLocator.utility, inputBank.skill3);
            Use(skillLocator.special, inputBank.skill4);
        }

        static void Use(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (skill && skill.skillDef && button.down && (!skill.skillDef.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType, mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        protected void Start()
        {
            if (state == null && nextState == null) SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType));
        }

        protected void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        protected void Update() => state?.Update();

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            state?.OnExit();
            state = newState;
            state.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType));
        public bool HasPendingState() => nextState != null;
        public bool CanInterruptState(InterruptPriority interruptPriority) => (nextState ?? state) == null || (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }
    }

    public static class EntityStateCatalog
    {
        public static EntityState InstantiateState(Type stateType) => (EntityState)Activator.CreateInstance(stateType);
    }
}
