/*
 * Builds a ground monster by cloning a stock body and master, swapping in a stripped vehicle model
 * with jet and drip effects, and adding contact damage plus a goo trail that hurts anything
 * crossing it. AssignPrefab creates the trail segment and trail template first, then the body and
 * master. ModifyDirectorCardAndAddInteractable reads BodyPrefab and GooTrailPrefab, so it needs
 * AssignPrefab to have run. At runtime InstantiatePotMobileDamageTrail gives each body its own
 * trail, drags it along below the body, and deactivates it on death. The trail then lets its
 * points expire and destroys itself, while EnableJetsFromSpeed toggles the jets by speed.
 */
using HG;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2.Skills;
using Spikestrip2_0.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using DralaTo.Content;
using EntityStates;

namespace DralaTo.Content
{
    public class PotMobile : MonsterBase<PotMobile>
    {
        /// <summary>
        /// Stretched particle segment shared by every trail instance, built once in AssignPrefab.
        /// </summary>
        public static GameObject GooTrailSegment;
        /// <summary>
        /// Template carrying a configured PotMobileDamageTrail; each spawned body instantiates its
        /// own copy.
        /// </summary>
        public static GameObject GooTrailPrefab;
        /// <summary>
        /// Loaded once when the class initialises; the trail segment gets a copy of it, while the
        /// drips use it directly.
        /// </summary>
        public static Material matGooTrail = SpikestripUtil.AddressablesLoad<Material>("2080ca5a40357224fb5c6b35d1e5b0e7");
        // statically typed Monster Name, access it to use this
        public override string MonsterName => "Lively Pot";

        /// <summary>
        /// Ground spawn on human-sized hull nodes for 15 director credits, with elites and boss use
        /// both allowed.
        /// </summary>
        public override void ModifySpawnCard()
        {
            base.ModifySpawnCard();
            CharacterSpawnCard.directorCreditCost = 15;
            CharacterSpawnCard.eliteRules = SpawnCard.EliteRules.Default;
            CharacterSpawnCard.forbiddenAsBoss = false;
            CharacterSpawnCard.hullSize = HullClassification.Human;
            CharacterSpawnCard.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            CharacterSpawnCard.noElites = false;
            CharacterSpawnCard.occupyPosition = false;
        }

        public override void ModifyDirectorCardAndAddInteractable()
        {
            base.ModifyDirectorCardAndAddInteractable();
            DirectorCard.selectionWeight = 1;
            DirectorCard.preventOverhead = false;
            DirectorCard.spawnDistance = DirectorCore.MonsterSpawnDistance.Standard;
            // Registers the monster as a basic monster on these stages and on two simulacrum
            // variants.
            AddMonster("Basic Monsters", "goolake");
            AddMonster("Basic Monsters", "wispgraveyard");
            AddMonster("Basic Monsters", "arena");
            AddMonster("Basic Monsters", "ancientloft");

            AddMonster("Basic Monsters", CommonStages.Simulacrum("goolake"));
            AddMonster("Basic Monsters", CommonStages.Simulacrum("ancientloft"));
            AddMonster("Basic Monsters", "drybasin");
            // Overwrites the mulch loop that AssignPrefab put on this same SfxLocator with the
            // walk loop.
            SfxLocator sfx = BodyPrefab.GetComponent<SfxLocator>();
            sfx.aliveLoopStart = "Play_clayboss_walk_loop";
            sfx.aliveLoopStop = "Stop_clayboss_walk_loop";

            // Replaces the 0.4 scale that AssignPrefab set on the same model transform.
            BodyPrefab.GetComponent<ModelLocator>().modelTransform.localScale = Vector3.one * 0.55f;

            // Each trail spawned by InstantiatePotMobileDamageTrail overwrites this value in its
            // Start with three times the body's damage.
            GooTrailPrefab.GetComponent<PotMobileDamageTrail>().damagePerSecond = 1;

        }

        public override void SetHooks()
        {
        }

        public override void AssignPrefab()
        {
            // Reuses the fire trail's segment object so PotMobileDamageTrail can stretch and
            // shrink one particle piece per trail point.
            GooTrailSegment = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/FireTrail").GetComponent<DamageTrail>().segmentPrefab, "GooTrailSegment", false);
            var psr = GooTrailSegment.GetComponent<ParticleSystemRenderer>();
            // Works on a copy so that zeroing the cutoff scroll leaves matGooTrail, which the
            // drips also use, untouched.
            psr.material = UnityEngine.Object.Instantiate(matGooTrail);
            psr.material.SetVector("_CutoffScroll", Vector4.zero);
            psr.minParticleSize = 0;
            psr.maxParticleSize = 3;
            var psystem = GooTrailSegment.GetComponent<ParticleSystem>();
            var pmain = psystem.main;
            // Slows the particles to a third and triples the segment's timer so the visual lasts
            // roughly as long as the longer trail points.
            pmain.simulationSpeed /= 3;
            GooTrailSegment.GetComponent<DestroyOnTimer>().duration *= 3;

            // Empty template; its component settings are copied into every instantiated trail.
            GooTrailPrefab = SpikestripUtil.EmptyPrefab("PotMobileGooTrail",false);
            var gooTrailComponent = GooTrailPrefab.AddComponent<PotMobileDamageTrail>();
            gooTrailComponent.damagePerSecond = 1.5f;
            gooTrailComponent.damageUpdateInterval = .2f;
            // Expired points leave their segment objects alive; those go away on their own timer
            // or with the trail object, since they are its children.
            gooTrailComponent.destroyTrailSegments = false;
            gooTrailComponent.height = 0.5f;
            // With no line renderer, every line-renderer branch in the trail is skipped.
            gooTrailComponent.lineRenderer = null;
            // A 9 s lifetime with a point every 0.5 s keeps about 18 points alive while the trail
            // is active.
            gooTrailComponent.pointLifetime = 9f;
            gooTrailComponent.pointUpdateInterval = .5f;
            gooTrailComponent.radius = 2;
            gooTrailComponent.segmentPrefab = GooTrailSegment;

            // Borrows the jet effect from the Mage model; it is cloned below so the source prefab
            // is not changed.
            var sourceJets = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/MageBody").GetComponent<ModelLocator>()
                .modelTransform.Find("MageArmature/ROOT/base/stomach/chest/JetsOn").gameObject;
            var jets = PrefabAPI.InstantiateClone(sourceJets, "PotMobileJetsOn", false);
            var drips = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/temporaryvisualeffects/CrippleEffect").transform
                .Find("Visual/Drips").gameObject, "PotMobileDrip", false);
            // Takes the vehicle model from this body prefab and clones it before editing, so the
            // original stays intact.
            var sourceModel = LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/PotMobile2Body").transform
                .Find("Model Base/mdlPotMobile").gameObject;
            var modelClone = PrefabAPI.InstantiateClone(sourceModel, "mdlPotMobileMonster", false);
            SpikestripUtil.BakeDefaultSkin(sourceModel, modelClone);
            // Strips the wheels and the model's own collider; the body clone's capsule collider
            // handles collision instead.
            GameObject.DestroyImmediate(modelClone.transform.Find("FrontWheel.L").gameObject);
            GameObject.DestroyImmediate(modelClone.transform.Find("FrontWheel.R").gameObject);
            GameObject.DestroyImmediate(modelClone.transform.Find("BackWheel.L").gameObject);
            GameObject.DestroyImmediate(modelClone.transform.Find("BackWheel.R").gameObject);
            GameObject.DestroyImmediate(modelClone.transform.Find("Collider").gameObject);
            modelClone.AddComponent<Animator>();
            modelClone.AddComponent<DestroyOnUnseen>();
            var model = modelClone.transform.Find("PotMobileBaseMesh");
            // Flips the mesh 180 degrees about the back axis and lifts it 0.3 units inside the
            // model.
            model.Rotate(Vector3.back, 180);
            model.localPosition = new Vector3(0, 0.3f, 0);
            // The contact HitBox is later parented under this hurtbox, so raising it also raises
            // the contact box.
            var hurtbox = modelClone.transform.Find("Hurtbox");
            hurtbox.localPosition = new Vector3(0, 1.1f, 0);
            var characterModel = modelClone.GetComponent<CharacterModel>();
            characterModel.baseRendererInfos = SpikestripUtil.GenerateRendererInfos(modelClone, false);
            characterModel.itemDisplayRuleSet = PotMobileIDRS.GetIDRS();
            var childLocator = modelClone.GetComponent<ChildLocator>();
            // Replaces every child entry with a single "Base" entry pointing at the mesh.
            childLocator.transformPairs = new ChildLocator.NameTransformPair[]
            {
                new ChildLocator.NameTransformPair()
                {
                    name = "Base",
                    transform = model
                }
            };
            // Parented to the mesh, so these local offsets and rotations are measured in the
            // flipped mesh's frame.
            jets.transform.SetParent(model);
            var jetsTransform = jets.transform;
            jetsTransform.localPosition = new Vector3(0,-3.1f,0.6f);
            jetsTransform.localRotation = Util.QuaternionSafeLookRotation(Vector3.down);
            jetsTransform.localScale = new Vector3(0.2f, 0.2f, 2);
            var jetsL = jetsTransform.Find("JetsL");
            jetsL.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward);
            jetsL.localPosition = new Vector3(6f, 0, 0);
            var jetsR = jetsTransform.Find("JetsR");
            jetsR.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward);
            jetsR.localPosition = new Vector3(-6f, 0, 0);
            // Overwritten later by ModifyDirectorCardAndAddInteractable.
            modelClone.transform.localScale = Vector3.one * 0.4f;
            drips.transform.SetParent(modelClone.transform);
            drips.transform.localPosition = Vector3.zero;
            var dripsRenderer = drips.GetComponent<ParticleSystemRenderer>();
            // Gives the drips the model's first found mesh and the shared goo material.
            dripsRenderer.mesh = modelClone.GetComponentInChildren<MeshFilter>().mesh;
            dripsRenderer.material = matGooTrail;
            // Body is cloned from the Lemurian body; its model is swapped out further down.
            BodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/characterbodies/LemurianBody"), "PotMobileMonsterBody", true);
            var cameraPivot = BodyPrefab.transform.Find("CameraPivot");
            cameraPivot.localPosition = Vector3.zero;
            // Each spawned body creates and drags its own trail.
            BodyPrefab.AddComponent<InstantiatePotMobileDamageTrail>();
            var hurtBoxComponent = hurtbox.GetComponent<HurtBox>();
            // The hurtbox comes from another prefab, so it must be linked to the new body's health
            // component to take damage.
            hurtBoxComponent.healthComponent = BodyPrefab.GetComponent<HealthComponent>();
            hurtBoxComponent.isSniperTarget = true;
            hurtBoxComponent.isBullseye = true;
            var body = BodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = $"POTMOBILEMONSTER_BODY_NAME";
            LanguageAPI.Add(body.baseNameToken, MonsterName);
            // Plain assignment, so any flags the cloned body had are replaced, not added to.
            body.bodyFlags = CharacterBody.BodyFlags.ImmuneToGoo;
            body.baseAcceleration = 10f;
            body.baseMoveSpeed = 18;
            // Health scales as 120 + 36 per level, so a level-3 body has 120 + 36 * 2 = 192.
            body.baseMaxHealth = 120;
            body.levelMaxHealth = 36;
            body.portraitIcon = SpikestripContent.GrooveBundle.LoadAsset<Texture>("PotMobileBody.png");
            characterModel.body = body;
            var overlay = modelClone.AddComponent<TemporaryOverlay>();
            overlay.originalMaterial = LegacyResourcesAPI.Load<Material>("materials/matClayGooDebuff");
            overlay.animateShaderAlpha = true;
            // Overlay alpha eases from 0.7 to 0.1 over 4 s, and the component is kept when the
            // overlay finishes.
            overlay.alphaCurve = AnimationCurve.EaseInOut(0f, 0.7f, 1f, 0.1f);
            overlay.duration = 4;
            overlay.destroyComponentOnEnd = false;
            overlay.inspectorCharacterModel = characterModel;

            // A height below twice the radius makes Unity treat the capsule as a sphere of radius
            // 1.
            var capsuleCollider = BodyPrefab.GetComponent<CapsuleCollider>();
            capsuleCollider.height = 1f;
            capsuleCollider.radius = 1f;
            var sfx = BodyPrefab.GetComponent<SfxLocator>();
            sfx.aliveLoopStart = "Play_clayboss_R_mulch_loop";
            sfx.aliveLoopStop = "Stop_clayboss_R_mulch_loop";
            sfx.barkSound = "Play_clayBruiser_attack2_shoot";
            // The old model transform is read before it is destroyed; the clone is then parented
            // under the model base and registered as the new model.
            var ml = BodyPrefab.GetComponent<ModelLocator>();
            var old = ml.modelTransform;
            GameObject.DestroyImmediate(old.gameObject);
            modelClone.transform.SetParent(ml.modelBaseTransform);
            ml.modelTransform = modelClone.transform;
            // Hooks the jets up to the body's speed, so they stay hidden while it moves slowly.
            var enableJets = BodyPrefab.AddComponent<EnableJetsFromSpeed>();
            enableJets.targetTransform = jets.transform;
            PotMobileSkills.RegisterSkills(BodyPrefab);
            // Monster log unlockable; its name token is registered and the unlockable is dropped
            // through DeathRewards.
            var unlockableDef = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockableDef.cachedName = "Logs.PotMobileMonsterBody.0";
            unlockableDef.displayModelPrefab = SpikestripUtil.nullModel;
            unlockableDef.nameToken = $"UNLOCKABLE_LOG_POTMOBILEMONSTER";
            unlockableDef.hidden = false;
            R2API.ContentAddition.AddUnlockableDef(unlockableDef);
            LanguageAPI.Add(unlockableDef.nameToken, "Monster Log: " + MonsterName);
            var deathRewards = BodyPrefab.GetComponent<DeathRewards>();
            deathRewards.logUnlockableDef = unlockableDef;


            // A 4-unit HitBox under the hurtbox defines the area where contact damage is applied.
            var go = new GameObject("HitBox");
            go.transform.SetParent(hurtbox);
            go.transform.localPosition = Vector3.zero;
            go.transform.localScale = Vector3.one * 4f;
            var hitBox = go.AddComponent<HitBox>();

            // ContactDamage finds its hits through this "Contact" group, which holds only the
            // single box above.
            var hitBoxGroup = modelClone.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = "Contact";
            hitBoxGroup.hitBoxes = new HitBox[1] { hitBox };

            // Deals contact damage every 0.25 s and pushes targets hard, using the hitbox group
            // above rather than a blast.
            var contactDamage = BodyPrefab.AddComponent<ContactDamage>();
            contactDamage.damageInterval = .25f;
            contactDamage.damagePerSecondCoefficient = 3 * 1f;
            contactDamage.damageType = DamageType.Generic;
            contactDamage.doBlastAttackInstead = false;
            contactDamage.pushForcePerSecond = 4000;
            contactDamage.hitBoxGroup = hitBoxGroup;

            // Master is cloned from the Lemurian master and pointed at the new body; its AI
            // drivers are then replaced.
            MasterPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/charactermasters/LemurianMaster"), "PotMobileMonsterMaster", true);
            var characterMaster = MasterPrefab.GetComponent<CharacterMaster>();
            characterMaster.bodyPrefab = BodyPrefab;

            PotMobileAI.CreateAI(MasterPrefab);

        }



        /// <summary>
        /// Activates the target while the rigidbody moves at or above threshold, and deactivates it
        /// otherwise; without a rigidbody or target it stays hidden.
        /// </summary>
        public class EnableJetsFromSpeed : MonoBehaviour
        {
            public Transform targetTransform;
            public Rigidbody rb;
            public float threshold = 5f;
            public void Start()
            {
                // Fetched once; if the body has no Rigidbody, every FixedUpdate takes the hide
                // branch.
                rb = GetComponent<Rigidbody>();
            }
            public void FixedUpdate()
            {
                if (rb && rb.velocity.magnitude >= threshold && targetTransform)
                {
                    // Checks activeSelf first so SetActive is only called when the state actually
                    // changes.
                    if (!targetTransform.gameObject.activeSelf)
                    {
                        targetTransform.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if (targetTransform && targetTransform.gameObject.activeSelf)
                        targetTransform.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Spawns a separate trail object that is not parented to the body, so the trail can
        /// outlive the body and fade out.
        /// </summary>
        public class InstantiatePotMobileDamageTrail : MonoBehaviour
        {
            /// <summary>
            /// Keeps the trail one unit below the body's origin, which is where grounded points are
            /// dropped.
            /// </summary>
            public Vector3 positionOffset = new Vector3(0, -1, 0);
            public PotMobileDamageTrail trailInstance;

            private void Start()
            {
                trailInstance = Instantiate(GooTrailPrefab, transform.position + positionOffset, Quaternion.identity).GetComponent<PotMobileDamageTrail>();
                var cb = GetComponent<CharacterBody>();
                // Read once at spawn, so later changes to the body's damage are not followed; body
                // damage 12 gives 36 per second, which is 7.2 per 0.2 s tick.
                trailInstance.damagePerSecond = 3 * cb.damage;
                // Set right after Instantiate, before the trail's Start reads it to find the
                // motor.
                trailInstance.owner = gameObject;
            }

            private void FixedUpdate()
            {
                if (trailInstance)
                {
                    // Moved every physics step so the trail's own position tracks the body.
                    trailInstance.transform.position = this.transform.position + positionOffset;
                }
            }

            /// <summary>
            /// Deactivates the trail instead of destroying it, so existing points expire naturally
            /// and the trail removes itself once empty.
            /// </summary>
            private void OnDestroy()
            {
                if(trailInstance)
                    trailInstance.active = false;
                trailInstance = null;
            }
        }

        /// <summary>
        /// Keeps timed points from oldest to newest and pins the newest to the ground under the
        /// trail. Each physics step it scales a segment between every pair of points and damages
        /// hurtboxes inside boxes along them.
        /// </summary>
        public class PotMobileDamageTrail : MonoBehaviour
        {
            [Tooltip("How often to drop a new point onto the trail.")]
            public float pointUpdateInterval = 0.2f;
            [Tooltip("How often the damage trail should deal damage.")]
            public float damageUpdateInterval = 0.2f;
            [Tooltip("The line renderer to use for display.")]
            public LineRenderer lineRenderer;
            [Tooltip("Prefab to use per segment.")]
            public GameObject segmentPrefab;
            [Tooltip("How large the radius, or width, of the damage detection should be.")]
            public float radius = 0.5f;
            [Tooltip("How large the height of the damage detection should be.")]
            public float height = 0.5f;
            [Tooltip("How long a point on the trail should last.")]
            public float pointLifetime = 3.0f;
            public bool destroyTrailSegments;
            public float damagePerSecond;
            /// <summary>
            /// Start reads owner, so it must be set before the first frame; the owner is also
            /// excluded from damage and provides the attacker team.
            /// </summary>
            public GameObject owner;
            public CharacterMotor motor;
            /// <summary>
            /// Oldest first; the last entry is the live head that follows the owner.
            /// </summary>
            public List<DamageTrail.TrailPoint> pointsList;
            /// <summary>
            /// When false, no new points are added and the head's end time stops being extended, so
            /// the trail drains and destroys itself.
            /// </summary>
            public bool active = true;
            private float localTime;
            /// <summary>
            /// Schedules advance by adding their interval instead of resetting, which keeps a
            /// steady cadence and runs both updates on the first step.
            /// </summary>
            private float nextTrailPointUpdate;
            private float nextTrailDamageUpdate;
            /// <summary>
            /// Stays Neutral until an owner is present in DoDamage.
            /// </summary>
            private TeamIndex attackerTeamIndex = TeamIndex.Neutral;
            /// <summary>
            /// Starts at zero and keeps its last value when the owner is airborne and the downward
            /// ray misses.
            /// </summary>
            private Vector3 lastGroundedPosition;
#pragma warning disable Publicizer001 // Accessing a field that is not marked with PublicAccessAttribute. Accessing this field at compile-time may fail if it is renamed, removed, or changed to be non-public.

            private void Awake()
            {
                this.pointsList = new List<DamageTrail.TrailPoint>();
            }

            private void Start()
            {
                this.motor = owner.GetComponent<CharacterMotor>();
                this.localTime = 0.0f;
            }

            private void FixedUpdate()
            {

                // When grounded, the trail's own position, one unit below the body, counts as
                // ground.
                if(motor && motor.isGrounded)
                {
                    lastGroundedPosition = transform.position;
                }
                else
                {
                    // When airborne, casts up to 500 units straight down against world geometry to
                    // find the ground.
                    if(Physics.Raycast(transform.position, Vector3.down,out RaycastHit raycastHit, 500,LayerIndex.world.mask))
                    {
                        lastGroundedPosition = raycastHit.point;
                    }
                }
                
                this.localTime += Time.fixedDeltaTime;
                if (this.localTime >= this.nextTrailPointUpdate)
                {
                    this.nextTrailPointUpdate += this.pointUpdateInterval;
                    this.UpdateTrail(this.active);
                }
                if (this.localTime >= this.nextTrailDamageUpdate)
                {
                    this.nextTrailDamageUpdate += this.damageUpdateInterval;
                    this.DoDamage();
                }
                // While active, the head point keeps pushing its end time forward, so it never
                // expires until the trail is deactivated.
                if (this.pointsList.Count > 0)
                {
                    DamageTrail.TrailPoint point = this.pointsList[this.pointsList.Count - 1];
                    point.position = this.lastGroundedPosition;
                    if (this.active)
                        point.localEndTime = this.localTime + this.pointLifetime;
                    this.pointsList[this.pointsList.Count - 1] = point;
                    if (point.segmentTransform)
                        point.segmentTransform.position = this.lastGroundedPosition;
                    if (this.lineRenderer)
                        this.lineRenderer.SetPosition(this.pointsList.Count - 1, point.position);
                    Vector3 newerPosition = this.lastGroundedPosition;
                    // Walks from newest to oldest; each segment sits halfway to the next newer
                    // position, faces it, is as long as the gap, and thins with age.
                    for (int index = this.pointsList.Count - 1; index >= 0; --index)
                    {
                        Transform segmentTransform = this.pointsList[index].segmentTransform;
                        segmentTransform.LookAt(newerPosition, Vector3.up);
                        Vector3 segment = this.pointsList[index].position - newerPosition;
                        segmentTransform.position = newerPosition + segment * 0.5f;
                        // For example, with radius 2 and a point halfway through its life,
                        // ageFraction is 0.5 and the width is 1.
                        float ageFraction = Mathf.Clamp01(Mathf.InverseLerp(this.pointsList[index].localStartTime, this.pointsList[index].localEndTime, this.localTime));
                        Vector3 localScale = new Vector3(this.radius * (1f - ageFraction), this.radius * (1f - ageFraction), segment.magnitude);
                        segmentTransform.localScale = localScale;
                        newerPosition = this.pointsList[index].position;
                    }
                }
                // Once the trail is deactivated and its last point has expired, it destroys
                // itself.
                if (pointsList.Count == 0 && !active)
                    GameObject.Destroy(gameObject);
            }

            /// <summary>
            /// Removes expired points from the front, relying on points being ordered by end time,
            /// then adds a new head if active.
            /// </summary>
            private void UpdateTrail(bool addPoint)
            {
                while (this.pointsList.Count > 0 && this.pointsList[0].localEndTime <= this.localTime)
                    this.RemovePoint(0);
                if (addPoint)
                    this.AddPoint();
                if (this.lineRenderer)
                    this.UpdateLineRenderer(this.lineRenderer);
            }

            /// <summary>
            /// Runs on the server only; each tick hits a given health component at most once,
            /// across all segments.
            /// </summary>
            private void DoDamage()
            {
                if (!NetworkServer.active || this.pointsList.Count == 0)
                    return;
                Vector3 position = this.pointsList[this.pointsList.Count - 1].position;
                HashSet<GameObject> gameObjectSet = new HashSet<GameObject>();
                if (this.owner)
                {
                    // Adding the owner first ensures the owner is never hit by its own trail.
                    gameObjectSet.Add(this.owner);
                    this.attackerTeamIndex = TeamComponent.GetObjectTeam(this.owner);
                }
                // Damage per tick is damagePerSecond times the interval, so 36 per second at 0.2 s
                // gives 7.2.
                float damagePerTick = this.damagePerSecond * this.damageUpdateInterval;
                DamageInfo damageInfo = new DamageInfo();
                damageInfo.attacker = this.owner;
                damageInfo.inflictor = this.gameObject;
                damageInfo.crit = false;
                damageInfo.damage = damagePerTick;
                damageInfo.damageColorIndex = DamageColorIndex.Default;
                damageInfo.damageType = DamageType.ClayGoo;
                damageInfo.force = Vector3.zero;
                damageInfo.procCoefficient = 0.0f;
                // Steps from the second-newest point backward, testing a box along each segment
                // between neighbouring points.
                for (int index = this.pointsList.Count - 2; index >= 0; --index)
                {
                    Vector3 from = this.pointsList[index].position;
                    Vector3 segment = from - position;
                    Vector3 halfExtents = new Vector3(this.radius, this.height, segment.magnitude);
                    Vector3 center = Vector3.Lerp(from, position, 0.5f);
                    Quaternion orientation = Util.QuaternionSafeLookRotation(segment);
                    Collider[] colliderArray = Physics.OverlapBox(center, halfExtents, orientation, LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal);
                    for (int i = 0; i < colliderArray.Length; i++)
                    {
                        HurtBox hurtBox = colliderArray[i].GetComponent<HurtBox>();
                        if (!hurtBox)
                            continue;
                        HealthComponent healthComponent = hurtBox.healthComponent;
                        if (!healthComponent)
                            continue;
                        GameObject victimObject = healthComponent.gameObject;
                        if (!gameObjectSet.Contains(victimObject))
                        {
                            gameObjectSet.Add(victimObject);
                            // Applies damage only when the friendly-fire rules allow a splash hit
                            // on that team.
                            if (FriendlyFireManager.ShouldSplashHitProceed(healthComponent, this.attackerTeamIndex))
                            {
                                damageInfo.position = colliderArray[i].transform.position;
                                healthComponent.TakeDamage(damageInfo);
                            }
                        }
                    }
                    // Moves one point back so the next box spans the following older segment.
                    position = from;
                }
            }

            /// <summary>
            /// Resizes the line to the point count and copies every point's position into it.
            /// </summary>
            private void UpdateLineRenderer(LineRenderer lineRenderer)
            {
                lineRenderer.positionCount = this.pointsList.Count;
                for (int index = 0; index < this.pointsList.Count; ++index)
                    lineRenderer.SetPosition(index, this.pointsList[index].position);
            }

            /// <summary>
            /// The new point starts at the last ground position, and its segment is parented to the
            /// trail so it is destroyed along with it.
            /// </summary>
            private void AddPoint()
            {
                DamageTrail.TrailPoint trailPoint = new DamageTrail.TrailPoint();
                trailPoint.position = lastGroundedPosition;
                trailPoint.localStartTime = this.localTime;
                trailPoint.localEndTime = this.localTime + this.pointLifetime;
                if (this.segmentPrefab)
                    trailPoint.segmentTransform = UnityEngine.Object.Instantiate<GameObject>(this.segmentPrefab, this.transform).transform;
                this.pointsList.Add(trailPoint);
            }

            /// <summary>
            /// Only destroys the segment object when destroyTrailSegments is set; otherwise it just
            /// forgets the point.
            /// </summary>
            private void RemovePoint(int pointIndex)
            {
                if (this.destroyTrailSegments && this.pointsList[pointIndex].segmentTransform)
                    UnityEngine.Object.Destroy(this.pointsList[pointIndex].segmentTransform.gameObject);
                this.pointsList.RemoveAt(pointIndex);
            }

            /// <summary>
            /// Draws a blue wire box for each segment in the editor, using the same orientation as
            /// the damage boxes.
            /// </summary>
            private void OnDrawGizmos()
            {
                Vector3 to = this.pointsList[this.pointsList.Count - 1].position;
                for (int index = this.pointsList.Count - 2; index >= 0; --index)
                {
                    Vector3 position = this.pointsList[index].position;
                    Vector3 direction = position - to;
                    Vector3 size = new Vector3(this.radius, 0.5f, direction.magnitude);
                    Vector3 center = Vector3.Lerp(position, to, 0.5f);
                    Quaternion orientation = Util.QuaternionSafeLookRotation(direction);
                    Gizmos.matrix = Matrix4x4.TRS(center, orientation, size);
                    Gizmos.color = Color.blue;
                    Gizmos.DrawWireCube(Vector3.zero, Vector3.one);
                    Gizmos.matrix = Matrix4x4.identity;
                    to = position;
                }
            }

        }
    }
}
