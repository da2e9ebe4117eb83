/*
 * Defines a chance shrine that gives a rare item by cloning three existing shrine prefabs,
 * restyling them and registering them for chosen stages. AssignPrefab first builds the shared
 * symbol material, because CreateAegisShrinePrefab reads matShrineAegisSymbol. It then registers
 * the name tokens, builds the base variant into the inherited fields and adds it to twelve stages.
 * The snowy and sandy variants get their own prefab and cards and are added through DirectorUtil.
 * Each clone gets a single-attempt ShrineChanceBehavior with a 0.95 failure chance and a
 * tier-3-only drop table. ShrineAegisVisuals swaps the materials when purchase availability
 * changes.
 */
using RoR2;
using RoR2.Navigation;
using Spikestrip2_0.Core;
using System.Runtime.CompilerServices;
using R2API;
using UnityEngine;

namespace DralaTo.Content
{
	public class ShrineAegis : InteractableBase<ShrineAegis>
	{
		/// <summary>
		/// A single material instance is shared by the symbol renderers of all three variants.
		/// </summary>
		public static Material matShrineAegisSymbol;

		public static GameObject SnowyInteractablePrefab;
		public static InteractableSpawnCard SnowyInteractableSpawnCard;
		public static DirectorCard SnowyDirectorCard;

		public static GameObject SandyInteractablePrefab;
		public static InteractableSpawnCard SandyInteractableSpawnCard;
		public static DirectorCard SandyDirectorCard;

		public override string InteractableName => "Shrine of Tribulation";
		public override bool UsesDirector => false;

		public override void SetHooks()
		{
		}

		public override void AssignPrefab()
		{
			// The loaded material is copied before its texture and tint are changed, so the asset
			// it was loaded from is not altered.
			Material baseSymbolMaterial = SpikestripUtil.AddressablesLoad<Material>("a5ae4f63a7fc9654b966c7fbde82d6a9");
			matShrineAegisSymbol = Object.Instantiate<Material>(baseSymbolMaterial);
			matShrineAegisSymbol.SetTexture("_MainTex", SpikestripContent.GrooveBundle.LoadAsset<Texture>("texShrineAegisSymbol.png"));
			matShrineAegisSymbol.SetColor("_TintColor", SpikestripUtil.ColorRGB(155, 20, 20));
			// The two tokens are assigned to every variant in CreateAegisShrinePrefab. The context
			// text reads "Offer to Shrine of Tribulation".
			LanguageAPI.Add("SHRINE_AEGIS_NAME", InteractableName);
			LanguageAPI.Add("SHRINE_AEGIS_CONTEXT", "Offer to " + InteractableName);
			string tier = "Rare";
			// The base variant is written into the inherited InteractablePrefab,
			// InteractableSpawnCard and DirectorCard through the ref parameters, before the stage
			// registrations that follow.
			CreateAegisShrinePrefab(SpikestripUtil.LegacyLoad<GameObject>("Prefabs/NetworkedObjects/Shrines/ShrineChance"), "AegisShrine", ref InteractablePrefab, ref InteractableSpawnCard, ref DirectorCard);
			// All twelve stages below use the same tier, "Rare".
			AddInteractable(tier, "golemplains");
			AddInteractable(tier, "golemplains2");
			AddInteractable(tier, "blackbeach");
			AddInteractable(tier, "blackbeach2");
			AddInteractable(tier, "foggyswamp");
			AddInteractable(tier, "sulfurpools");
			AddInteractable(tier, "wispgraveyard");
			AddInteractable(tier, "dampcavesimple");
			AddInteractable(tier, "shipgraveyard");
			AddInteractable(tier, "rootjungle");
			AddInteractable(tier, "skymeadow");
			AddInteractable(tier, "artifactworld");
			// The snowy variant is built from another addressable prefab. Its card is passed
			// explicitly to DirectorUtil for two stages.
			CreateAegisShrinePrefab(SpikestripUtil.AddressablesLoad<GameObject>("a232aa071f626734d9e6349ef4f984ca"), "AegisShrineSnowy", ref SnowyInteractablePrefab, ref SnowyInteractableSpawnCard, ref SnowyDirectorCard);
			Spikestrip2_0.Core.DirectorUtil.AddInteractable(SnowyDirectorCard, tier, "snowyforest");
			Spikestrip2_0.Core.DirectorUtil.AddInteractable(SnowyDirectorCard, tier, "frozenwall");
			// The sandy variant is added to one stage only.
			CreateAegisShrinePrefab(SpikestripUtil.AddressablesLoad<GameObject>("ccb461071fd3f6d4c9bc0bd96af47721"), "AegisShrineSandy", ref SandyInteractablePrefab, ref SandyInteractableSpawnCard, ref SandyDirectorCard);
			Spikestrip2_0.Core.DirectorUtil.AddInteractable(SandyDirectorCard, tier, "goolake");
		}

		/// <summary>
		/// Fills the three ref outputs. The parent must have a PurchaseInteraction, a
		/// GenericDisplayNameProvider, a ShrineChanceBehavior, a child MeshRenderer and a child
		/// named "Symbol" with a MeshRenderer. If any is missing, the method throws partway
		/// through.
		/// </summary>
		public void CreateAegisShrinePrefab(GameObject parentPrefab, string name, ref GameObject interactablePrefab, ref InteractableSpawnCard isc, ref DirectorCard directorCard)
		{
			interactablePrefab = PrefabAPI.InstantiateClone(parentPrefab, name);
			SpikestripUtil.RequireExpansion(interactablePrefab);
			PurchaseInteraction purchaseInteraction = interactablePrefab.GetComponent<PurchaseInteraction>();
			purchaseInteraction.displayNameToken = "SHRINE_AEGIS_NAME";
			purchaseInteraction.contextToken = "SHRINE_AEGIS_CONTEXT";
			GenericDisplayNameProvider genericDisplayNameProvider = interactablePrefab.GetComponent<GenericDisplayNameProvider>();
			genericDisplayNameProvider.displayToken = "SHRINE_AEGIS_NAME";
			ShrineChanceBehavior shrineChance = interactablePrefab.GetComponent<ShrineChanceBehavior>();
			shrineChance.colorShrineRewardNormal = SpikestripUtil.ColorRGB(236, 80, 80);
			// A single attempt with a 0.95 failure chance succeeds about one time in twenty.
			shrineChance.failureChance = 0.95f;
			shrineChance.maxPurchaseCount = 1;
			// Only tier 3 has weight, so any item that drops comes from that tier.
			BasicPickupDropTable dropTable = ScriptableObject.CreateInstance<BasicPickupDropTable>();
			dropTable.tier1Weight = 0f;
			dropTable.tier2Weight = 0f;
			dropTable.tier3Weight = 1f;
			shrineChance.dropTable = dropTable;
			MeshRenderer shrineRenderer = interactablePrefab.GetComponentInChildren<MeshRenderer>();
			// matShrine is the dull look. newMaterial is a copy of it with emission added, so both
			// share the same shader, keyword and colour.
			Material matShrine = Object.Instantiate(shrineRenderer.material);
			matShrine.shader = SpikestripUtil.hopoothegames;
			matShrine.EnableKeyword("FORCE_SPEC");
			matShrine.color = SpikestripUtil.ColorRGB(252, 200, 194);
			Material newMaterial = Object.Instantiate(matShrine);
			newMaterial.SetTexture("_EmTex", SpikestripContent.GrooveBundle.LoadAsset<Texture>("ShrineAegisEmissive.png"));
			newMaterial.SetFloat("_EmPower", 5f);
			newMaterial.SetColor("_EmColor", Color.red);
			shrineRenderer.material = newMaterial;
			
			MeshRenderer symbolRenderer = interactablePrefab.transform.Find("Symbol").GetComponent<MeshRenderer>();
			symbolRenderer.material = matShrineAegisSymbol;
			// Copies the Golem body's "Eye" child, found through its model's ChildLocator, to act
			// as the availability light. It is not registered for networking.
			GameObject golemEye = SpikestripUtil.LegacyLoad<GameObject>("Prefabs/CharacterBodies/GolemBody").GetComponent<ModelLocator>().modelTransform.GetComponent<ChildLocator>().FindChild("Eye").gameObject;
			GameObject eyeLight = PrefabAPI.InstantiateClone(golemEye, "ShrineAegisEyeLight", false);
			eyeLight.transform.SetParent(interactablePrefab.transform);
			eyeLight.transform.localPosition = new Vector3(0f, 4.6f, 0.2f);
			// Both children are found while still under eyeLight. The beam is then moved to the
			// shrine root, so that turning eyeLight off does not also hide the beam.
			Transform fireParticles = eyeLight.transform.Find("FireParticles");
			Transform eyeBeam = eyeLight.transform.Find("Line");
			eyeBeam.SetParent(interactablePrefab.transform);
			PurchaseAvailabilityIndicator pai = interactablePrefab.AddComponent<PurchaseAvailabilityIndicator>();
			// The indicator toggles eyeLight and the beam as availability changes, so the two are
			// shown as alternatives.
			pai.indicatorObject = eyeLight;
			pai.disabledIndicatorObject = eyeBeam.gameObject;
			ShrineAegisVisuals sav = interactablePrefab.AddComponent<ShrineAegisVisuals>();
			sav.flashEffect = fireParticles.gameObject;
			sav.shrineRenderer = shrineRenderer;
			sav.emissiveMat = newMaterial;
			sav.dullMat = matShrine;
			// The spawn card uses the ground node graph, the Golem hull and a credit cost of 40.
			// It skips spawning when the Sacrifice artifact is on.
			isc = ScriptableObject.CreateInstance<InteractableSpawnCard>();
			isc.name = "isc" + name;
			isc.prefab = interactablePrefab;
			isc.sendOverNetwork = true;
			isc.nodeGraphType = MapNodeGroup.GraphType.Ground;
			isc.hullSize = HullClassification.Golem;
			isc.requiredFlags = NodeFlags.None;
			isc.forbiddenFlags = NodeFlags.NoCharacterSpawn;
			isc.directorCreditCost = 40;
			isc.occupyPosition = true;
			isc.eliteRules = SpawnCard.EliteRules.Default;
			isc.orientToFloor = false;
			isc.slightlyRandomizeOrientation = false;
			isc.skipSpawnWhenSacrificeArtifactEnabled = true;
			directorCard = new DirectorCard();
			directorCard.spawnCard = isc;
			// The card's selection weight is 2, relative to other cards in the same category.
			directorCard.selectionWeight = 2;
		}

		/// <summary>
		/// Checks purchase availability every physics tick and reacts only when it changes.
		/// </summary>
		public class ShrineAegisVisuals : MonoBehaviour
		{
			/// <summary>
			/// Starts false, so the first tick where the shrine is available counts as a change: it
			/// shows the flash and sets the emissive material.
			/// </summary>
			private bool available;
			private PurchaseInteraction purchaseInteraction;
			public Material emissiveMat;
			public Material dullMat;
			public Renderer shrineRenderer;
			public GameObject flashEffect;

			public void Awake()
			{
				purchaseInteraction = GetComponent<PurchaseInteraction>();
			}

			public void FixedUpdate()
			{
				// Example: after the single purchase, available goes from true to false. The flash
				// object is activated and the dull material is set.
				if (available != purchaseInteraction.available)
				{
					available = purchaseInteraction.available;
					// The flash object is only ever activated here, never deactivated.
					flashEffect.gameObject.SetActive(true);
					if (shrineRenderer)
					{
						shrineRenderer.material = (available ? emissiveMat : dullMat);
					}
				}
			}
		}
	}
}
