/*
 * Sets up a body prefab so that it spawns, fights and dies through four custom entity states, and
 * builds the visual effect used by its jump. RegisterSkills must run once on the prefab before
 * use. It registers the states, points the death behaviour and the "Body" state machine at them,
 * and fills the first two GenericSkill slots with one-variant families for suicide and jump. Using
 * the suicide skill kills the body on the server, and the death behaviour then enters
 * PotMobileDeath. That state waits for a charge time and then fires a blast. The jump reads the
 * effect built here through the static jumpEffect field.
 */
using EntityStates;
using EntityStates.Destructible;
using R2API;
using RoR2;
using RoR2.Skills;
using Spikestrip2_0.Core;
using UnityEngine;
using UnityEngine.Networking;

namespace DralaTo.Content
{
    /// <summary>
    /// The static fields are null until RegisterSkills assigns them.
    /// </summary>
    public class PotMobileSkills
    {
        public static SkillFamily suicideSkillFamily;
        public static SkillDef    suicideSkillDef;

        public static SkillFamily jumpSkillFamily;
        public static SkillDef    jumpSkillDef;

        public static GameObject jumpEffect;

        /// <summary>
        /// Expects bodyPrefab to carry a CharacterDeathBehavior, an EntityStateMachine named "Body"
        /// and at least two GenericSkill components. If any is missing, it fails with a null or
        /// index exception partway through.
        /// </summary>
        public static void RegisterSkills(GameObject bodyPrefab)
        {
            // The states are registered with R2API content first, so the state types assigned
            // below can be resolved. The out results are discarded.
            ContentAddition.AddEntityState(typeof(PotMobileDeath), out _);
            ContentAddition.AddEntityState(typeof(PotMobileSuicide), out _);
            ContentAddition.AddEntityState(typeof(PotMobileJump), out _);
            ContentAddition.AddEntityState(typeof(PotMobileSpawn), out _);

            CharacterDeathBehavior cdb = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // A body killed by any means, including the suicide skill, goes through
            // PotMobileDeath.
            cdb.deathState = new SerializableEntityStateType(typeof(PotMobileDeath));

            EntityStateMachine ESM = EntityStateMachine.FindByCustomName(bodyPrefab, "Body");
            // Every new instance of the body starts in PotMobileSpawn, which raises the model into
            // place.
            ESM.initialStateType = new SerializableEntityStateType(typeof(PotMobileSpawn));

            suicideSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            suicideSkillDef.activationState = new SerializableEntityStateType(typeof(PotMobileSuicide));
            // Both skills run on the "Weapon" machine, so they never replace the "Body" machine's
            // state. The body must have a machine with that name.
            suicideSkillDef.activationStateMachineName = "Weapon";
            suicideSkillDef.isCombatSkill = true;

            SkillFamily.Variant suicideVariant = new SkillFamily.Variant
            {
                skillDef = suicideSkillDef    
            };

            suicideSkillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            suicideSkillFamily.variants = new SkillFamily.Variant[]
            {
                suicideVariant
            };

            // Takes the first GenericSkill in component order. The secondary below takes the
            // second, so the order of components on the prefab decides which slot gets which
            // skill.
            GenericSkill primarySkill = bodyPrefab.GetComponents<GenericSkill>()[0];
            // The family is written straight into the serialized field because this is the prefab,
            // before any instance exists.
            primarySkill._skillFamily = suicideSkillFamily;
            primarySkill.skillName = "Suicide";

            jumpSkillDef = ScriptableObject.CreateInstance<SkillDef>();
            jumpSkillDef.activationState = new SerializableEntityStateType(typeof(PotMobileJump));
            jumpSkillDef.activationStateMachineName = "Weapon";
            // Only the jump sets a cooldown (4 seconds). The suicide skill keeps the SkillDef
            // default.
            jumpSkillDef.baseRechargeInterval = 4f;
            jumpSkillDef.isCombatSkill = true;

            SkillFamily.Variant jumpVariant = new SkillFamily.Variant
            {
                skillDef = jumpSkillDef
            };

            jumpSkillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            jumpSkillFamily.variants = new SkillFamily.Variant[]
            {
                jumpVariant
            };

            GenericSkill secondarySkill = bodyPrefab.GetComponents<GenericSkill>()[1];
            secondarySkill._skillFamily = jumpSkillFamily;
            secondarySkill.skillName = "Jump";

            // Families and defs are registered only after they are fully built and assigned.
            ContentAddition.AddSkillFamily(suicideSkillFamily);
            ContentAddition.AddSkillDef(suicideSkillDef);

            ContentAddition.AddSkillFamily(jumpSkillFamily);
            ContentAddition.AddSkillDef(jumpSkillDef);

            // Clones a stock grenade explosion effect. Passing false leaves the clone out of
            // network registration. The two child lookups that follow throw if a child with that
            // name is missing.
            jumpEffect = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/omnieffect/OmniExplosionVFXCommandoGrenade"), "PotMobileJumpExplosion", false);
            GameObject.DestroyImmediate(jumpEffect.transform.Find("Nova Sphere").gameObject);
            GameObject.DestroyImmediate(jumpEffect.transform.Find("Nova Sphere (1)").gameObject);

            Light light = jumpEffect.GetComponentInChildren<Light>();
            // Only the first Light found among the children is recoloured, using the components
            // 207, 135, 0.
            light.color = SpikestripUtil.ColorRGB(207, 135, 0);

            // The effect is registered so that EffectManager can spawn it on other peers when
            // PotMobileJump transmits it.
            ContentAddition.AddEffect(jumpEffect);
        }

        /// <summary>
        /// The death state triggers an explosion. Because auto-destroy is off, this state destroys
        /// the body and model itself.
        /// </summary>
        public class PotMobileDeath : GenericCharacterDeath
        {
            public static float chargeDuration;
            /// <summary>
            /// Blast settings. Example: a damageStat of 12 gives 12 × 5 = 60 damage at the centre,
            /// falling off linearly to the 12-unit edge.
            /// </summary>
            public static float explosionRadius = 12f;
            public static float explosionDamageCoefficient = 5f;
            public static float explosionProcCoefficient = 2f;
            public static float explosionForce = 200f;

            public override bool shouldAutoDestroy => false;

            public override void OnEnter()
            {
                base.OnEnter();
                // With no cached model there is nothing to show. The server destroys the body at
                // once, and ExplodeServer would also skip the blast.
                if (!cachedModelTransform)
                {
                    if (NetworkServer.active)
                    {
                        DestroyBodyAsapServer();
                    }
                }
                else if (ExplosivePotDeath.chargePrefab)
                {
                    // The charge prefab is parented to the body, so it follows the body until the
                    // body is destroyed.
                    GameObject.Instantiate(ExplosivePotDeath.chargePrefab, base.transform);
                }
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // The wait uses ExplosivePotDeath.chargeDuration, not this class's own field.
                if (base.fixedAge >= ExplosivePotDeath.chargeDuration)
                {
                    if (NetworkServer.active)
                    {
                        ExplodeServer();
                        DestroyBodyAsapServer();
                    }
                    // DestroyModel runs on every peer, so clients also remove the model locally.
                    // Only the server deals damage and destroys the body.
                    DestroyModel();
                }
            }

            private void ExplodeServer()
            {
                if (cachedModelTransform)
                {
                    if (ExplosivePotDeath.explosionEffectPrefab)
                    {
                        // The effect's scale equals the blast radius (12). Passing true transmits
                        // it to clients.
                        EffectManager.SpawnEffect(ExplosivePotDeath.explosionEffectPrefab, new EffectData
                        {
                            origin = base.transform.position,
                            scale = explosionRadius,
                            rotation = Quaternion.identity
                        }, true);
                    }
                    // Hits the body's own team according to BlastAttack's team rules. NeverHitSelf
                    // keeps the blast off this body. Hits apply ClayGoo.
                    new BlastAttack
                    {
                        attacker = base.gameObject,
                        baseDamage = this.damageStat * explosionDamageCoefficient,
                        radius = explosionRadius,
                        falloffModel = BlastAttack.FalloffModel.Linear,
                        procCoefficient = explosionProcCoefficient,
                        teamIndex = teamComponent.teamIndex,
                        damageType = DamageType.ClayGoo,
                        position = base.transform.position,
                        baseForce = explosionForce,
                        attackerFiltering = AttackerFiltering.NeverHitSelf
                    }.Fire();
                }
            }

            /// <summary>
            /// Vehicle is a high priority, so ordinary skill and state changes cannot interrupt the
            /// death sequence.
            /// </summary>
            public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
        }

        /// <summary>
        /// Kills the body through its health component. The death state then runs from the death
        /// behaviour.
        /// </summary>
        public class PotMobileSuicide : BaseState
        {
            public override void OnEnter()
            {
                base.OnEnter();
                // Only the server may apply the kill. On other peers the state enters and does
                // nothing.
                if (healthComponent && NetworkServer.active)
                {
                    healthComponent.Suicide();
                }
            }
            public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Fires a small ClayGoo blast at the body and pushes it upward, then returns to the main
        /// state after 0.5 seconds.
        /// </summary>
        public class PotMobileJump : BaseState
        {
            /// <summary>
            /// The value is copied from PotMobileSkills.jumpEffect once, when this class's static
            /// fields are initialized. If it is null at that point, Explode skips the visual but
            /// still fires the blast.
            /// </summary>
            public static GameObject explosionEffectPrefab = PotMobileSkills.jumpEffect;
            public static float duration = 0.5f;
            public static float explosionRadius = 4f;
            public static float explosionDamageCoefficient = 3f;
            public static float explosionProcCoefficient = 1f;
            public static float explosionForce = 200f;

            public override void OnEnter()
            {
                base.OnEnter();
                // Only the authority runs Explode, so the blast and the push happen once rather
                // than once per peer.
                if (base.isAuthority)
                {
                    Explode();
                }
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                if (base.isAuthority && base.fixedAge >= duration)
                {
                    outer.SetNextStateToMain();
                }
            }

            private void Explode()
            {
                if (explosionEffectPrefab)
                {
                    // The effect is drawn at 1.5 times the blast radius: 4 × 1.5 = 6.
                    EffectManager.SpawnEffect(explosionEffectPrefab, new EffectData
                    {
                        origin = base.transform.position,
                        scale = explosionRadius * 1.5f,
                        rotation = Quaternion.identity
                    }, true);
                }
                // Damage is 3 × damageStat. For example, a damageStat of 12 gives 36 at the
                // centre, falling off linearly over 4 units.
                new BlastAttack
                {
                    attacker = base.gameObject,
                    baseDamage = damageStat * explosionDamageCoefficient,
                    radius = explosionRadius,
                    falloffModel = BlastAttack.FalloffModel.Linear,
                    procCoefficient = explosionProcCoefficient,
                    teamIndex = this.teamComponent.teamIndex,
                    damageType = DamageType.ClayGoo,
                    position = base.transform.position,
                    baseForce = explosionForce,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
                if (base.characterMotor)
                {
                    // The upward force is scaled by the motor's mass. For example, a mass of 100
                    // gives a force of 2000 along Vector3.up.
                    base.characterMotor.ApplyForce(Vector3.up * base.characterMotor.mass * 20f, false, false);
                }
            }

            public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
        }

        /// <summary>
        /// Raises the model from 5 units below its resting position over 2 seconds along an
        /// ease-in-out curve, then hands over to the main state.
        /// </summary>
        public class PotMobileSpawn : BaseState
        {
            public static float duration = 2f;
            /// <summary>
            /// The curve maps progress 0 to 1 onto eased progress 0 to 1.
            /// </summary>
            public static AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            private Vector3 startPositionVector;
            private Vector3 endPositionVector;

            private Vector3 startRotationVector;
            private Vector3 endRotationVector;

            private Transform mdlTransform;

            public override void OnEnter()
            {
                base.OnEnter();
                if (base.characterBody)
                {
                    // The spawn effect is spawned locally at the feet and not transmitted. Each
                    // peer entering this state spawns its own copy.
                    EffectManager.SpawnEffect(LegacyResourcesAPI.Load<GameObject>("prefabs/effects/ClayBruiserSpawnEffect"), new EffectData
                    {
                        origin = base.characterBody.footPosition,
                        scale = 1f,
                        rotation = Quaternion.identity
                    }, false);
                }
                this.mdlTransform = base.GetModelBaseTransform();
                if (this.mdlTransform)
                {
                    // The resting position is taken from the model as it was at entry. OnExit
                    // restores exactly this value.
                    this.endPositionVector = this.mdlTransform.localPosition;
                    // Example: a resting localPosition of (0, 0, 0) gives a start of (0, -5, 0).
                    this.startPositionVector = this.endPositionVector + new Vector3(0f, -5f, 0f);
                }
            }

            public override void Update()
            {
                base.Update();
                if (this.mdlTransform)
                {
                    // Runs every frame. Example: a fixedAge of 1 gives 1 / 2 = 0.5, which the
                    // symmetric curve maps to 0.5, placing the model 2.5 units below rest. The
                    // curve is evaluated past its last key once fixedAge exceeds 2, and its
                    // default wrap mode clamps the result to 1.
                    float progress = PotMobileSkills.PotMobileSpawn.curve.Evaluate(base.fixedAge / PotMobileSkills.PotMobileSpawn.duration);
                    this.mdlTransform.localPosition = Vector3.Lerp(this.startPositionVector, this.endPositionVector, progress);
                }
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // Only the authority ends the state. Other peers leave when the state machine
                // syncs.
                if (base.isAuthority && base.fixedAge >= PotMobileSkills.PotMobileSpawn.duration)
                {
                    this.outer.SetNextStateToMain();
                }
            }

            public override void OnExit()
            {
                base.OnExit();
                if (this.mdlTransform)
                {
                    // Snaps the model to rest if the state exits early or the last frame stopped
                    // short of progress 1.
                    this.mdlTransform.localPosition = this.endPositionVector;
                }
            }

            public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
        }
    }
}
