/*
 * Static helpers for placement and networking: a random ground point near a position found by a
 * downward raycast, the nearest navigation node from the scene's ground or air graph, and
 * registering prefabs with UNet's client scene. A prefab without a valid asset id gets one from an
 * MD5 hash of the prefab name and the calling method, so the same prefab and caller give the same
 * id on every machine running the same code.
 */
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Navigation;
using RoR2.Skills;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using Debug = UnityEngine.Debug;

namespace TalneLin.Core
{
	public static class PlasmaUtils
    {
		/// <summary>
		/// Finds a random position on the terrain given a height and radius.
		/// </summary>
		/// <param name="radius">The radius from which a random distance from the path is chosen.</param>
		/// <param name="topOfCylinderHeight">Imagine a cylinder where the base is anchored at the terrain directly below position. 
		/// Height is the value this cylinder has.</param>
		public static Vector3 RandomTerrainPositionInCylinder(Vector3 position, float radius, float topOfCylinderHeight)
		{
			// Picks a distance in [0, radius] and an angle in [0, 2π], then offsets the position
			// by sin and cos of that angle on x and z and raises it by the cylinder height.
			float randomDistance = UnityEngine.Random.Range(0f, radius);
			float randomAngle = UnityEngine.Random.Range(0f, 2f * Mathf.PI);
			Vector3 placeToCast = new Vector3(position.x + Mathf.Sin(randomAngle) * randomDistance, position.y + topOfCylinderHeight, position.z + Mathf.Cos(randomAngle) * randomDistance);
			Ray ray = new Ray(placeToCast, Vector3.down);
			// The ray is three times the cylinder height long and hits only world-layer colliders,
			// ignoring triggers.
			if (Physics.Raycast(ray, out RaycastHit raycastHit, topOfCylinderHeight * 3f, LayerIndex.world.mask, 
				QueryTriggerInteraction.Ignore))
            {
				return raycastHit.point;
			}
			return placeToCast + Vector3.down * topOfCylinderHeight * 3f;
		}

		/// <summary>
		/// Get the point of a nearest navnode given a position.
		/// </summary>
		public static Vector3 GetNearestNode(Vector3 position, float maxDist = Mathf.Infinity, 
			HullClassification hullSize = HullClassification.Human, bool useAirNodes = false)
        {
            Vector3 finalPosition = position;
			// Without a SceneInfo there is no node graph, so the input position comes back
			// unchanged.
			if (!SceneInfo.instance)
            {
				PlasmaLog.LogWarn("GetNearestNode: SceneInfo.instance is null!");
				return finalPosition;
			}
			NodeGraph nodeGraph = useAirNodes ? SceneInfo.instance.airNodes : SceneInfo.instance.groundNodes;
			// FindClosestNode is given the hull size and maxDist, so with the defaults only
			// human-hull nodes count and distance is unlimited.
			NodeGraph.NodeIndex findClosestNodeOutput = nodeGraph.FindClosestNode(position, hullSize, maxDist);
			// When no node qualifies, the input position is returned instead of an invalid node's
			// position.
			if (findClosestNodeOutput != NodeGraph.NodeIndex.invalid)
            {
				nodeGraph.GetNodePosition(findClosestNodeOutput, out finalPosition);
            }
            else
            {
				return position;
            }
			return finalPosition;
        }

		public static void RegisterNetworkPrefabs(GameObject[] gameObjects)
        {
			for (int i = 0; i < gameObjects.Length; i++)
			{
				RegisterNetworkPrefab(gameObjects[i]);
			}
		}

		public static void RegisterNetworkPrefab(GameObject gameObject)
        {
			// GetComponent returns no identity on a prefab without one, so the one added below is
			// what gets registered.
			NetworkIdentity networkIdentity = gameObject.GetComponent<NetworkIdentity>();
			if (!networkIdentity)
			{
				PlasmaLog.LogWarn("RegisterNetworkPrefab: Adding NetworkID to prefab " + gameObject.name + ", as it has none.");
				networkIdentity = gameObject.AddComponent<NetworkIdentity>();
			}
			if (networkIdentity)
			{
				// Prefabs that already have an asset id are registered with it; the others get an
				// id built below.
				if (networkIdentity.assetId.IsValid())
				{
					ClientScene.RegisterPrefab(gameObject);
				}
				else
				{
					// Frame 0 is this method and frame 1 is its caller, so frame 2 is the method
					// two calls up, whose type and name go into the hash.
					MethodBase methodBase = new StackFrame(2).GetMethod();
					// The string hashed is the prefab name, the assembly-qualified name of that
					// method's type and the method name; its hash becomes the 128-bit asset id.
					ClientScene.RegisterPrefab(gameObject, NetworkHash128.Parse(PrefabAPIMakeHash(gameObject.name + methodBase.DeclaringType.AssemblyQualifiedName + methodBase.Name)));
				}
			}
		}

		/// <summary>
		/// Returns the named field or property of the skill def as a string, e.g. "skillNameToken".
		/// </summary>
		public static string GetSkillMemberDefName(SkillDef skillDef, string memberName)
		{
			object value = skillDef.GetType().GetField(memberName)?.GetValue(skillDef) ?? skillDef.GetType().GetProperty(memberName)?.GetValue(skillDef);
			return value?.ToString();
		}

		/// <summary>
		/// Returns the MD5 digest of the UTF-8 bytes as lowercase hex: 16 bytes give 32 characters,
		/// the length NetworkHash128.Parse reads.
		/// </summary>
		public static string PrefabAPIMakeHash(string s)
        {
			MD5 md5Hash = MD5.Create();
			StringBuilder stringBuilder = new StringBuilder();
			byte[] hash = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(s));
			foreach (byte b in hash)
			{
				// "x2" writes each byte as two lowercase hex digits, keeping leading zeros, so
				// byte 10 becomes "0a".
				stringBuilder.Append(b.ToString("x2"));
			}
			md5Hash.Dispose();
			return stringBuilder.ToString();
		}
	}
}
