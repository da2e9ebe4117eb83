/*
 * Asset type holding one artifact's name, text, icons, code, pickup model, unlock and buffs; Init
 * loads every such asset from the bundle into a dictionary keyed by Name.
 */
using R2API.ScriptableObjects;
using RoR2;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssabBlank", menuName = "SyneRel/SpikeStrip/ArtifactBase", order = 1)]
	public class SSArtifactBaseSO : ScriptableObject
	{
		/// <summary>
		/// Used by Init as the dictionary key, so it has to be unique among artifact assets in the
		/// bundle.
		/// </summary>
		public string Name = "";
		public string OverrideFullName = "";
		public string Description = "";
		public Sprite EnabledIcon;
		public Sprite DisabledIcon;
		public ArtifactCode artifactCode;
		public GameObject pickupModel;

		//Unlockables
		public UnlockableDef unlockableDef;

		public BuffDef[] associatedBuffs;
	}
}
