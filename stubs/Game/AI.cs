// Stand-in for the game's monster AI: BaseAI on a master (its current enemy, the nearest live enemy
// bullseye, and its leader) and the master's AISkillDrivers, tried in order every AI tick; the first
// whose conditions hold drives the body's inputs (move, aim, sprint, its skill's button). When none
// holds for the current enemy, the nearest enemy is taken instead.
using System.Linq;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public partial class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject;
            public CharacterBody characterBody => gameObject ? gameObject.FindComponent<CharacterBody>() : null;
            public HealthComponent healthComponent => gameObject ? gameObject.FindComponent<HealthComponent>() : null;
            public bool isAlive => healthComponent && healthComponent.alive;
            public Vector3 position => characterBody ? characterBody.corePosition : gameObject.transform.position;
            public void Reset() => gameObject = null;
        }

        public readonly Target currentEnemy = new Target(), leader = new Target();
        public AISkillDriver[] skillDrivers;
        public AISkillDriver selectedSkillDriver { get; private set; }
        float driverTimer;

        public CharacterMaster master => gameObject.FindComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;

        protected void Awake() => skillDrivers = GetComponents<AISkillDriver>();

        protected void FixedUpdate()
        {
            var body = this.body;
            if (!body || !body.healthComponent.alive) return;
            if (!currentEnemy.isAlive) currentEnemy.gameObject = FindEnemy(body);
            driverTimer -= Time.fixedDeltaTime;
            if (driverTimer <= 0 || !selectedSkillDriver)
            {
                if (selectedSkillDriver && selectedSkillDriver.resetCurrentEnemyOnNextDriverSelection) currentEnemy.Reset();
                AISkillDriver FirstSelectable() => skillDrivers.FirstOrDefault(d => d && d.enabled && CanSelect(body, d));
                selectedSkillDriver = FirstSelectable();
                // With no driver for the current enemy, the nearest enemy is looked for again.
                if (!selectedSkillDriver)
                {
                    currentEnemy.gameObject = FindEnemy(body);
                    selectedSkillDriver = FirstSelectable();
                }
                driverTimer = selectedSkillDriver ? selectedSkillDriver.driverUpdateTimerOverride : 0;
            }
            Drive(body, selectedSkillDriver);
        }

        /// <summary>The nearest live bullseye of an enemy team.</summary>
        static GameObject FindEnemy(CharacterBody body)
        {
            var search = new BullseyeSearch { searchOrigin = body.corePosition, teamMaskFilter = TeamMask.GetEnemyTeams(body.teamIndex), filterByLoS = false };
            search.RefreshCandidates();
            search.FilterOutGameObject(body.gameObject);
            return search.GetResults().Select(h => h.healthComponent).FirstOrDefault(h => h && h.alive)?.gameObject;
        }

        public Target GetTarget(AISkillDriver.TargetType type) => type == AISkillDriver.TargetType.CurrentLeader ? leader : currentEnemy;

        static bool InSight(CharacterBody body, Target target)
        {
            var offset = target.position - body.aimOrigin;
            return !Physics.Raycast(body.aimOrigin, offset, out _, offset.magnitude, LayerIndex.world.mask);
        }

        // A driver holds when its move target is alive within its distances, the body's health is within its fractions,
        // its skill is ready if it must be, and the target is in sight if it must be.
        bool CanSelect(CharacterBody body, AISkillDriver d)
        {
            var target = GetTarget(d.moveTargetType);
            if (!target.isAlive) return false;
            float distance = Vector3.Distance(body.footPosition, target.position), health = body.healthComponent.combinedHealthFraction;
            var skill = body.skillLocator ? body.skillLocator.GetSkill(d.skillSlot) : null;
            return distance >= d.minDistance && distance <= d.maxDistance && health >= d.minUserHealthFraction && health <= d.maxUserHealthFraction
                && (!d.requireSkillReady || skill && skill.IsReady()) && (!d.selectionRequiresTargetLoS || InSight(body, target));
        }

        void Drive(CharacterBody body, AISkillDriver d)
        {
            var bank = body.inputBank;
            if (!bank) return;
            var target = d ? GetTarget(d.moveTargetType) : null;
            var move = Vector3.zero;
            if (d && target.isAlive)
            {
                var to = target.position - body.footPosition;
                to.y = 0;
                to = to.normalized;
                move = d.movementType switch
                {
                    AISkillDriver.MovementType.ChaseMoveTarget => to,
                    AISkillDriver.MovementType.FleeMoveTarget => -to,
                    AISkillDriver.MovementType.StrafeMovetarget => Vector3.Cross(Vector3.up, to),
                    _ => Vector3.zero,
                } * d.moveInputScale;
            }
            bank.moveVector = move;
            var aimTarget = !d ? null : d.aimType == AISkillDriver.AimType.AtMoveTarget ? target : d.aimType == AISkillDriver.AimType.AtCurrentLeader ? leader : null;
            if (aimTarget != null && aimTarget.isAlive) bank.aimDirection = aimTarget.position - bank.aimOrigin;
            else if (move != Vector3.zero) bank.aimDirection = move;
            bool sprint = d && d.shouldSprint && move != Vector3.zero;
            if (body.isSprinting != sprint)
            {
                body.isSprinting = sprint;
                body.MarkAllStatsDirty();
            }
            // The skill's button is held while its activation conditions hold: sight of the move or aim target, aim within 10° of the aim target.
            bool press = d && d.skillSlot != SkillSlot.None && (!d.activationRequiresTargetLoS || target.isAlive && InSight(body, target))
                && (!d.activationRequiresAimTargetLoS || aimTarget != null && aimTarget.isAlive && InSight(body, aimTarget))
                && (!d.activationRequiresAimConfirmation || aimTarget != null && aimTarget.isAlive && Vector3.Angle(bank.aimDirection, aimTarget.position - bank.aimOrigin) <= 10f);
            var slot = press ? d.skillSlot : SkillSlot.None;
            bank.skill1.PushState(slot == SkillSlot.Primary);
            bank.skill2.PushState(slot == SkillSlot.Secondary);
            bank.skill3.PushState(slot == SkillSlot.Utility);
            bank.skill4.PushState(slot == SkillSlot.Special);
        }
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, CurrentLeader }
        public enum MovementType { Stop, ChaseMoveTarget, StrafeMovetarget, FleeMoveTarget }
        public enum AimType { MoveDirection, AtMoveTarget, AtCurrentLeader }
        public enum ButtonPressType { Hold }

        public string customName = "";
        public SkillSlot skillSlot;
        public bool requireSkillReady, selectionRequiresTargetLoS, activationRequiresTargetLoS, activationRequiresAimConfirmation, activationRequiresAimTargetLoS;
        public float minDistance, maxDistance = float.PositiveInfinity, minUserHealthFraction = float.NegativeInfinity, maxUserHealthFraction = float.PositiveInfinity;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
        public ButtonPressType buttonPressType;
        public float moveInputScale = 1;
        public bool shouldSprint, ignoreNodeGraph, resetCurrentEnemyOnNextDriverSelection;
        // Seconds the driver stays selected before the drivers are tried again; below zero, every tick.
        public float driverUpdateTimerOverride = -1;
    }
}

namespace RoR2
{
    using RoR2.CharacterAI;

    internal static partial class GameCharacters
    {
        // The Lemurian's master (the one the plug-in clones) thinks with its bite drivers: slowing down close in, chasing further out.
        static partial void BuildMasterParts(GameObject master, string name)
        {
            if (name != "LemurianMaster") return;
            master.AddComponent<BaseAI>();
            foreach (var (driverName, maxDistance, moveInputScale) in new[] { ("ChaseAndBiteOffNodegraphWhileSlowingDown", 3f, 0.5f), ("ChaseAndBiteOffNodegraph", 5f, 1f) })
            {
                var driver = master.AddComponent<AISkillDriver>();
                driver.customName = driverName;
                driver.skillSlot = SkillSlot.Primary;
                driver.requireSkillReady = true;
                driver.maxDistance = maxDistance;
                driver.moveInputScale = moveInputScale;
                driver.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
                driver.aimType = AISkillDriver.AimType.AtMoveTarget;
                driver.ignoreNodeGraph = true;
            }
        }
    }
}
