/*
 * Asset type describing one skill: name, description, token, icon and SkillDef, unlock and
 * character details, entity state types, and projectiles, effects, buffs and other assets. Init
 * indexes each asset by Name.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "sssbBlank", menuName = "SyneRel/SpikeStrip/SkillBase", order = 5)]
	public class SSSkillBaseSO : ScriptableObject
	{
		public string Name = "";
		[TextArea(0, 5)]
		public string Description = "";
		public string SkillToken = "";
		public Sprite SkillIcon;
		public SkillDef SkillDefinition;

		/// <summary>
		/// String and string are the same type, so these fields are plain strings that default to
		/// empty.
		/// </summary>
		public String PrerequisiteIdentifier = "";
		public String AchievementName = "";

		public String CharacterName = "";
		public String OwnerBodyPath = "";
		public String SkillFamilyPath = "";

		/// <summary>
		/// Starts as an empty array so a loop over it does nothing when an asset adds no types.
		/// </summary>
		public Type[] EntityStateTypes = new Type[0];

		public GameObject[] Projectiles;
		public GameObject[] Effects;

		public BuffDef[] buffs;

		public GameObject[] MiscGameObjects;
		public Texture[] MiscTextures;
		public SkillDef[] MiscSkillDefs;
	}
}
