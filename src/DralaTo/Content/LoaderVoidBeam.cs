/*
 * Implements an alternate Loader secondary skill that fires a sustained beam and ends with a large
 * blast. The base class uses the name, description, token, prerequisite, icon, body prefab and
 * skill family overrides to register the skill. Init clones and adjusts four effect prefabs into
 * static fields, which every VoidBeam state reads afterwards. When activated, VoidBeam waits an
 * entry period scaled by attack speed. It then fires short bullet attacks on a timer while the key
 * is held, and fires one strong recoiling blast on exit.
 */
using EntityStates;
using DralaTo.BaseStates;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using Spikestrip2_0.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static DralaTo.SpikestripVoidAltSkillsBase<DralaTo.Content.LoaderVoidBeam>;

namespace DralaTo.Content;

public class LoaderVoidBeam : SpikestripVoidAltSkillsBase<LoaderVoidBeam>
{
    /// <summary>
    /// Static prefabs set once by Init and shared by every VoidBeam instance; they stay null until
    /// Init has run.
    /// </summary>
    public static GameObject beamVFXPrefab;
    public static GameObject chargeVFXPrefab;
    public static GameObject impactVFXPrefab;
    public static GameObject finalBlastTracerPrefab;

    public override string SkillName => "「Conduit」";

    /// <summary>
    /// Per-second damage is the per-shot coefficient over the base interval, 0.75 / 0.15 = 5 times
    /// damage, before attack speed; the text does not include attack speed scaling.
    /// </summary>
    public override string SkillDescription => $"Charge a <style=cIsVoid>N?ULL beam</style> for <style=cIsVoid>{SpikestripUtil.Percent(VoidBeam.damageCoefficient / VoidBeam.baseFireInterval)}% damage per second</style>. Finish with a destructive blast for <style=cIsVoid>{SpikestripUtil.Percent(VoidBeam.finalBlastDamageCoefficient)}% damage</style>.";

    public override string SkillToken => "VOIDBEAM";

    public override string PrerequisiteIdentifier => "DefeatSuperRoboBallBoss";

    public override string CharacterName => "Loader";

    public override string AchievementName => "Seas of Infinity";

    public override Sprite SkillIcon => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texVoidBeamIcon.png");

    public override GameObject OwnerBodyPrefab => SpikestripUtil.LegacyLoad<GameObject>("Prefabs/CharacterBodies/LoaderBody");

    /// <summary>
    /// Builds a new array on each read, holding only Loader's secondary skill family, so the skill
    /// is offered in that slot.
    /// </summary>
    public override SkillFamily[] SkillFamilies => new SkillFamily[]
    {
        LegacyResourcesAPI.Load<SkillFamily>("SkillDefs/LoaderBody/LoaderBodySecondaryFamily")
    };

    public override System.Type[] EntityStateTypes => new System.Type[]
    {
        typeof(VoidBeam),
    };

    /// <summary>
    /// With beginSkillCooldownOnSkillEnd set, the 5 second recharge starts when the VoidBeam state
    /// ends, so holding the beam longer delays the cooldown.
    /// </summary>
    public override SkillDef GetSkillDef()
    {
        SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();

        skillDef.activationState = new SerializableEntityStateType(typeof(VoidBeam));
        skillDef.activationStateMachineName = "Hook";
        skillDef.baseMaxStock = 1;
        skillDef.baseRechargeInterval = 5f;
        skillDef.cancelSprintingOnActivation = true;
        skillDef.interruptPriority = InterruptPriority.Any;
        skillDef.isCombatSkill = true;
        skillDef.beginSkillCooldownOnSkillEnd = true;

        return skillDef;
    }

    /// <summary>
    /// Runs the base setup first, then builds the effect prefabs; each Find here depends on the
    /// child names existing in the loaded assets.
    /// </summary>
    public override void Init()
    {
        base.Init();

        GameObject tracerAsset = Addressables.LoadAssetAsync<GameObject>("7c5959f64d841164c97c629f1c331fbb").WaitForCompletion();
        beamVFXPrefab = PrefabAPI.InstantiateClone(tracerAsset, "VoidBeamVFX", false);
        // Depth of 3 is the beam length at full range; Update multiplies this z value by the
        // fraction of maxDistance actually reached.
        beamVFXPrefab.transform.localScale = new Vector3(0.3f, 0.3f, 3f);
        Light pointLightMiddle = beamVFXPrefab.transform.Find("Point Light, Middle").GetComponent<Light>();
        pointLightMiddle.intensity = 5f;
        pointLightMiddle.range = 20f;
        Light pointLightEnd = beamVFXPrefab.transform.Find("Point Light, End").GetComponent<Light>();
        pointLightEnd.intensity = 50f;
        pointLightEnd.range = 10f;
        pointLightEnd.color = Color.magenta;
        Transform billboards = beamVFXPrefab.transform.Find("Billboards");
        // The billboards and the shake emitter are removed from the clone, so spawned beams carry
        // neither.
        Object.DestroyImmediate(billboards.gameObject);
        beamVFXPrefab.transform.Find("SwirlyTrails").localScale = new Vector3(10f, 10f, 5f);
        beamVFXPrefab.transform.Find("MuzzleRayParticles").localScale = new Vector3(3f, 3f, 1f);
        ParticleSystem glows = beamVFXPrefab.transform.Find("Glows").GetComponent<ParticleSystem>();
        ParticleSystem.MainModule glowsMain = glows.main;
        // Local scaling mode makes the glow particles follow the 5x transform scale set below.
        glowsMain.scalingMode = ParticleSystemScalingMode.Local;
        glows.transform.localScale = Vector3.one * 5f;
        Object.DestroyImmediate(beamVFXPrefab.GetComponentInChildren<ShakeEmitter>());

        Material overloadingAttackMaterial = Addressables.LoadAssetAsync<Material>("d455aa17a4e250540833bf13401ff514").WaitForCompletion();
        Material overloadingAttackMaterialOrb = Addressables.LoadAssetAsync<Material>("068112eaf347f5b4d907fe47997d589a").WaitForCompletion();
        GameObject chargeVFXAsset = Addressables.LoadAssetAsync<GameObject>("efe39d83fa295ad47be75e5df3ea1699").WaitForCompletion();
        chargeVFXPrefab = PrefabAPI.InstantiateClone(chargeVFXAsset, "VoidBeamChargeVFX", false);
        // The charge orb is reskinned with the two loaded materials, and its misc sparks child is
        // removed.
        chargeVFXPrefab.transform.Find("Base").GetComponent<ParticleSystemRenderer>().material = overloadingAttackMaterialOrb;
        chargeVFXPrefab.transform.Find("OrbCore").GetComponent<MeshRenderer>().material = overloadingAttackMaterial;
        Object.DestroyImmediate(chargeVFXPrefab.transform.Find("Sparks, Misc").gameObject);

        GameObject impactEffectAsset = Addressables.LoadAssetAsync<GameObject>("80e6c8de4aa8da245afe7802e0a4ac81").WaitForCompletion();
        impactVFXPrefab = PrefabAPI.InstantiateClone(impactEffectAsset, "VoidBeamImpactVFX", false);
        // The impact effect is enlarged, loses its nova sphere and gets an explode sound, then is
        // registered so it can be spawned as the beam bullets' hitEffectPrefab.
        impactVFXPrefab.transform.localScale = Vector3.one * 3f;
        Object.DestroyImmediate(impactVFXPrefab.transform.Find("Nova Sphere").gameObject);
        EffectComponent impactEffectComponent = impactVFXPrefab.GetComponent<EffectComponent>();
        impactEffectComponent.soundName = "Play_artifactBoss_attack1_explode";
        ContentAddition.AddEffect(impactVFXPrefab);

        Material voidCorpseDecalMat = Addressables.LoadAssetAsync<Material>("fac3e46d796cd3b44af6e7cc86d2e480").WaitForCompletion();
        GameObject baseTracer = Addressables.LoadAssetAsync<GameObject>("c9a126836debd42469629414f9d848f9").WaitForCompletion();
        finalBlastTracerPrefab = PrefabAPI.InstantiateClone(baseTracer, "VoidBeamFinalBlastTracer", false);
        // The tracer's decal gets the loaded material; VFXAttributes with priority Always lets the
        // final blast tracer spawn even when lower-priority effects would be culled.
        finalBlastTracerPrefab.GetComponentInChildren<ThreeEyedGames.Decal>().Material = voidCorpseDecalMat;
        VFXAttributes vfxAttributes = finalBlastTracerPrefab.AddComponent<VFXAttributes>();
        vfxAttributes.vfxPriority = VFXAttributes.VFXPriority.Always;
        vfxAttributes.vfxIntensity = VFXAttributes.VFXIntensity.Low;
        ContentAddition.AddEffect(finalBlastTracerPrefab);
    }

    /// <summary>
    /// Entity state for the skill: OnEnter starts sounds and visuals, FixedUpdate drives the entry
    /// and firing timers, Update stretches the beam visual each frame, and OnExit fires the final
    /// blast and cleans up.
    /// </summary>
    public class VoidBeam : BaseSkillState
    {
        /// <summary>
        /// Loaded synchronously once when the class is first used; OnEnter only plays it when the
        /// load returned an asset.
        /// </summary>
        public static LoopSoundDef lsdConstructBeam = Addressables.LoadAssetAsync<LoopSoundDef>("a4aab1b77369a9b418fd2e6e6a3a856a").WaitForCompletion();
        
        public static float baseEntryDuration = 0.3f;
        /// <summary>
        /// Example: at attack speed 1.5 the entry lasts 0.3 / 1.5 = 0.2 s, and fireInterval below
        /// is 0.15 / 1.5 = 0.1 s.
        /// </summary>
        public float entryDuration => baseEntryDuration / attackSpeedStat;
        public static float damageCoefficient = 0.75f;
        public static float finalBlastDamageCoefficient = 8f;
        public static float procCoefficient = 0.75f;
        public static float baseFireInterval = 0.15f;
        public float fireInterval => baseFireInterval / attackSpeedStat;
        public static float maxDistance = 50f;
        public static float bulletRadius = 0.5f;
        /// <summary>
        /// Only world geometry stops the beam, so characters in the path are hit without shortening
        /// it.
        /// </summary>
        public static LayerMask stopperMask = LayerIndex.world.mask;

        private Transform muzzleTransform;

        private Vector3 initialBeamScale;

        /// <summary>
        /// Counts up during the entry phase, then is reused as a countdown to the next shot.
        /// </summary>
        private float stopwatch;

        private bool hasEntered = false;
        private List<LoopSoundManager.SoundLoopPtr> loopPtrs = new List<LoopSoundManager.SoundLoopPtr>();

        private GameObject beamVFXInstance;
        private GameObject chargeVFXInstance;

        /// <summary>
        /// Raycasts from the aim origin up to 50 units against world geometry to find the end
        /// point. It then returns a ray from the muzzle toward that point. The out distance is
        /// measured from the aim origin, not from the muzzle. Example: a wall 20 units ahead gives
        /// distance 20 and an end on the wall; no hit gives 50 and the point 50 units along the
        /// aim.
        /// </summary>
        public Ray GetBeamRay(out float distance)
        {
            Ray aimRay = GetAimRay();
            Vector3 end = aimRay.GetPoint(maxDistance);
            distance = maxDistance;

            if (Physics.Raycast(aimRay.origin, aimRay.direction, out RaycastHit raycastHit, maxDistance, stopperMask))
            {
                end = raycastHit.point;
                distance = raycastHit.distance;
            }

            // Falls back to the body's own position when no MuzzleLeft child was found.
            Vector3 muzzlePos = muzzleTransform ? muzzleTransform.position : transform.position;
            return new Ray(muzzlePos, end - muzzlePos);
        }

        public override void OnEnter()
        {
            base.OnEnter();
            muzzleTransform = FindModelChild("MuzzleLeft");
            PlayAnimation("Grapple", "FireHookIntro");
            if (lsdConstructBeam)
            {
                // The same loop is started twice; both handles are kept so OnExit can stop each
                // one.
                loopPtrs.Add(LoopSoundManager.PlaySoundLoopLocal(gameObject, lsdConstructBeam));
                loopPtrs.Add(LoopSoundManager.PlaySoundLoopLocal(gameObject, lsdConstructBeam));
            }
            // Visuals are only created with a muzzle; without one, Update skips the beam and
            // OnExit has nothing to kill.
            if (muzzleTransform)
            {
                beamVFXInstance = Instantiate(beamVFXPrefab, muzzleTransform.position, muzzleTransform.rotation);
                // Both scale curves last exactly the entry duration, so the visuals finish growing
                // when firing begins.
                beamVFXInstance.GetComponentInChildren<ObjectScaleCurve>().timeMax = entryDuration;
                // Recorded so Update can rescale depth from the original size instead of
                // compounding each frame.
                this.initialBeamScale = beamVFXInstance.transform.localScale;
                chargeVFXInstance = Instantiate(chargeVFXPrefab, muzzleTransform);
                chargeVFXInstance.GetComponent<ObjectScaleCurve>().timeMax = entryDuration;
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterBody.SetAimTimer(2f);
            // Refreshed every tick, so attack speed changes during the beam shorten or lengthen
            // the fire interval at once.
            attackSpeedStat = characterBody.attackSpeed;

            if (!hasEntered)
            {
                stopwatch += Time.fixedDeltaTime;
                if (stopwatch >= entryDuration)
                {
                    // Resetting to zero makes the first post-entry tick drive the stopwatch
                    // negative, so the first shot fires right after entry.
                    stopwatch = 0f;
                    PlayAnimation("Grapple", "FireHookLoop");
                    hasEntered = true;
                }
            }
            else
            {
                stopwatch -= Time.fixedDeltaTime;
                if (stopwatch <= 0f)
                {
                    // Adding the interval instead of assigning it carries over leftover time,
                    // keeping the average rate; at most one shot fires per tick even if the
                    // interval is shorter.
                    stopwatch += fireInterval;
                    FireBullet();
                }

                // Only the authority checks the key, and only after entry. A tap still plays the
                // full entry, then fires one shot and ends on the next tick, which triggers the
                // blast in OnExit.
                if (isAuthority && !IsKeyDownAuthority())
                {
                    outer.SetNextStateToMain();
                }
            }
        }
        
            
        /// <summary>
        /// Example: a wall 25 units away gives lengthFraction 0.5, so depth becomes 3 × 0.5 = 1.5
        /// from the prefab's initial scale.
        /// </summary>
        public override void Update()
        {
            base.Update();
            if (beamVFXInstance)
            {
                Ray beamRay = GetBeamRay(out float distance);
                float lengthFraction = distance / maxDistance;
                beamVFXInstance.transform.SetPositionAndRotation(beamRay.origin, Util.QuaternionSafeLookRotation(beamRay.direction));
                beamVFXInstance.transform.localScale = new Vector3(initialBeamScale.x, initialBeamScale.y, initialBeamScale.z * lengthFraction);
            }
        }

        public void FireBullet()
        {
            // Clears sprinting on every shot, on all peers, so the body cannot sprint while
            // beaming.
            characterBody.isSprinting = false;
            if (isAuthority)
            {
                // The bullet starts at the muzzle but uses the distance from the aim origin as its
                // range, with the same world-only stopper mask as the visual.
                Ray beamRay = GetBeamRay(out float distance);
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = beamRay.origin,
                    aimVector = beamRay.direction,
                    minSpread = 0f,
                    damage = damageCoefficient * damageStat,
                    force = 200f,
                    muzzleName = "MuzzleLeft",
                    hitEffectPrefab = impactVFXPrefab,
                    isCrit = RollCrit(),
                    radius = bulletRadius,
                    falloffModel = BulletAttack.FalloffModel.None,
                    stopperMask = stopperMask,
                    procCoefficient = procCoefficient,
                    maxDistance = distance,
                    smartCollision = true,
                    damageColorIndex = DamageColorIndex.Void
                }.Fire();
            }
        }

        /// <summary>
        /// Runs on any exit, including interruption, so the final blast always fires once the state
        /// ends; sound loops are stopped, and visual references are cleared after being killed.
        /// </summary>
        public override void OnExit()
        {
            base.OnExit();
            FinalBlast();
            for(int i = 0; i < loopPtrs.Count; i++)
            {
                LoopSoundManager.StopSoundLoopLocal(loopPtrs[i]);
            }
            PlayAnimation("Grapple", "FireHookExit");
            if (beamVFXInstance)
            {
                VfxKillBehavior.KillVfxObject(beamVFXInstance);
                beamVFXInstance = null;
            }
            if(chargeVFXInstance)
            {
                VfxKillBehavior.KillVfxObject(chargeVFXInstance);
                chargeVFXInstance = null;
            }
        }

        /// <summary>
        /// The sound plays on every peer, but the attack and recoil run only on the authority. The
        /// blast uses the raw aim ray, not the muzzle beam ray, with 100 range, radius 2, 8x damage
        /// and proc coefficient 1.
        /// </summary>
        public void FinalBlast()
        {
            Util.PlaySound("Play_voidRaid_m1_shoot", gameObject);
            if (isAuthority)
            {
                Ray aimRay = GetAimRay();
                new BulletAttack
                {
                    owner = gameObject,
                    weapon = gameObject,
                    origin = aimRay.origin,
                    aimVector = aimRay.direction,
                    minSpread = 0f,
                    damage = finalBlastDamageCoefficient * damageStat,
                    force = 1000f,
                    muzzleName = "MuzzleLeft",
                    hitEffectPrefab = null,
                    isCrit = RollCrit(),
                    radius = 2f,
                    falloffModel = BulletAttack.FalloffModel.None,
                    stopperMask = stopperMask,
                    procCoefficient = 1f,
                    maxDistance = 100f,
                    smartCollision = true,
                    tracerEffectPrefab = finalBlastTracerPrefab,
                    damageColorIndex = DamageColorIndex.Void
                }.Fire();

                if (characterMotor)
                {
                    // Pushes the body opposite the aim direction; scaling by the motor's mass
                    // keeps the push from depending on the body's weight.
                    characterMotor.ApplyForce(-20f * characterMotor.mass * aimRay.direction, false, true);
                }
            }
        }

        /// <summary>
        /// Only states with Pain priority or higher can interrupt the beam, and doing so still
        /// fires the blast through OnExit.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Pain;
        }
    }
}
