/*
 * Base for custom enemies. Init installs hooks, lets the subclass assign its prefabs, and
 * registers whichever of the body and master were set; the body is first passed to
 * SpikestripUtil.RequireExpansion. Unless UsesDirector is false, Init then builds a spawn card and
 * a director card through two overridable steps.
 */
using System;
using RoR2;
using R2API;
using UnityEngine;

namespace Spikestrip2_0.Core {
    public abstract class MonsterBase<T> : ContentBase<T> where T : MonsterBase<T> {
        public override string ConfigSection => "Monsters";

        public override string ConfigName => MonsterName;

        protected MonsterBase() {
        }

        public CharacterSpawnCard CharacterSpawnCard;
        public DirectorCard DirectorCard;

        public GameObject MasterPrefab;
        public GameObject BodyPrefab;

        /// <summary>
        /// Order matters: AssignPrefab must set BodyPrefab and MasterPrefab before they are
        /// registered and before ModifySpawnCard copies MasterPrefab into the card. A prefab left
        /// null is simply not registered.
        /// </summary>
        public override void Init() {
            SetHooks();
            AssignPrefab();
            if (BodyPrefab) {
                SpikestripUtil.RequireExpansion(BodyPrefab);
                ContentAddition.AddBody(BodyPrefab);
            }

            if (MasterPrefab) {
                ContentAddition.AddMaster(MasterPrefab);
            }

            if (UsesDirector) {
                CharacterSpawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
                ModifySpawnCard();
                DirectorCard = new DirectorCard();
                ModifyDirectorCardAndAddInteractable();
            }
        }

        public virtual void ModifySpawnCard() {
            // Spaces are removed from MonsterName, so "Big Crab" gives cscBigCrab.
            CharacterSpawnCard.name = "csc" + MonsterName.Replace(" ", "");
            CharacterSpawnCard.prefab = MasterPrefab;
            CharacterSpawnCard.sendOverNetwork = true;
            CharacterSpawnCard.nodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            CharacterSpawnCard.requiredFlags = RoR2.Navigation.NodeFlags.None;
            // Ground-graph spawn that avoids nodes flagged NoCharacterSpawn and requires no
            // particular flags.
            CharacterSpawnCard.forbiddenFlags = RoR2.Navigation.NodeFlags.NoCharacterSpawn;
        }

        public virtual void ModifyDirectorCardAndAddInteractable() {
            DirectorCard.spawnCard = CharacterSpawnCard;
        }

        /// <summary>
        /// DirectorCard exists only after Init has run with UsesDirector true; otherwise a null
        /// card is passed on.
        /// </summary>
        public void AddMonster(string categoryName, string stageName = null) {
            DirectorUtil.AddMonster(DirectorCard, categoryName, stageName);
        }

        public abstract string MonsterName { get; }

        public abstract void AssignPrefab();

        public virtual bool UsesDirector => true;

        public abstract void SetHooks();
    }
}
