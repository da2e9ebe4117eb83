/*
 * Loads the mod's asset bundle once at startup and turns its contents into game content and lookup
 * tables. Init first registers four network message types, then pulls effect, crosshair and
 * projectile prefabs from the bundle and registers the projectile as a network prefab through
 * PlasmaUtils. It copies a material from a game prefab onto two shard effects, and StubShaders
 * swaps the placeholder shaders on every bundle material for shaders loaded from the game's
 * addressable catalogue. Finally each kind of definition asset is read from the bundle into a
 * static dictionary keyed by its own name field, which other code can read only after Init has
 * run.
 */
using R2API;
using System.Collections.Generic;
using UnityEngine;

namespace TalneLin.Core
{
	public static class SyneRelPlugin
    {
		/// <summary>
		/// Set by Init and stays null until then, so every static asset field below depends on Init
		/// having been called first.
		/// </summary>
		public static AssetBundle bundle;
		public static GameObject skyShardProjectile;
		/// <summary>
		/// Each of these seven dictionaries is filled once by Init and keyed by the asset's name
		/// field, so lookups must use the exact name string stored in the asset.
		/// </summary>
		public static Dictionary<string, SSItemBaseSO> itemBaseScriptableObjects = new Dictionary<string, SSItemBaseSO>();
		public static Dictionary<string, SSEquipBaseSO> equipBaseScriptableObjects = new Dictionary<string, SSEquipBaseSO>();
		public static Dictionary<string, SSArtifactBaseSO> artifactBaseScriptableObjects = new Dictionary<string, SSArtifactBaseSO>();
		public static Dictionary<string, SSInteractibleBaseSO> interactibleBaseScriptableObjects = new Dictionary<string, SSInteractibleBaseSO>();
		public static Dictionary<string, SSSkillBaseSO> skillBaseScriptableObjects = new Dictionary<string, SSSkillBaseSO>();
		public static Dictionary<string, SSEnemyBaseSO> enemyBaseScriptableObjects = new Dictionary<string, SSEnemyBaseSO>();
		public static Dictionary<string, SSEliteBaseSO> eliteBaseScriptableObjects = new Dictionary<string, SSEliteBaseSO>();

		public static GameObject crosshairIFSActive;
		public static GameObject crosshairIFSInactive;
		public static GameObject freezeEffectIFS;

		/// <summary>
		/// Must run once before any code that reads the static fields; a second call would try to
		/// add the same keys again and throw.
		/// </summary>
		public static void Init()
        {
			// Message types are registered before any asset is loaded, so they are in place even
			// if a later bundle step throws.
			R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.IFSClientTargetRequestNetworkMessage>();
			R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.IFSTargetConfirmRequestNetworkMessage>();
			R2API.Networking.NetworkingAPI.RegisterMessageType<Networking.IFSACtivateEquipmentNetworkMessage>();
			R2API.Networking.NetworkingAPI.RegisterMessageType<Misc.ApplyWeaveDebuffNetworkMessage>();

			// Every LoadAsset call below depends on this bundle, so this line has to come before
			// them.
			bundle = Spikestrip2_0.Main.LoadBundle("talnelinpack.bundle");
			freezeEffectIFS = bundle.LoadAsset<GameObject>("FreezeEffect");
			ContentAddition.AddEffect(freezeEffectIFS);
			crosshairIFSActive = bundle.LoadAsset<GameObject>("IFSIndicatorActive");
			crosshairIFSInactive = bundle.LoadAsset<GameObject>("IFSIndicatorInactive");

			// The projectile goes through RegisterNetworkPrefab before AddProjectile, so a missing
			// NetworkIdentity is added first and the prefab has a client-scene asset id when the
			// projectile is added.
			skyShardProjectile = bundle.LoadAsset<GameObject>("SkyShardProjectile");
			PlasmaUtils.RegisterNetworkPrefab(skyShardProjectile);
			ContentAddition.AddProjectile(skyShardProjectile);

			// Walks a fixed chain of child indices in a game prefab loaded by address and takes
			// the first material of the renderer found there; the two lines below put that
			// material on renderers at fixed paths inside two bundle prefabs. If any of these
			// hierarchies changes, GetChild throws and Init stops here.
			Material skyShardMaterial = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<GameObject>("e478bf9d9eb031246b7262dd8171c63e").WaitForCompletion().transform.GetChild(4).GetChild(0).GetChild(2).GetChild(0).GetComponent<MeshRenderer>().materials[0];
			bundle.LoadAsset<GameObject>("SkyShardImpactEffect").transform.GetChild(1).GetChild(1).GetComponent<MeshRenderer>().material = skyShardMaterial;
			bundle.LoadAsset<GameObject>("SkyShardWarningGhost").transform.GetChild(0).GetChild(0).GetChild(0).GetChild(1).GetComponent<MeshRenderer>().material = skyShardMaterial;

			// Loads the impact prefab by name again, so the effect added here is the same bundle
			// asset whose renderer material was set just above.
			ContentAddition.AddEffect(bundle.LoadAsset<GameObject>("SkyShardImpactEffect"));
			// Passes every material in the bundle, not only those used by the prefabs above, so
			// any prefab using a placeholder shader gets its real shader.
			StubShaders(bundle.LoadAllAssets<Material>());

			PlasmaLog.Log("Getting all ItemBaseSOs", true);
			// LoadAllAssets returns an empty array when the bundle holds no asset of this type,
			// and the loop then adds nothing.
			SSItemBaseSO[] itemBaseSOs = bundle.LoadAllAssets<SSItemBaseSO>();
			foreach (SSItemBaseSO itemBaseSO in itemBaseSOs)
			{
				PlasmaLog.Log("Adding ItemBaseSO with name " + itemBaseSO.ItemName, true);
				// Dictionary.Add throws on a duplicate key, so two item assets with the same
				// ItemName stop Init at this point and leave every later dictionary unfilled.
				itemBaseScriptableObjects.Add(itemBaseSO.ItemName, itemBaseSO);
			}

			PlasmaLog.Log("Getting all EquipBaseSOs", true);
			SSEquipBaseSO[] equipBaseSOs = bundle.LoadAllAssets<SSEquipBaseSO>();
			foreach (SSEquipBaseSO equipBaseSO in equipBaseSOs)
			{
				PlasmaLog.Log("Adding EquipBaseSO with name " + equipBaseSO.EquipName, true);
				equipBaseScriptableObjects.Add(equipBaseSO.EquipName, equipBaseSO);
			}

			PlasmaLog.Log("Getting all ArtifactBaseSOs", true);
			SSArtifactBaseSO[] artifactBaseSOs = bundle.LoadAllAssets<SSArtifactBaseSO>();
			foreach (SSArtifactBaseSO artifactBaseSO in artifactBaseSOs)
			{
				PlasmaLog.Log("Adding ArtifactBaseSO with name " + artifactBaseSO.Name, true);
				artifactBaseScriptableObjects.Add(artifactBaseSO.Name, artifactBaseSO);
			}

			PlasmaLog.Log("Getting all InteractibleBaseSOs", true);
			SSInteractibleBaseSO[] interactibleBaseSOs = bundle.LoadAllAssets<SSInteractibleBaseSO>();
			foreach (SSInteractibleBaseSO interactibleBaseSO in interactibleBaseSOs)
			{
				PlasmaLog.Log("Adding InteractibleBaseSO with name " + interactibleBaseSO.InteractableName, true);
				interactibleBaseScriptableObjects.Add(interactibleBaseSO.InteractableName, interactibleBaseSO);
			}

			PlasmaLog.Log("Getting all SkillBaseSOs", true);
			SSSkillBaseSO[] skillBaseSOs = bundle.LoadAllAssets<SSSkillBaseSO>();
			foreach (SSSkillBaseSO skillBaseSO in skillBaseSOs)
			{
				PlasmaLog.Log("Adding SkillBaseSO with name " + skillBaseSO.Name, true);
				skillBaseScriptableObjects.Add(skillBaseSO.Name, skillBaseSO);
			}

			PlasmaLog.Log("Getting all EnemyBaseSOs", true);
			SSEnemyBaseSO[] enemyBaseSOs = bundle.LoadAllAssets<SSEnemyBaseSO>();
			foreach (SSEnemyBaseSO enemyBaseSO in enemyBaseSOs)
			{
				PlasmaLog.Log("Adding EnemyBaseSO with name " + enemyBaseSO.Name, true);
				enemyBaseScriptableObjects.Add(enemyBaseSO.Name, enemyBaseSO);
			}

			PlasmaLog.Log("Getting all EnemyBaseSOs", true);
			SSEliteBaseSO[] eliteBaseSOs = bundle.LoadAllAssets<SSEliteBaseSO>();
			foreach (SSEliteBaseSO eliteBaseSO in eliteBaseSOs)
			{
				PlasmaLog.Log("Adding EnemyBaseSO with name " + eliteBaseSO.Name, true);
				eliteBaseScriptableObjects.Add(eliteBaseSO.Name, eliteBaseSO);
			}
		}

		/// <summary>
		/// Every material whose shader name matches one of ten placeholder names gets the matching
		/// addressable shader, and some also get extra keywords.
		/// </summary>
		public static void StubShaders(Material[] materials)
		{
			// All ten loads are started before any wait below, so they can progress together
			// instead of one after another.
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle1 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("48dca5b99d113b8d11006bab44295342");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle2 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("bbffe49749c91724d819563daf91445d");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle3 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("a035a371a79a19c468ec4e6dc40911c5");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle4 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("43a6c7a9084ef9743ab45ee8d5f3c4e9");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle5 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("f6bd449dcf2a4496da3d2ad0c3881450");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle6 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("302e1057ea9d0e74dab5a0de5cbf611c");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle7 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("94b2ede73cf555f4f8549dc24b957446");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle8 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("d48a4aa52cd665f45a89801d053c38de");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle9 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("cd44d5076b47fbc4d8872b2a500b78f8");
			UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Shader> handle10 = UnityEngine.AddressableAssets.Addressables.LoadAssetAsync<Shader>("ec2c273472427df41846b25c110155c2");

			// Each WaitForCompletion blocks until its shader is loaded, so StubShaders returns
			// only when all ten shaders are in hand.
			Shader shader1 = handle1.WaitForCompletion();
			Shader shader2 = handle2.WaitForCompletion();
			Shader shader3 = handle3.WaitForCompletion();
			Shader shader4 = handle4.WaitForCompletion();
			Shader shader5 = handle5.WaitForCompletion();
			Shader shader6 = handle6.WaitForCompletion();
			Shader shader7 = handle7.WaitForCompletion();
			Shader shader8 = handle8.WaitForCompletion();
			Shader shader9 = handle9.WaitForCompletion();
			Shader shader10 = handle10.WaitForCompletion();

			foreach (Material mat in materials)
			{
				// Matching is on the exact full shader name and is case-sensitive.
				switch (mat.shader.name)
				{
					case "StubbedShader/deferred/standard":
						mat.shader = shader1;
						// continue moves on to the next material, so a replaced shader never
						// reaches the warning check below.
						continue;
					case "StubbedShader/fx/hgcloudremap":
						mat.shader = shader2;
						// These keywords turn on shader variants on top of the swapped shader; the
						// hgcloudremap and cloudintersectionremap cases are the only ones that set
						// any.
						mat.EnableKeyword("USE_CLOUDS");
						mat.EnableKeyword("VERTEXCOLOR");
						mat.EnableKeyword("_EMISSION");
						continue;
					case "StubbedShader/fx/hgopaquecloudremap":
						mat.shader = shader3;
						continue;
					case "StubbedShader/fx/cloudintersectionremap":
						mat.shader = shader4;
						mat.EnableKeyword("CLOUDOFFSET");
						mat.EnableKeyword("USE_CLOUDS");
						mat.EnableKeyword("_EMISSION");
						continue;
					case "StubbedShader/fx/hgdistortion":
						mat.shader = shader5;
						continue;
					case "StubbedShader/fx/solidparallax":
						mat.shader = shader6;
						continue;
					case "StubbedShader/fx/hgforwardplanet":
						mat.shader = shader7;
						continue;
					case "StubbedShader/environment/distantwater":
						mat.shader = shader8;
						continue;
					case "StubbedShader/deferred/hgtriplanarterrainblend":
						mat.shader = shader9;
						continue;
					case "StubbedShader/deferred/hgsnowtopped":
						mat.shader = shader10;
						continue;
				}
				// Reached only when no case matched. The check lowercases the name, so for example
				// "StubbedShader/fx/Foo" contains "stub" and is reported, but only when debugAll
				// is on.
				if (PlasmaLog.debugAll && (mat.shader.name.ToLower().Contains("stub") || mat.shader.name.ToLower().Contains("hopoo")))
				{
					PlasmaLog.LogWarn("[VF2Plugin]: Unable to find shader for stub " + mat.shader.name, true);
				}
			}
		}
	}
}
