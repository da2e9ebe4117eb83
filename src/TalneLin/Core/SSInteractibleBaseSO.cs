/*
 * Asset type holding one interactable's spawn card, spawn distance, category, weight and minimum
 * stage count; Init indexes each asset by InteractableName.
 */
using RoR2;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssibBlank", menuName = "SyneRel/SpikeStrip/InterableBase", order = 2)]
	public class SSInteractibleBaseSO : ScriptableObject
	{
		public string InteractableName = "";

		public InteractableSpawnCard InteractableSpawnCard;
		public DirectorCore.MonsterSpawnDistance spawnDistance;

		public bool UsesDirector = true;
		public string interactableCategory = "";
		/// <summary>
		/// Defaults to 1 and UsesDirector defaults to true, so a new asset starts with these values
		/// until it is edited.
		/// </summary>
		public int SelectionWeight = 1;
		public int MinimumStageCompletion;
	}
}
