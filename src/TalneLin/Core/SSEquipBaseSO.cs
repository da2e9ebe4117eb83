/*
 * Asset type describing one equipment: name, token, pickup and description text, icon, pickup and
 * display models, buffs and cooldown. Init indexes each asset by EquipName.
 */
using RoR2;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssebBlank", menuName = "SyneRel/SpikeStrip/EquipBase", order = 1)]
	public class SSEquipBaseSO : ScriptableObject
    {
		public string EquipName = "";
		public string EquipToken = "";
		/// <summary>
		/// TextArea(0, 5) shows a multi-line text box in the inspector that grows to at most five
		/// lines.
		/// </summary>
		[TextArea(0, 5)]
		public string EquipPickup = "";
		[TextArea(0, 5)]
		public string EquipDescription = "";

		public Sprite Icon;
		public GameObject pickupObject;
		public GameObject displayObject;
		public GameObject[] extraDisplayObjects;

		public BuffDef associatedBuff;
		public BuffDef[] buffs;

		/// <summary>
		/// Defaults to 45 for new assets; an asset's saved value overrides it.
		/// </summary>
		public float Cooldown = 45;
    }
}
