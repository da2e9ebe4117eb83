/*
 * Defines a hidden item that can never be removed and depends on the Singularity item, and builds
 * how it looks: an invisible pickup, and a body display whose empty parent carries an ItemFollower
 * that spawns a tinted, dithered sphere and drags it after its attach point.
 * PopulateItemDisplayRules relies on running after AssignItemModels, because every rule stores the
 * current value of ItemDisplayModel; built earlier, each rule would hold a null follower prefab.
 * Each character body gets one ParentedPrefab rule on its "Base" child, with its own offset.
 */
using R2API;
using RoR2;
using Spikestrip2_0.Core;
using System;
using UnityEngine;

namespace DralaTo.Content
{
	public class SingularityConsumed : ItemBase<SingularityConsumed>
	{
		public override Type DependsOn => typeof(Content.Singularity);

		public override string ItemToken => "SINGULARITYCONSUMED";
		public override string ItemName => "Desolate Bulwark";
		public override string ItemPickup => "There is no going back..";
		public override string ItemDescription => "There is no going back..";
		public override string ItemLore => null;

		public override ItemTier Tier => ItemTier.NoTier;
		public override ItemTag[] ItemTags => new ItemTag[2] { ItemTag.WorldUnique, ItemTag.PriorityScrap };

		public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texSingularityConsumedIcon.png");
		public override bool CanRemove => false;

		public override void Init()
		{
			base.Init();
		}

		public override void AssignItemModels()
		{
			// The world pickup uses the shared empty model, so only the trailing display ever
			// shows the sphere.
			ItemPickupModel = SpikestripUtil.nullModel;

			// The lunar chest's material only serves as a shader base. Its color, texture and
			// keywords are all changed below.
			Material chestMaterial = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/Chest/LunarChest").GetComponentInChildren<SkinnedMeshRenderer>().material;
			// Instantiate makes a separate copy, so the tint, cleared texture and keyword below
			// stay on the sphere and never reach the chest.
			Material blackHoleMat = UnityEngine.Object.Instantiate(chestMaterial);
			blackHoleMat.color = SpikestripUtil.ColorRGB(107f, 113f, 127f);
			// With no main texture, the sphere shows only the flat tint set above.
			blackHoleMat.mainTexture = null;
			// The opening describes the sphere as dithered, which is why this keyword is turned
			// on.
			blackHoleMat.EnableKeyword("DITHER");

			// This edits the loaded bundle prefab itself rather than an instance. Every follower
			// spawned from it later therefore gets the new material and the rotation set below.
			GameObject blackHole = SpikestripContent.GrooveBundle.LoadAsset<GameObject>("DisplaySingularityConsumed.prefab");
			blackHole.GetComponentInChildren<MeshRenderer>().material = blackHoleMat;
			Transform singularityTransform = blackHole.transform.Find("mdlSingularity");
			// The look vector is (0, 2, 1). The sphere's forward axis therefore points mostly
			// upward, tilted about 27 degrees (atan of 1/2) toward +Z.
			singularityTransform.localRotation = Util.QuaternionSafeLookRotation(Vector3.forward + Vector3.up * 2f);

			// The display rules attach this empty parent, not the sphere. The follower added below
			// spawns the sphere separately.
			ItemDisplayModel = SpikestripUtil.EmptyPrefab("DisplaySingularityConsumedParent");
			ItemDisplay display = ItemDisplayModel.AddComponent<ItemDisplay>();
			// The parent has no renderers of its own to register, so the list is empty rather than
			// null.
			display.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
			ItemFollower follower = ItemDisplayModel.AddComponent<ItemFollower>();
			// The follower tracks its own object. The sphere therefore chases whatever point each
			// display rule attaches the parent to.
			follower.targetObject = ItemDisplayModel;
			follower.followerPrefab = blackHole;
			// A 0.2 damp time with speed capped at 200 makes the sphere lag smoothly behind sudden
			// moves instead of snapping to the attach point.
			follower.distanceDampTime = 0.2f;
			follower.distanceMaxSpeed = 200f;
		}

		/// <summary>
		/// Each key is a character model name. Every rule shares angles (0, 90, 90) and scale 0.1,
		/// so only localPos differs, tuned to each body's size. For example, Commando sits near
		/// (-0.83, -0.09, -0.75), while Scav needs (14.30, 2.92, 14.98).
		/// </summary>
		public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
		{
			itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[] { new ItemDisplayRule()
			{
				ruleType = ItemDisplayRuleType.ParentedPrefab,
				followerPrefab = ItemDisplayModel,
				childName = "Base",
				localPos = new Vector3(-0.83165F, -0.08504F, -0.74548F),
				localAngles = new Vector3(0F, 90F, 90F),
				localScale = new Vector3(0.1F, 0.1F, 0.1F)
			} });

			itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.75448F, -0.07471F, -0.51041F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			// Toolbot's offset is several units out on the positive X and Z side, unlike the small
			// negative offsets of most survivors.
			itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(6.06479F, -2.19588F, 5.81212F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.98999F, -0.20988F, -0.76171F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.80188F, -0.10829F, -0.52509F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.88968F, -0.11249F, -0.57362F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-1.39138F, -0.40221F, -2.17637F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.96226F, -0.23438F, -0.56522F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			// Croco uses a large offset like Toolbot, but with negative X and positive Z.
			itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-5.73058F, 0.80807F, 4.61064F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.94503F, 0.13494F, -0.83048F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.21872F, 0.95396F, -0.74463F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-0.60654F, -0.18994F, -0.61619F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			// VoidSurvivor is one of the few bodies whose offset puts the sphere well above its
			// base (Y about 1.13) rather than near or below it.
			itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-1.02322F, 1.12996F, 0.12805F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(14.30001F, 2.92203F, 14.97974F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});

			// Besides Scav, the Engineer turret is the only body here that is not a playable
			// survivor, so turrets show the trailing sphere too.
			itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[]
			{
				new ItemDisplayRule()
				{
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Base",
					localPos = new Vector3(-2.40124F, 3.78879F, -0.75998F),
					localAngles = new Vector3(0F, 90F, 90F),
					localScale = new Vector3(0.1F, 0.1F, 0.1F)
				}
			});
		}
	}
}
