/*
 * Asset type describing one enemy: its body, master and spawn card, director category, weight,
 * spawn distance and first stage, and the skills, effects, projectiles, buffs, log unlock and
 * other objects it registers. Init indexes each asset by Name.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace TalneLin.Core
{
	[CreateAssetMenu(fileName = "ssebBlank", menuName = "SyneRel/SpikeStrip/EnemyBase", order = 3)]
	public class SSEnemyBaseSO : ScriptableObject
	{
		public string Name = "";

		public GameObject CharacterBody;
		public GameObject CharacterMaster;
		public CharacterSpawnCard CharacterSpawnCard;

		public string CharacterCategory = "";
		public int SelectionWeight = 1;
		public DirectorCore.MonsterSpawnDistance spawnDistance;
		public int MinimumStageCompletion;

		public SkillFamily[] SkillFamilies = new SkillFamily[0];
		public SkillDef[] Skills = new SkillDef[0];
		public GameObject[] Effects = new GameObject[0];
		public GameObject[] Projectiles = new GameObject[0];
		public BuffDef[] Buffs = new BuffDef[0];

		public UnlockableDef logUnlock;

		public GameObject[] MiscGameObjects = new GameObject[0];
	}
}
