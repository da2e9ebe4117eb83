// Stand-in for the game's damage model: DamageInfo and damage types, HealthComponent (crits, armour,
// barrier, shield, health, regeneration and shield recharge, death), the global damage and death
// events, the damage receiver interfaces, and DoTs (DotController) with their ticks.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0, NonLethal = 1, BypassArmor = 2, SlowOnHit = 8, PoisonOnHit = 32, ClayGoo = 128, DoT = 256, BlightOnHit = 2048,
    }

    [Flags] public enum DamageTypeExtended : uint { Generic = 0 }
    [Flags] public enum DamageSource : byte { NoneSpecified = 0 }

    [Serializable]
    public struct DamageTypeCombo
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;
        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }
        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo { damageType = damageType };
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b) => new DamageTypeCombo(a.damageType & b, a.damageTypeExtended, a.damageSource);
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) => new DamageTypeCombo(a.damageType | b, a.damageTypeExtended, a.damageSource);
        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.damageType == b.damageType && a.damageTypeExtended == b.damageTypeExtended && a.damageSource == b.damageSource;
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !(a == b);
        public override bool Equals(object obj) => obj is DamageTypeCombo other && this == other;
        public override int GetHashCode() => (int)damageType;
        public bool HasFlag(DamageType flag) => (damageType & flag) == flag;
    }

    public enum DamageColorIndex : byte { Default, Poison, Bleed, COUNT_OLD, Heal, DeathMark, CritHeal, Item, WeakPoint, Fragile, Void, Count }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
    }

    public class DamageReport
    {
        public DamageInfo damageInfo;
        public HealthComponent victim;
        public CharacterBody victimBody, attackerBody;
        public CharacterMaster attackerMaster;
        public GameObject attacker => damageInfo.attacker;
        public TeamIndex attackerTeamIndex;
        public float damageDealt;
        public DamageReport(DamageInfo damageInfo, HealthComponent victim, float damageDealt)
        {
            this.damageInfo = damageInfo;
            this.victim = victim;
            this.damageDealt = damageDealt;
            victimBody = victim ? victim.body : null;
            attackerBody = damageInfo.attacker ? damageInfo.attacker.FindComponent<CharacterBody>() : null;
            attackerMaster = attackerBody ? attackerBody.master : null;
            attackerTeamIndex = attackerBody ? attackerBody.teamIndex : TeamIndex.None;
        }
    }

    public enum ProcType { BleedOnHit, FractureOnHit }

    [Serializable]
    public struct ProcChainMask
    {
        public uint mask;
        public void AddProc(ProcType proc) => mask |= 1u << (int)proc;
        public bool HasProc(ProcType proc) => (mask & (1u << (int)proc)) != 0;
    }

    public interface IOnIncomingDamageServerReceiver { void OnIncomingDamageServer(DamageInfo damageInfo); }
    public interface IOnTakeDamageServerReceiver { void OnTakeDamageServer(DamageReport damageReport); }
    public interface IOnDamageDealtServerReceiver { void OnDamageDealtServer(DamageReport damageReport); }
    public interface IOnKilledServerReceiver { void OnKilledServer(DamageReport damageReport); }

    public partial class HealthComponent : NetworkBehaviour
    {
        public float health, shield, barrier;
        public bool godMode;
        public IOnIncomingDamageServerReceiver[] onIncomingDamageReceivers = Array.Empty<IOnIncomingDamageServerReceiver>();
        public IOnTakeDamageServerReceiver[] onTakeDamageReceivers = Array.Empty<IOnTakeDamageServerReceiver>();

        public CharacterBody body => gameObject.FindComponent<CharacterBody>();
        public float fullHealth => body ? body.maxHealth : 0;
        public float fullShield => body ? body.maxShield : 0;
        public float fullCombinedHealth => fullHealth + fullShield;
        public float combinedHealth => health + shield + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0 ? combinedHealth / fullCombinedHealth : 0;
        public bool alive => health > 0;
        public float Networkhealth { get => health; set => health = value; }
        public float Networkshield { get => shield; set => shield = value; }

        protected void Awake()
        {
            onIncomingDamageReceivers = GetComponents<IOnIncomingDamageServerReceiver>();
            onTakeDamageReceivers = GetComponents<IOnTakeDamageServerReceiver>();
        }

        /// <summary>
        /// This stub applies damage wherever it is called. The game's HealthComponent.TakeDamage is
        /// server-only: when NetworkServer.active is false it logs a warning and returns without
        /// effect.
        /// </summary>
        public void TakeDamage(DamageInfo damageInfo) => global::On.RoR2.HealthComponent.takeDamage.Chain<global::On.RoR2.HealthComponent.orig_TakeDamage>(
            (self, info) => self.TakeDamageBody(info), (h, o) => (s, i) => h(o, s, i))(this, damageInfo);

        /// <summary>Crits multiply by the attacker's crit multiplier, armour scales by 100 / (100 + armour); barrier, then shield, then health take the rest.</summary>
        void TakeDamageBody(DamageInfo damageInfo)
        {
            if (!alive || godMode) return;
            foreach (var receiver in onIncomingDamageReceivers.ToArray()) receiver.OnIncomingDamageServer(damageInfo);
            if (damageInfo.rejected) return;
            var attackerBody = damageInfo.attacker ? damageInfo.attacker.FindComponent<CharacterBody>() : null;
            float damage = damageInfo.damage;
            if (damageInfo.crit) damage *= attackerBody ? attackerBody.critMultiplier : 2f;
            float armor = body ? body.armor : 0;
            if (!damageInfo.damageType.HasFlag(DamageType.BypassArmor))
                damage *= armor >= 0 ? 100f / (100f + armor) : 2f - 100f / (100f - armor);
            float before = combinedHealth;
            float rest = damage;
            float fromBarrier = Mathf.Min(barrier, rest);
            barrier -= fromBarrier;
            rest -= fromBarrier;
            float fromShield = Mathf.Min(shield, rest);
            shield -= fromShield;
            rest -= fromShield;
            health -= rest;
            if (damageInfo.damageType.HasFlag(DamageType.NonLethal) && health < 1) health = Mathf.Min(1, before);
            if (body) body.OnTakeDamage();
            if (attackerBody) attackerBody.OnDamageDealt();
            var report = new DamageReport(damageInfo, this, damage);
            foreach (var receiver in onTakeDamageReceivers.ToArray()) receiver.OnTakeDamageServer(report);
            GlobalEventManager.ServerDamageDealt(report);
            if (health <= 0) Die(report);
        }

        void Die(DamageReport report)
        {
            health = 0;
            GlobalEventManager.instance.OnCharacterDeath(report);
            if (body && body.master) body.master.OnBodyDeath(body);
            var death = gameObject.FindComponent<CharacterDeathBehavior>();
            if (death) death.OnDeath();
            else Destroy(gameObject);
        }

        /// <summary>
        /// The procChainMask and nonRegen arguments are ignored here, and there is no server check.
        /// The game's Heal returns at once off the server and uses both arguments for item effects
        /// that react to healing.
        /// </summary>
        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0) return 0;
            float healed = Mathf.Min(amount, fullHealth - health);
            health += healed;
            return healed;
        }

        // A push on the body: through its motor, or else its rigidbody.
        public void TakeDamageForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (body && body.characterMotor) body.characterMotor.ApplyForce(force, alwaysApply, disableAirControlUntilCollision);
            else if (body && body.rigidbody) body.rigidbody.AddForce(force, ForceMode.Impulse);
        }

        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageTypeCombo damageType = default) =>
            TakeDamage(new DamageInfo { damage = combinedHealth + 1, attacker = killerOverride, inflictor = inflictorOverride, damageType = damageType | DamageType.BypassArmor, procCoefficient = 0 });

        protected void FixedUpdate() => ServerFixedUpdate(Time.fixedDeltaTime);

        public void ServerFixedUpdate(float deltaTime) => global::On.RoR2.HealthComponent.serverFixedUpdate.Chain<global::On.RoR2.HealthComponent.orig_ServerFixedUpdate>(
            (self, dt) => self.ServerFixedUpdateBody(dt), (h, o) => (s, dt) => h(o, s, dt))(this, deltaTime);

        /// <summary>Health regenerates at the body's regen; shield recharges (full in 2 s) once the body is out of danger; barrier decays.</summary>
        void ServerFixedUpdateBody(float deltaTime)
        {
            if (!alive || !body) return;
            if (body.regen > 0) Heal(body.regen * deltaTime, default, false);
            if (body.outOfDanger && shield < fullShield) shield = Mathf.Min(fullShield, shield + fullShield * 0.5f * deltaTime);
            if (barrier > 0) barrier = Mathf.Max(0, barrier - body.barrierDecayRate * deltaTime);
        }
    }

    public partial class GlobalEventManager : MonoBehaviour
    {
        static GlobalEventManager current;
        public static GlobalEventManager instance => current ? current : current = new GameObject("GlobalEventManager").AddComponent<GlobalEventManager>();
        public static event Action<DamageReport> onCharacterDeathGlobal, onServerDamageDealt;

        public static void ServerDamageDealt(DamageReport report)
        {
            onServerDamageDealt?.Invoke(report);
            if (report.attackerBody)
                foreach (var receiver in report.attackerBody.GetComponents<IOnDamageDealtServerReceiver>()) receiver.OnDamageDealtServer(report);
        }

        public void OnCharacterDeath(DamageReport report)
        {
            if (report.victimBody)
                foreach (var receiver in report.victimBody.GetComponents<IOnKilledServerReceiver>()) receiver.OnKilledServer(report);
            onCharacterDeathGlobal?.Invoke(report);
        }

        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) => global::On.RoR2.GlobalEventManager.onHitEnemy.Chain<global::On.RoR2.GlobalEventManager.orig_OnHitEnemy>(
            (self, info, v) => self.OnHitEnemyBody(info, v), (h, o) => (s, i, v) => h(o, s, i, v))(this, damageInfo, victim);

        /// <summary>The attacker's bleed chance, scaled by the proc coefficient, inflicts a bleed; the poison and blight flags inflict their DoTs.</summary>
        void OnHitEnemyBody(DamageInfo damageInfo, GameObject victim)
        {
            // Only bleed chance and the poison and blight damage-type flags take effect on hit in
            // this stub. The game's OnHitEnemy also applies its many on-hit items and the other
            // damage-type effects.
            if (damageInfo.procCoefficient <= 0 || damageInfo.rejected || !damageInfo.attacker || !victim) return;
            var attackerBody = damageInfo.attacker.FindComponent<CharacterBody>();
            if (!attackerBody) return;
            if (!damageInfo.procChainMask.HasProc(ProcType.BleedOnHit) && attackerBody.bleedChance > 0 && Util.CheckRoll(attackerBody.bleedChance * damageInfo.procCoefficient, attackerBody.master))
            {
                var info = new InflictDotInfo { victimObject = victim, attackerObject = damageInfo.attacker, dotIndex = DotController.DotIndex.Bleed, duration = 3f * damageInfo.procCoefficient, damageMultiplier = 1f, procChainMask = damageInfo.procChainMask };
                info.procChainMask.AddProc(ProcType.BleedOnHit);
                DotController.InflictDot(ref info);
            }
            if (damageInfo.damageType.HasFlag(DamageType.PoisonOnHit)) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Poison, 10f * damageInfo.procCoefficient);
            if (damageInfo.damageType.HasFlag(DamageType.BlightOnHit)) DotController.InflictDot(victim, damageInfo.attacker, DotController.DotIndex.Blight, 5f * damageInfo.procCoefficient);
        }

        /// <summary>
        /// The body is empty in this stub, so nothing happens here. The game's OnHitAll runs the
        /// item effects that fire on any hit, including hits that strike no enemy.
        /// </summary>
        public void OnHitAll(DamageInfo damageInfo, GameObject hitObject) { }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject, attackerObject;
        public DotController.DotIndex dotIndex;
        public float duration, damageMultiplier, totalDamage;
        public uint? maxStacksFromAttacker;
        public ProcChainMask procChainMask;
        public HurtBox hitHurtBox;
    }

    public partial class HurtBox : MonoBehaviour
    {
        public HealthComponent healthComponent;
        public bool isBullseye;
    }

    /// <summary>A victim's damage over time: each stack deals the attacker's damage times its coefficient every interval until it expires.</summary>
    public partial class DotController : NetworkBehaviour
    {
        public enum DotIndex { None = -1, Bleed, Burn, PercentBurn, Poison, Blight, SuperBleed, Helfire, Fracture, Count }

        public class DotDef
        {
            public float interval, damageCoefficient;
            public DamageColorIndex damageColorIndex;
            public BuffDef associatedBuff;
        }

        public class DotStack
        {
            public DotIndex dotIndex;
            public DotDef dotDef;
            public GameObject attackerObject;
            public float timer, totalDuration, damage;
            public DamageTypeCombo damageType;
        }

        // The game's DoTs by index; R2API's DotAPI appends the plug-in's after them.
        public static DotDef[] dotDefs =
        {
            new DotDef { interval = 0.25f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Bleed, associatedBuff = RoR2Content.Buffs.Bleeding },
            new DotDef { interval = 0.2f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Item },
            new DotDef { interval = 0.2f, damageCoefficient = 0.1f, damageColorIndex = DamageColorIndex.Item },
            new DotDef { interval = 0.333f, damageCoefficient = 0.333f, damageColorIndex = DamageColorIndex.Poison },
            new DotDef { interval = 0.333f, damageCoefficient = 0.2f, damageColorIndex = DamageColorIndex.Poison },
            new DotDef { interval = 0.25f, damageCoefficient = 0.333f, damageColorIndex = DamageColorIndex.Bleed },
            new DotDef { interval = 0.2f, damageCoefficient = 0.01f, damageColorIndex = DamageColorIndex.Item },
            new DotDef { interval = 3f, damageCoefficient = 4f, damageColorIndex = DamageColorIndex.Void },
        };
        public static DotDef GetDotDef(DotIndex dotIndex) => dotIndex >= 0 && (int)dotIndex < dotDefs.Length ? dotDefs[(int)dotIndex] : null;

        static readonly Dictionary<GameObject, DotController> controllers = new Dictionary<GameObject, DotController>();
        public GameObject victimObject;
        public List<DotStack> dotStackList = new List<DotStack>();
        readonly Dictionary<DotIndex, float> intervalTimers = new Dictionary<DotIndex, float>();
        public CharacterBody victimBody => victimObject ? victimObject.FindComponent<CharacterBody>() : null;
        public HealthComponent victimHealthComponent => victimObject ? victimObject.FindComponent<HealthComponent>() : null;

        public static DotController FindDotController(GameObject victimObject) =>
            victimObject && controllers.TryGetValue(victimObject, out var controller) && controller ? controller : null;

        public bool HasDotActive(DotIndex dotIndex) => dotStackList.Any(s => s.dotIndex == dotIndex);

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, DotIndex dotIndex, float duration = 8f, float damageMultiplier = 1f, uint? maxStacksFromAttacker = null)
        {
            var info = new InflictDotInfo { victimObject = victimObject, attackerObject = attackerObject, dotIndex = dotIndex, duration = duration, damageMultiplier = damageMultiplier, maxStacksFromAttacker = maxStacksFromAttacker };
            InflictDot(ref info);
        }

        public static void InflictDot(ref InflictDotInfo inflictDotInfo) => global::On.RoR2.DotController.inflictDot_refInflictDotInfo.Chain<global::On.RoR2.DotController.orig_InflictDot_refInflictDotInfo>(
            InflictDotBody, (h, o) => (ref InflictDotInfo i) => h(o, ref i))(ref inflictDotInfo);

        static void InflictDotBody(ref InflictDotInfo info)
        {
            if (!NetworkServer.active || !info.victimObject || !info.attackerObject) return;
            var health = info.victimObject.FindComponent<HealthComponent>();
            if (!health || !health.alive) return;
            var controller = FindDotController(info.victimObject);
            if (!controller)
            {
                controller = new GameObject("DotController").AddComponent<DotController>();
                controller.victimObject = info.victimObject;
                controllers[info.victimObject] = controller;
            }
            controller.AddDot(info.attackerObject, info.duration, info.hitHurtBox, info.dotIndex, info.damageMultiplier, info.procChainMask, info.maxStacksFromAttacker, info.totalDamage > 0 ? info.totalDamage : (float?)null, null);
        }

        public void AddDot(GameObject attackerObject, float duration, HurtBox hitHurtBox, DotIndex dotIndex, float damageMultiplier, ProcChainMask procChainMask, uint? maxStacksFromAttacker, float? totalDamage, DotIndex? preUpgradeDotIndex) =>
            global::On.RoR2.DotController.addDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1.Chain<global::On.RoR2.DotController.orig_AddDot_GameObject_float_HurtBox_DotIndex_float_ProcChainMask_Nullable1_Nullable1_Nullable1>(
                (self, a, d, hb, i, m, p, max, total, pre) => self.AddDotBody(a, d, i, m, max, total),
                (h, o) => (s, a, d, hb, i, m, p, max, total, pre) => h(o, s, a, d, hb, i, m, p, max, total, pre))(this, attackerObject, duration, hitHurtBox, dotIndex, damageMultiplier, procChainMask, maxStacksFromAttacker, totalDamage, preUpgradeDotIndex);

        void AddDotBody(GameObject attackerObject, float duration, DotIndex dotIndex, float damageMultiplier, uint? maxStacksFromAttacker, float? totalDamage)
        {
            var def = GetDotDef(dotIndex);
            if (def == null) return;
            var attackerBody = attackerObject.FindComponent<CharacterBody>();
            float tickDamage = (attackerBody ? attackerBody.damage : 0) * def.damageCoefficient * damageMultiplier;
            if (totalDamage.HasValue && def.interval > 0) duration = totalDamage.Value / (tickDamage / def.interval);
            if (maxStacksFromAttacker.HasValue)
            {
                var own = dotStackList.Where(s => s.dotIndex == dotIndex && s.attackerObject == attackerObject).OrderBy(s => s.timer).ToList();
                if (own.Count >= maxStacksFromAttacker.Value)
                {
                    own[0].timer = duration;
                    own[0].damage = tickDamage;
                    return;
                }
            }
            var stack = new DotStack { dotIndex = dotIndex, dotDef = def, attackerObject = attackerObject, timer = duration, totalDuration = duration, damage = tickDamage };
            dotStackList.Add(stack);
            if (def.associatedBuff && victimBody) victimBody.AddBuff(def.associatedBuff);
            OnDotStackAddedServer(stack);
        }

        public void OnDotStackAddedServer(DotStack dotStack) => global::On.RoR2.DotController.onDotStackAddedServer.Chain<global::On.RoR2.DotController.orig_OnDotStackAddedServer>(
            (self, stack) => { }, (h, o) => (s, d) => h(o, s, d))(this, dotStack);

        protected void FixedUpdate()
        {
            if (!victimObject || !victimHealthComponent || !victimHealthComponent.alive)
            {
                Destroy(gameObject);
                return;
            }
            float dt = Time.fixedDeltaTime;
            foreach (var group in dotStackList.GroupBy(s => s.dotIndex).ToArray())
            {
                intervalTimers.TryGetValue(group.Key, out float timer);
                timer -= dt;
                var def = group.First().dotDef;
                while (timer <= 0 && victimHealthComponent && victimHealthComponent.alive)
                {
                    timer += def.interval;
                    foreach (var stack in group.ToArray()) EvaluateDotStack(stack);
                }
                intervalTimers[group.Key] = timer;
            }
            foreach (var stack in dotStackList.ToArray())
            {
                stack.timer -= dt;
                // A stack ends on the step nearest its duration, so float steps add no tick: duration / interval ticks.
                if (stack.timer > dt / 2) continue;
                dotStackList.Remove(stack);
                if (stack.dotDef.associatedBuff && victimBody) victimBody.RemoveBuff(stack.dotDef.associatedBuff);
            }
            foreach (var key in intervalTimers.Keys.Where(k => !HasDotActive(k)).ToArray()) intervalTimers.Remove(key);
        }

        /// <summary>One tick of a stack: its damage as a DoT hit from its attacker through this controller, with no proc.</summary>
        protected virtual void EvaluateDotStack(DotStack stack)
        {
            var health = victimHealthComponent;
            if (!health) return;
            var info = new DamageInfo
            {
                attacker = stack.attackerObject,
                inflictor = gameObject,
                damage = stack.damage,
                position = victimBody ? victimBody.corePosition : victimObject.transform.position,
                procCoefficient = 0,
                damageColorIndex = stack.dotDef.damageColorIndex,
                damageType = stack.damageType | DamageType.DoT,
                dotIndex = stack.dotIndex,
            };
            health.TakeDamage(info);
        }

        protected void OnDestroy()
        {
            global::On.RoR2.DotController.onDestroy.Chain<global::On.RoR2.DotController.orig_OnDestroy>(self => { }, (h, o) => s => h(o, s))(this);
            if (victimObject) controllers.Remove(victimObject);
        }
    }
}
