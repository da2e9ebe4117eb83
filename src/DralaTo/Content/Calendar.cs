/*
 * Adds an item whose stat bonus depends on the day of the week, taken from the server's local
 * clock. A behaviour on each holder reads that day on the server, broadcasts it to clients in a
 * SyncDayOfWeek message, marks the body's stats dirty and spawns a text popup naming the bonus.
 * Three stat hooks read the stored day. The coefficient hook covers jump, move speed, damage,
 * regen and attack speed, a RecalculateStats hook scales armor, and a DotController hook lengthens
 * DoTs. Init must run first so the message type, effect and language tokens exist. The pickup
 * model's clock hands follow the local time.
 */
using Spikestrip2_0.Core;
using RoR2;
using System;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Networking;
using R2API;
using MonoMod;
using R2API.Networking;
using R2API.Networking.Interfaces;
using TMPro;
using RoR2.UI;

namespace DralaTo.Content
{
    public class Calendar : ItemBase<Calendar>
    {
        public override string ItemToken => "CALENDAR";

        public override string ItemName => "Groove's Alarm";

        public override string ItemPickup => "Gain a bonus according to the day of the week.";

        public override string ItemDescription => "Gain a <style=cIsUtility>13%</style> <style=cStack>(+13% per stack)</style> bonus according to the <style=cIsUtility>day of the week</style>. \n\n" +
            "<style=cIsUtility>Jump power</style> on Monday.\n" + 
            "<style=cIsDamage>Inflicted DoT duration</style> on Tuesday.\n" + 
            "<style=cIsUtility>Movement speed</style> on Wednesday.\n" + 
            "<style=cIsHealing>Armor</style> on Thursday.\n" + 
            "<style=cIsDamage>Damage</style> on Friday.\n" + 
            "<style=cIsHealing>Regeneration</style> on Saturday.\n" +
            "<style=cIsDamage>Attack speed</style> on Sunday.";

        public override string ItemLore => "<style=cMono>BEEP-BEEP-BEEP! BEEP-BEEP-BE-</style>(Click)\n\n" +
            "Uuuuueeeeeeaaaaaaaaaaagh.\n\n" +
            "What day is it?\n\n" +
            "Tuesday?\n\n" +
            "Maybe I'll sleep a while longer.." +
            "\n\n<style=cMono>[End of transcription]</style>";

        public override ItemTier Tier => ItemTier.Tier1;

		public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texAlarmIcon.png");

		public override Type ItemBehaviour => typeof(SyncedCalendarBehaviour);

        /// <summary>
        /// Per-stack fraction shared by every hook; with 3 stacks the additive coefficient is 0.39
        /// and the armor and DoT factor is 1.39.
        /// </summary>
        public static float bonusPower = 0.13f;
        /// <summary>
        /// Built once in Init and spawned by every SyncedCalendarBehaviour when its day is set.
        /// </summary>
        public static GameObject effectPrefab;

        /// <summary>
        /// The language keys added at the end must match the strings CalendarEffectController
        /// builds from DayOfWeek.ToString().ToUpper(), or the popup shows the raw key.
        /// </summary>
        public override void Init()
		{
			base.Init();

			// Registration lets SyncDayOfWeek be deserialized and dispatched to OnReceived on the
			// receiving side; sending before this runs has no handler.
			NetworkingAPI.RegisterMessageType<SyncDayOfWeek>();

			RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
			// Armor is handled here rather than through a coefficient because it multiplies the
			// final armor value after the original recalculation.
			On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;
			On.RoR2.DotController.InflictDot_refInflictDotInfo += DotController_InflictDot_refInflictDotInfo;

			// effect
			effectPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/BearProc"), "CalendarEffect", false);

			// Find returns null if the source prefab has no child named Fluff, and this line would
			// then throw, so that child must exist.
			UnityEngine.Object.Destroy(effectPrefab.transform.Find("Fluff").gameObject);
			effectPrefab.AddComponent<CalendarEffectController>();

			var effectComponent = effectPrefab.GetComponent<EffectComponent>();
			effectComponent.soundName = "";
			// Always priority keeps the popup from being dropped by the effect priority limits.
			effectPrefab.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;

			var text = effectPrefab.GetComponentInChildren<TextMeshPro>();
			text.color = Color.white;

			// Without this registration EffectManager.SpawnEffect cannot look the prefab up.
			ContentAddition.AddEffect(effectPrefab);

			LanguageAPI.Add("ITEM_CALENDAR_BONUS_MONDAY", "<style=cIsUtility>+Jump Power</style>");	
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_TUESDAY", "<style=cIsDamage>+Inflicted DoT Duration</style>");
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_WEDNESDAY", "<style=cIsUtility>+Movement Speed</style>");
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_THURSDAY", "<style=cIsHealing>+Armor</style>");
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_FRIDAY", "<style=cIsDamage>+Damage</style>");
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_SATURDAY", "<style=cIsHealing>+Regeneration</style>");
			LanguageAPI.Add("ITEM_CALENDAR_BONUS_SUNDAY", "<style=cIsDamage>+Attack Speed</style>");
		}

		/// <summary>
		/// Scales the duration before calling orig so the DotController applies the longer value.
		/// With 2 stacks on Tuesday, a 4 s DoT becomes 4 × 1.26 = 5.04 s. The day used is the
		/// attacker's stored day, not the victim's.
		/// </summary>
		private void DotController_InflictDot_refInflictDotInfo(On.RoR2.DotController.orig_InflictDot_refInflictDotInfo orig, ref InflictDotInfo inflictDotInfo)
		{
			var attackerObject = inflictDotInfo.attackerObject;
			if (attackerObject)
			{
				CharacterBody attackerBody = attackerObject.GetComponent<CharacterBody>();
				if (attackerBody && attackerBody.inventory)
				{
					int itemCount = attackerBody.inventory.GetItemCountEffective(ItemDef);
					if (itemCount != 0)
					{
						var syncedCalendarBehaviour = attackerObject.GetComponent<SyncedCalendarBehaviour>();
						// A missing behaviour, or any day other than Tuesday, leaves the info
						// untouched.
						if (syncedCalendarBehaviour && syncedCalendarBehaviour.networkedCurrentDay == DayOfWeek.Tuesday)
						{
							float percentBonus = 1 + bonusPower * itemCount;
							inflictDotInfo.duration *= percentBonus;
						}
					}
				}
			}

			// Always reached, so the DoT is applied whether or not the bonus ran.
			orig(ref inflictDotInfo);
		}
		/// <summary>
		/// orig runs first so armor holds its fully computed value before the multiplication. With
		/// 3 stacks on Thursday, 20 armor becomes 20 × 1.39 = 27.8.
		/// </summary>
		private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
		{
			orig(self);
			// Bodies without an inventory keep the value orig computed.
			if (!self.inventory)
			{
				return;
			}

			int itemCount = self.inventory.GetItemCountEffective(ItemDef);
			if (itemCount == 0)
			{
				return;
			}

			var syncedCalendarBehaviour = self.GetComponent<SyncedCalendarBehaviour>();
			if (syncedCalendarBehaviour && syncedCalendarBehaviour.networkedCurrentDay == DayOfWeek.Thursday)
			{
				float percentBonus = 1 + bonusPower * itemCount;
				self.armor *= percentBonus;
			}
		}

		/// <summary>
		/// Adds to the additive multiplier fields, which the stats API sums with other items'
		/// contributions. With 2 stacks on Friday, damageMultAdd rises by 0.26. Tuesday and
		/// Thursday match no case here because the other two hooks handle them.
		/// </summary>
		private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
		{
			if (!sender || !sender.inventory)
			{
				return;
			}

			int itemCount = sender.inventory.GetItemCountEffective(ItemDef);
			if (itemCount == 0)
			{
				return;
			}

			var syncedCalendarBehaviour = sender.GetComponent<SyncedCalendarBehaviour>();
			if (syncedCalendarBehaviour)
			{
				float percentBonus = bonusPower * itemCount;
				switch (syncedCalendarBehaviour.networkedCurrentDay)
				{
					case DayOfWeek.Monday:
						args.jumpPowerMultAdd += percentBonus;
						break;
					case DayOfWeek.Wednesday:
						args.moveSpeedMultAdd += percentBonus;
						break;	
					case DayOfWeek.Friday:
						args.damageMultAdd += percentBonus;
						break;
					case DayOfWeek.Saturday:
						args.regenMultAdd += percentBonus;
						break;
					case DayOfWeek.Sunday:
						args.attackSpeedMultAdd += percentBonus;
						break;
				}
			}
		}

		/// <summary>
		/// The pickup model gets glass materials and three clock hands; the display model is the
		/// same GameObject, so both carry the hand controllers and the ItemDisplay.
		/// </summary>
		public override void AssignItemModels()
		{
			ItemPickupModel = SpikestripUtil.UpdateGameObjectShader(SpikestripContent.GrooveBundle.LoadAsset<GameObject>("AlarmPickup.prefab"), true);
			var meshRenderer = ItemPickupModel.transform.Find("Glass").gameObject.GetComponent<MeshRenderer>();
			// The count of 2 applies both materials in the array to the Glass renderer.
			meshRenderer.SetSharedMaterials(new Material[] { SpikestripUtil.wispGlassDistortionMaterial, SpikestripUtil.infusionGlassMaterial }, 2);

			// Each hand is found by child name; a missing child makes Find return null and this
			// chain throw.
			ClockHandController secondHandController = ItemPickupModel.transform.Find("Seconds").gameObject.AddComponent<ClockHandController>();
			secondHandController.timeType = ClockHandController.TimeType.Seconds;
			ClockHandController minuteHandController = ItemPickupModel.transform.Find("Minutes").gameObject.AddComponent<ClockHandController>();
			minuteHandController.timeType = ClockHandController.TimeType.Minutes;
			ClockHandController hourHandController = ItemPickupModel.transform.Find("Hours").gameObject.AddComponent<ClockHandController>();
			hourHandController.timeType = ClockHandController.TimeType.Hours;

			ItemDisplayModel = ItemPickupModel;
			var itemDisplay = ItemDisplayModel.AddComponent<ItemDisplay>();
			itemDisplay.rendererInfos = SpikestripUtil.GenerateRendererInfos(ItemDisplayModel, false);
		}

		/// <summary>
		/// One rule per body model name; each parents the display model to the named child
		/// transform with a local offset, rotation and uniform scale.
		/// </summary>
		public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
		{
			itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "GunR",
					localPos = new Vector3(-0.19374F, 0.00299F, -0.00102F),
					localAngles = new Vector3(1.11829F, 90.64056F, 181.4436F),
					localScale = new Vector3(0.02033F, 0.02033F, 0.02033F)
				} 
			});
			itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Arrow",
					localPos = new Vector3(0.21127F, 0.00309F, -0.03743F),
					localAngles = new Vector3(0.76068F, 269.3823F, 88.70631F),
					localScale = new Vector3(0.0143F, 0.0143F, 0.0143F)
				} 
			});
			itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Chest",
					localPos = new Vector3(1.90149F, 2.99568F, 1.31896F),
					localAngles = new Vector3(0, 0, 0),
					localScale = new Vector3(0.27846F, 0.27846F, 0.27846F)
				} 
			});
			itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "CannonHeadR",
					localPos = new Vector3(0.08081F, 0.30545F, 0.25563F),
					localAngles = new Vector3(274.6127F, 264.9436F, 274.9784F),
					localScale = new Vector3(0.03275F, 0.03275F, 0.03275F)
				} 
			});
			itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Chest",
					localPos = new Vector3(0.11493F, 0.33967F, 0.01739F),
					localAngles = new Vector3(7.59129F, 2.13761F, 348.3012F),
					localScale = new Vector3(0.01641F, 0.01641F, 0.01641F)
				} 
			});
			itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "ClavicleR",
					localPos = new Vector3(0.00053F, 0.18806F, -0.14215F),
					localAngles = new Vector3(0.80853F, 274.6135F, 89.40514F),
					localScale = new Vector3(0.0253F, 0.0253F, 0.0253F)
				} 
			});
			itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "PlatformBase",
					localPos = new Vector3(0.70652F, 1.56366F, -0.52051F),
					localAngles = new Vector3(-0.00001F, 131.5801F, 0.00002F),
					localScale = new Vector3(0.07656F, 0.07656F, 0.07656F)
				} 
			});
			itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "MechUpperArmR",
					localPos = new Vector3(-0.00438F, -0.05017F, -0.07129F),
					localAngles = new Vector3(37.08526F, 0.00695F, 177.9394F),
					localScale = new Vector3(0.02315F, 0.02315F, 0.02315F)
				} 
			});
			itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "SpineChest2",
					localPos = new Vector3(-2.37585F, -1.87217F, -1.24966F),
					localAngles = new Vector3(346.6363F, 315.0724F, 84.67845F),
					localScale = new Vector3(0.20077F, 0.20077F, 0.20077F)
				} 
			});
			itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "ClavicleR",
					localPos = new Vector3(-0.03276F, 0.1388F, -0.24589F),
					localAngles = new Vector3(13.64877F, 258.9686F, 88.14836F),
					localScale = new Vector3(0.0271F, 0.0271F, 0.0271F)
				} 
			});
			itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Hat",
					localPos = new Vector3(0.14966F, 0.07662F, 0.06794F),
					localAngles = new Vector3(343.4655F, 353.6933F, 6.92408F),
					localScale = new Vector3(0.02319F, 0.02319F, 0.02319F)
				} 
			});
			itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "TopRail",
					localPos = new Vector3(-0.13891F, 0.30612F, -0.16246F),
					localAngles = new Vector3(90F, 270F, 0F),
					localScale = new Vector3(0.02319F, 0.02319F, 0.02319F)
				} 
			});
			itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "ShoulderR",
					localPos = new Vector3(0.05028F, 0.51898F, 0.07522F),
					localAngles = new Vector3(348.9274F, 145.0942F, 49.15798F),
					localScale = new Vector3(0.02463F, 0.02463F, 0.02463f)
				} 
			});
			itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Weapon",
					localPos = new Vector3(-1.58815F, 9.54177F, 4.09468F),
					localAngles = new Vector3(79.82661F, 64.87062F, 84.7156F),
					localScale = new Vector3(0.43131F, 0.43131F, 0.43131F)
				} 
			});
			itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[] {
				new ItemDisplayRule
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Head",
					localPos = new Vector3(0.68415F, 0.96303F, -0.14096F),
					localAngles = new Vector3(0.40546F, 358.4813F, 0.88653F),
					localScale = new Vector3(0.12785F, 0.12785F, 0.12785F)
				} 
			});
		}

		/// <summary>
		/// Added to each holder's body. The server owns the day and pushes it to clients; clients
		/// only store what they receive and mark stats dirty.
		/// </summary>
		public class SyncedCalendarBehaviour : EnhancedItemBehaviour
		{
			/// <summary>
			/// Starts at the enum default, Sunday, until a SyncDayOfWeek message or SetDayOfWeek
			/// sets it, so a client can briefly apply the Sunday bonus.
			/// </summary>
			public DayOfWeek networkedCurrentDay;
			/// <summary>
			/// On the server, gaining a stack resends the day, which also refreshes stats and shows
			/// the popup; losing a stack does nothing.
			/// </summary>
			public override void OnStackChanged(bool increase)
			{
				if (NetworkServer.active)
				{
					if (increase)
					{
						SetDayOfWeek(DateTime.Now.DayOfWeek);
					}
				}
			}

            private void Start()
            {
				// A client that joins mid-run, or gets this behaviour after the day was sent, tells
				// the server the day it holds; the server answers when that day is not its own.
				var networkIdentity = GetComponent<NetworkIdentity>();
				if (!NetworkServer.active && networkIdentity)
				{
					new SyncDayOfWeek(networkedCurrentDay, networkIdentity.netId).Send(NetworkDestination.Server);
				}
            }

            /// <summary>
            /// Polls the server clock every fixed tick; the comparison means a message goes out
            /// only when the day changes, such as at midnight, not on every tick.
            /// </summary>
            private void FixedUpdate()
            {
				if (NetworkServer.active) 
				{
					DayOfWeek now = DateTime.Now.DayOfWeek;
					if(networkedCurrentDay != now)
                    {
						SetDayOfWeek(now);
                    }
				}
            }

            /// <summary>
            /// Does nothing on clients. On the server it stores the day, sends it to all clients
            /// keyed by the body's network id and dirties stats so the hooks re-run with the new
            /// day.
            /// </summary>
            private void SetDayOfWeek(DayOfWeek dayOfWeek)
			{
				if (NetworkServer.active)
				{
					networkedCurrentDay = dayOfWeek;

					var networkIdentity = GetComponent<NetworkIdentity>();
					if (networkIdentity)
					{
						new SyncDayOfWeek(dayOfWeek, networkIdentity.netId).Send(NetworkDestination.Clients);
					}
                    // Without this the stat hooks would keep the previous day's bonus until
                    // something else triggered a recalculation.
                    base.body.statsDirty = true;

					// Skips the popup during the body's first second, so a body that spawns
					// already holding the item shows no text at spawn.
					if(body.localStartTime.timeSince > 1)
                    {
						// genericUInt carries the day shifted up by one, Sunday 0 as 1 and
						// Saturday 6 as 7; CalendarEffectController reverses the shift. The true
						// argument transmits the effect to clients.
						EffectManager.SpawnEffect(effectPrefab, new EffectData()
						{
							origin = body.corePosition,
							scale = 1f,
							genericUInt = Util.IntToUintPlusOne((int)dayOfWeek)
						}, true);
                    }
				}
			}
		}
		/// <summary>
		/// Carries a day and the network id of the object whose behaviour it targets. The empty
		/// constructor is needed so the networking API can create an instance before Deserialize
		/// fills it.
		/// </summary>
		public class SyncDayOfWeek : INetMessage, ISerializableObject
		{
			private DayOfWeek NewDayOfWeek;
			private NetworkInstanceId GameObjectID;

			public SyncDayOfWeek()
			{
			}

			public SyncDayOfWeek(DayOfWeek newDayOfWeek, NetworkInstanceId gameObjectID)
			{
				NewDayOfWeek = newDayOfWeek;
				GameObjectID = gameObjectID;
			}

			public void Serialize(NetworkWriter writer)
			{
				// Deserialize must read an Int32 then a network id, in this same order.
				writer.Write((int)NewDayOfWeek);
				writer.Write(GameObjectID);
			}

			public void Deserialize(NetworkReader reader)
			{
				NewDayOfWeek = (DayOfWeek)reader.ReadInt32();
				GameObjectID = reader.ReadNetworkId();
			}

			public void OnReceived()
			{
				// On a client the object may not be spawned yet, in which case the message is
				// dropped below.
				var gameObject = Util.FindNetworkObject(GameObjectID);
				// The host already set the value in SetDayOfWeek, so its own broadcast matches and is
				// ignored; a client's day that differs gets the server's day sent back.
				if (NetworkServer.active)
				{
					var serverBehaviour = gameObject ? gameObject.GetComponent<SyncedCalendarBehaviour>() : null;
					if (serverBehaviour && serverBehaviour.networkedCurrentDay != NewDayOfWeek)
					{
						new SyncDayOfWeek(serverBehaviour.networkedCurrentDay, GameObjectID).Send(NetworkDestination.Clients);
					}
					return;
				}

				if (!gameObject)
				{
					return;
				}

				var syncedCalendarBehaviour = gameObject.GetComponent<SyncedCalendarBehaviour>();
				if (syncedCalendarBehaviour)
				{
					// The client overwrites its day with the server's and dirties stats so its
					// hooks pick up the new bonus.
					syncedCalendarBehaviour.networkedCurrentDay = NewDayOfWeek;
                    if (syncedCalendarBehaviour.body)
                    {
						syncedCalendarBehaviour.body.statsDirty = true;
                    }
                }
			}
		}

		/// <summary>
		/// Reads the day back from the effect data and shows that day's token. genericUInt 2
		/// decodes to 1, Monday, giving ITEM_CALENDAR_BONUS_MONDAY.
		/// </summary>
		public class CalendarEffectController : MonoBehaviour
		{
			void Start()
			{
				string dayOfTheWeekString = "ITEM_CALENDAR_BONUS_" + ((DayOfWeek)Util.UintToIntMinusOne(GetComponent<EffectComponent>().effectData.genericUInt)).ToString().ToUpper();

				var textMeshProComponent = GetComponentInChildren<TextMeshPro>();
				textMeshProComponent.text = dayOfTheWeekString;

				// Setting the token on the language controller lets it replace the raw key with
				// the text registered in Init.
				var languageTextMeshController = GetComponentInChildren<LanguageTextMeshController>();
				languageTextMeshController.token = dayOfTheWeekString;
			}
		}

		/// <summary>
		/// Rotates its transform's local z each frame to match the local time of day, so one
		/// controller on each hand turns the pickup model into a working clock.
		/// </summary>
		public class ClockHandController : MonoBehaviour
		{
			/// <summary>
			/// Rises from 0 to 1 over the first 0.2 of each second and holds 1 after, so the second
			/// hand ticks once per second instead of sweeping.
			/// </summary>
			public AnimationCurve secondsCurve = AnimationCurve.EaseInOut(0, 0, 0.2f, 1);
			public enum TimeType
			{
				Seconds,
				Minutes,
				Hours
			}
			public TimeType timeType;

			private void Update()
            {
				float percentDone = 0;
				switch (timeType)
				{
					case TimeType.Seconds:
						// At 12.5 s, subSecond is 0.5 and the curve gives 1, so 12.5 + 1 − 0.5 =
						// 13 and the hand sits at 13/60 of a turn. At 12.1 s the curve gives about
						// 0.5, placing it halfway between 12 and 13.
						var totalSeconds = DateTime.Now.TimeOfDay.TotalSeconds % 60;
						var subSecond = totalSeconds % 1;
						var curveMod = secondsCurve.Evaluate((float)subSecond);
						totalSeconds += curveMod;
						totalSeconds -= subSecond;
						percentDone = (float)(totalSeconds / 60);
						break;
					case TimeType.Minutes:
						// Minutes sweep continuously; at 30 minutes the hand is at half a turn.
						percentDone = (float)(DateTime.Now.TimeOfDay.TotalMinutes % 60 / 60);
						break;
					case TimeType.Hours:
						// Modulo 12 gives a twelve-hour dial: 15:30 is 3.5/12 of a turn, or 105
						// degrees.
						percentDone = (float)(DateTime.Now.TimeOfDay.TotalHours % 12 / 12);
						break;
				}

				var transform = base.transform;
				var angles = transform.localEulerAngles;
				// Only z is replaced; the model's x and y rotation stay as authored.
				angles.z = 360 * percentDone;
				transform.localEulerAngles = angles;
			}
		}
	}
}
