/*
 * Asset type describing one item: name, tier, token, pickup and description text, tags, icon,
 * models and buffs. Init indexes each asset by ItemName.
 */
using RoR2;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssibBlank", menuName = "SyneRel/SpikeStrip/ItemBase", order = 0)]
	public class SSItemBaseSO : ScriptableObject
	{
		public string ItemName = "";
		/// <summary>
		/// New assets start at NoTier with an empty tags array, so an unedited asset has no tier
		/// and no tags.
		/// </summary>
		public ItemTier ItemTier = ItemTier.NoTier;
		public string ItemToken = "";
		[TextArea(0, 5)]
		public string ItemPickup = "";
		[TextArea(0, 5)]
		public string ItemDescription = "";
		public ItemTag[] tags = new ItemTag[0];

		public Sprite Icon;
		public GameObject pickupObject;
		public GameObject displayObject;
		public GameObject[] extraDisplayObjects;

		public BuffDef[] buffs;
	}
}
