/*
 * Asset type describing one elite: its buff and equipment visuals, colours, ramp texture, tier and
 * extra objects and buffs. Init indexes each one by Name.
 */
using RoR2;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssebBlank", menuName = "SyneRel/SpikeStrip/EliteBase", order = 7)]
	public class SSEliteBaseSO : ScriptableObject
    {

		/// <summary>
		/// The explicit numbers are what gets stored in assets, so changing one would alter the
		/// tier of existing assets even though declaration order stays the same; TierTwo is 3 and
		/// Honor is 2.
		/// </summary>
		public enum EliteTierType 
		{
			TierOne = 1,
			TierTwo = 3,
			Honor = 2,
			Lunar = 4,
		}

		public string Name;
		public Sprite buffSprite;

		public Sprite EquipmentIcon;
		public string EquipmentName;
		public string AffixDescriptionMainWord;
		public Color eliteColor = Color.white;
		public Color affixColor = Color.white;

		public Texture2D EliteRampTexture;

		public EliteTierType tier = EliteTierType.TierOne;
		public GameObject EquipmentDisplayModel;
		public Material OverlayMaterial;

		/// <summary>
		/// Start as empty arrays rather than null, so code can loop over them when an asset leaves
		/// them unset.
		/// </summary>
		public GameObject[] MiscGameObjects = new GameObject[0];
		public BuffDef[] MiscBuffs = new BuffDef[0];
    }
}
