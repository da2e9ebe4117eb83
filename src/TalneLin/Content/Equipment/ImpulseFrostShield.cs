/*
 * Adds an equipment that freezes and damages the enemy the player is aiming at, but only if that
 * enemy has been in combat very recently. Each holder gets an ImpulseFrostTargeter, which picks a
 * target each refresh and keeps the targetIsValid and forceTargetIsValid flags. On the server
 * those flags come from the target's outOfCombatStopwatch; a client instead sends the chosen body
 * to the server in a network message. Pressing the equipment is hooked so that, for this equipment
 * only, a message goes to the server instead of the normal execute command. OnActivationServer
 * then reads the flags, applies the freeze and damage, and reports whether the use counts.
 */
using EntityStates;
using TalneLin.Core;
using TalneLin.Networking;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using Spikestrip2_0.Core;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using static TalneLin.Core.SyneRelPlugin;

namespace TalneLin.Content.Equipment
{
    public class ImpulseFrostShield : EquipmentBase<ImpulseFrostShield>
    {
        /// <summary>
        /// Filled in Init by looking up EquipmentName. Several properties below read from it, so
        /// they must not be read before Init or after a failed lookup, when it is null.
        /// </summary>
        public static SSEquipBaseSO scriptableObject;

        public override string EquipmentName => "Impulse Frost Shield";

        public override string EquipmentToken => scriptableObject.EquipToken;

        public override string EquipmentPickup => scriptableObject.EquipPickup;

        public override string EquipmentDescription => scriptableObject.EquipDescription;

        public override string EquipmentLore => "";

        public override Sprite EquipmentIcon => scriptableObject.Icon;

        /// <summary>
        /// The targeter component added to holders; the hook and OnActivationServer both fetch it
        /// from the equipment slot.
        /// </summary>
        public override System.Type EquipmentBehaviour => typeof(ImpulseFrostTargeter);

        public override float Cooldown => scriptableObject.Cooldown;

        public class ImpulseFrostTargeter : EquipmentSingleTargetBehaviour
        {
            /// <summary>
            /// Maps Unity instance IDs to targeters so one can be found by ID. Entries are added in
            /// OnAwake, and Dictionary.Add throws if an ID is added twice.
            /// </summary>
            public static Dictionary<int, ImpulseFrostTargeter> instances = new Dictionary<int, ImpulseFrostTargeter>();
            /// <summary>
            /// Written on the server each time the indicator refreshes; the client branch of
            /// GetTargetIndicatorPrefab never writes it.
            /// </summary>
            public bool targetIsValid;
            /// <summary>
            /// Treated as valid by both the indicator and activation, and cleared by a successful
            /// activation, so one forced validity covers one use.
            /// </summary>
            public bool forceTargetIsValid;
            /// <summary>
            /// Targets up to 225 units away inside a 10 degree cone, sorted by angle so the enemy
            /// nearest the crosshair wins.
            /// </summary>
            public override float MaxDistance => 225f;
            public override float MaxAngleFilter => 10f;
            public override BullseyeSearch.SortMode SortMode => BullseyeSearch.SortMode.Angle;
            public override EquipmentTargetBase.TargetOption TargetType => TargetOption.Enemy;
            public override void OnAwake()
            {
                base.OnAwake();
                // Registers under GetInstanceID() once the base setup has run.
                instances.Add(GetInstanceID(), this);
            }
            public void OnDestroy()
            {
                instances.Remove(GetInstanceID());
            }
            public override GameObject GetTargetIndicatorPrefab(EquipmentSlot.UserTargetInfo info)
            {
                // All three links are required. If the hurt box has no health component or body,
                // the flags are left as they were and the returned crosshair reflects the last
                // result.
                if (info.hurtBox && info.hurtBox.healthComponent && info.hurtBox.healthComponent.body)
                {
                    if (NetworkServer.active)
                    {
                        // Read by reflection from the body's private field. A value of 0.5 passes
                        // and 0.8 fails the 0.75 limit.
                        bool targetResult = info.hurtBox.healthComponent.body.GetFieldValue<float>("outOfCombatStopwatch") <= 0.75f;
                        // Plays the lock-on sound only on a change from invalid to valid, so it
                        // sounds once per acquisition rather than on every refresh.
                        if (targetResult && !targetIsValid)
                        {
                            Util.PlaySound("Play_engi_seekerMissile_lockOn", base.body.gameObject);
                        }
                        targetIsValid = targetResult;
                    }
                    else
                    {
                        // The server holds the state needed to judge, so the client sends its
                        // NetworkIdentity and the target's body object. The crosshair returned
                        // below uses whatever the local flags currently hold.
                        var msg = new IFSClientTargetRequestNetworkMessage()
                        {
                            targeterInstance = gameObject.GetComponent<NetworkIdentity>(),
                            bodyGameObject = info.hurtBox.healthComponent.body.gameObject
                        };
                        msg.Send(NetworkDestination.Server);
                    }
                }
                // The crosshair prefabs come from the statically imported SyneRelPlugin.
                if (targetIsValid || forceTargetIsValid) return crosshairIFSActive;
                else return crosshairIFSInactive;
            }
        }

        public override void Init()
        {
            // Hooks the execute command so this equipment's presses can be diverted before the
            // default path runs.
            On.RoR2.EquipmentSlot.CallCmdExecuteIfReady += EquipmentSlot_CallCmdExecuteIfReady;		
            // TryGetValue leaves scriptableObject null when no entry matches this name.
            SyneRelPlugin.equipBaseScriptableObjects.TryGetValue(EquipmentName, out scriptableObject);

            // Unity object truthiness, so a missing or destroyed asset takes the warning branch.
            if (scriptableObject)
            {
                EquipmentPickupModel = scriptableObject.pickupObject;
                EquipmentDisplayModel = scriptableObject.displayObject;

                PlasmaLog.Log("Found associated ScriptableObject for EquipBase " + EquipmentName);
            }
            else
            {
                PlasmaLog.LogWarn("Missing associated ScriptableObject for EquipBase " + EquipmentName);
            }
            // Runs after the pickup and display models have been assigned, or left unset on a
            // failed lookup.
            base.Init();
        }

        void EquipmentSlot_CallCmdExecuteIfReady(On.RoR2.EquipmentSlot.orig_CallCmdExecuteIfReady orig, EquipmentSlot self, EquipmentSlot.NetUserTargetInfo netUserTargetInfo)
        {
            // Only this equipment is diverted; every other equipment falls through to orig.
            if (self.equipmentIndex == EquipmentDef.equipmentIndex)
            {
                var targeter = self.GetComponent<ImpulseFrostTargeter>();

                // Sends the client's current targetIsValid along with the slot's identity, so the
                // server sees the client's view of validity.
                var msg = new IFSACtivateEquipmentNetworkMessage()
                {
                    targeterInstance = self.gameObject.GetComponent<NetworkIdentity>(),
                    isValid = targeter.targetIsValid
                };
                msg.Send(NetworkDestination.Server);
                // Returning here skips orig, so for this equipment the built-in execute command is
                // never sent.
                return;
            }

            orig(self, netUserTargetInfo);
        }

        public override void AssignEquipmentValues()
		{
		}

        /// <summary>
        /// Returns true after a valid freeze, and also true for an invalid target whose stopwatch
        /// exceeds 1.1. It returns false when there is no target or the target fought within 1.1
        /// seconds.
        /// </summary>
        public override bool OnActivationServer(EquipmentSlot equipmentSlot)
        {
            var behaviour = equipmentSlot.GetComponent<ImpulseFrostTargeter>();
            // Each link is checked before use, since the current target may have no hurt box or
            // health component.
            if (behaviour.currentTarget.hurtBox) if (behaviour.currentTarget.hurtBox.healthComponent)
            {
                var healthComponent = behaviour.currentTarget.hurtBox.healthComponent;
                if (healthComponent) if (healthComponent.body)
                {
                    // Read before the branch, but used only by the invalid branch's threshold.
                    float stopwatchValue = healthComponent.body.GetFieldValue<float>("outOfCombatStopwatch");
                    if (behaviour.targetIsValid || behaviour.forceTargetIsValid)
                    {
                        // Cleared before anything else so the forced flag is spent even if a later
                        // step fails.
                        behaviour.forceTargetIsValid = false;
                        var targetStateMachine = EntityStateMachine.FindByCustomName(healthComponent.body.gameObject, "Body");
                        var targetWeaponState = EntityStateMachine.FindByCustomName(healthComponent.body.gameObject, "Weapon");
                        // Interrupts the Body machine with a 4 second FrozenState at Frozen
                        // priority. The Weapon machine is reset to its main state so any attack in
                        // progress ends.
                        if (targetStateMachine) targetStateMachine.SetInterruptState(new FrozenState { freezeDuration = 4 }, InterruptPriority.Frozen);
                        if (targetWeaponState) targetWeaponState.SetNextStateToMain();
                        Util.PlaySound("Play_mage_m2_shoot", equipmentSlot.characterBody.gameObject);
                        Util.PlaySound("Play_wCrit", healthComponent.gameObject);
                        // Deals a tenth of total health and shield: 500 health plus 100 shield
                        // gives 60. NonLethal keeps the target alive, proc coefficient 0 triggers
                        // no on-hit effects, and zero force means no knockback.
                        healthComponent.TakeDamage(new DamageInfo
                        {
                            damage = healthComponent.fullCombinedHealth / 10,
                            crit = false,
                            inflictor = equipmentSlot.characterBody.gameObject,
                            attacker = equipmentSlot.characterBody.gameObject,
                            force = Vector3.zero,
                            position = healthComponent.transform.position,
                            procCoefficient = 0,
                            damageType = DamageType.NonLethal,
                            damageColorIndex = DamageColorIndex.Item
                        });
                        // Spawns the freeze effect sized to the body's bestFitRadius at the
                        // target, with transmit true so clients spawn it too.
                        EffectManager.SpawnEffect(freezeEffectIFS, new EffectData { scale = healthComponent.body.bestFitRadius, origin = healthComponent.transform.position }, transmit: true);
                        return true;
                    }
                    else
                    {
                        // For example, a stopwatch of 0.9 returns false and 2.0 returns true.
                        if (stopwatchValue <= 1.1f) return false;
                        else return true;
                    }
                }
            }    
            return false;
        }

        /// <summary>
        /// Each entry attaches EquipmentDisplayModel as a parented prefab to a named child
        /// transform of one character model, with its own offset, rotation and scale. Add throws if
        /// a model key is repeated.
        /// </summary>
        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
			itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(0.00986f, 0.16259f, -0.05033f),
					localAngles = new Vector3(0.15186f, 359.96670f, 88.39442f),
					localScale = new Vector3(0.10360f, 0.10360f, 0.10360f)
				}
			});
			itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(0.00125f, 0.14577f, -0.06114f),
					localAngles = new Vector3(356.11690f, 358.93970f, 105.28590f),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					// A large model, so it uses full scale and mounts on the right forearm.
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmR",
					localPos = new Vector3(-0.15085f, 2.33217f, 0.72157f),
					localAngles = new Vector3(354.14470f, 180.00000f, 90),
					localScale = new Vector3(1, 1, 1)
				}
			});
			itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(0.02823f, 0.13761f, -0.05102f),
					localAngles = new Vector3(356.70650f, 0, 90),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "UpperArmL",
					localPos = new Vector3(0.06414f, 0.18576f, 0.00454f),
					localAngles = new Vector3(355.19560f, 275.69260f, 90),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmR",
					localPos = new Vector3(0.00610f, 0.16259f, -0.09576f),
					localAngles = new Vector3(356.41010f, 0, 90),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					// This model mounts the display on a front foot at 0.25 scale.
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "FootFrontL",
					localPos = new Vector3(-0.00014f, 0.48531f, -0.20350f),
					localAngles = new Vector3(0, 0, 90),
					localScale = new Vector3(0.25000f, 0.25000f, 0.25000f)
				}
			});
			itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "MechLowerArmL",
					localPos = new Vector3(0.02135f, 0.35605f, -0.14987f),
					localAngles = new Vector3(0.00000f, 0, 97.81449f),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(-1.15393f, 1.72311f, 0.13479f),
					localAngles = new Vector3(4.02749f, 107.60410f, 91.27666f),
					localScale = new Vector3(0.80125f, 0.80125f, 0.80125f)
				}
			});
			itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(-0.02971f, 0.10757f, -0.06635f),
					localAngles = new Vector3(355.54420f, 37.41209f, 88.19579f),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(-0.03f, 0.10113f, -0.04034f),
					localAngles = new Vector3(359.17600f, 38.95728f, 85.88149f),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					// The largest model uses a 1.75 scale.
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(-0.25123f, 1.24000f, 1.28747f),
					localAngles = new Vector3(355.34920f, 165.80230f, 90.29515f),
					localScale = new Vector3(1.75000f, 1.75000f, 1.75000f)
				}
			});
			itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					// The turret has no arm, so the display sits on its Head with a flatter 0.2 Y
					// scale.
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "Head",
					localPos = new Vector3(-1.02194f, 0.77255f, 0.29580f),
					localAngles = new Vector3(38.61912f, 112.93750f, 175.92720f),
					localScale = new Vector3(0.25000f, 0.20000f, 0.25000f)
				}
			});
			itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "LowerArmL",
					localPos = new Vector3(-0.00869f, 0.14618f, -0.06005f),
					localAngles = new Vector3(353.7924f, 348.4818f, 96.72074f),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
			itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
			{
				new ItemDisplayRule
				{
					// This model names its forearm bone ForeArmL, unlike the LowerArmL used by
					// most others.
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = EquipmentDisplayModel,
					childName = "ForeArmL",
					localPos = new Vector3(0.13608f, 0.1567f, 0.01445f),
					localAngles = new Vector3(11.4892f, 270f, 90),
					localScale = new Vector3(0.10000f, 0.10000f, 0.10000f)
				}
			});
		}
    }
}
