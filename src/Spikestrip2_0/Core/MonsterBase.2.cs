/*
 * Registers a subclass's monster body and master with the game. When UsesDirector is true, it also
 * builds a character spawn card and a director card so the director can spawn the monster. Init
 * calls SetHooks, then AssignPrefab, then registers whichever of BodyPrefab and MasterPrefab are
 * set. Next it creates the spawn card and director card and hands each to its virtual Modify
 * method. Overrides of those methods work on the shared CharacterSpawnCard and DirectorCard fields
 * and must call AddMonster themselves for the monster to be added.
 */
using R2API;
using RoR2;
using RoR2.Navigation;
using System;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public abstract class MonsterBase<T> : ContentBase<T> where T : MonsterBase<T>
    {
        /// <summary>
        /// The characterspawncard of the monster
        /// </summary>
        public CharacterSpawnCard CharacterSpawnCard;
        /// <summary>
        /// The directorcard of the monster
        /// </summary>
        public DirectorCard DirectorCard;

        /// <summary>
        /// The prefab for the monster's master
        /// </summary>
        public GameObject MasterPrefab;
        /// <summary>
        /// The prefab for the monster's body
        /// </summary>
        public GameObject BodyPrefab;

        /// <summary>
        /// The name of the monster
        /// </summary>
        /// <returns></returns>
        public abstract string MonsterName { get; }

        public override string ConfigSection => "Monsters";
        public override string ConfigName => MonsterName;

        /// <summary>
        /// Assign the variable <see cref="MasterPrefab"/>
        /// </summary>
        public abstract void AssignPrefab();
        /// <summary>
        /// Add your On Methods and IL Methods here.
        /// </summary>
        public abstract void SetHooks();

        /// <summary>
        /// Override and return false if you do not want your monster to be added through a directorcard
        /// </summary>
        public virtual bool UsesDirector => true;

        public override void Init()
        {
            // Just did this to be safe
            SetHooks();

            AssignPrefab();

            // Body and master are checked separately, so a subclass can set just one; only the
            // body goes through RequireExpansion.
            if (BodyPrefab)
            {
                SpikestripUtil.RequireExpansion(BodyPrefab);
                ContentAddition.AddBody(BodyPrefab);
            }
            if (MasterPrefab) ContentAddition.AddMaster(MasterPrefab);

            if(UsesDirector)
            {
                // Created here, before ModifySpawnCard, so an override can call the base and then
                // change the same instance.
                CharacterSpawnCard = ScriptableObject.CreateInstance<CharacterSpawnCard>();
                ModifySpawnCard();

                // Create a new directorcard for our monster, and modify it to our liking
                // NOTE: The reason that we create it here is so that you can inherit MonsterBase, 
                // and start overriding things from here, AND still have your own entirely custom DirectorCard class/new contents and values
                DirectorCard = new DirectorCard();
                ModifyDirectorCardAndAddInteractable();
            }
        }

        /// <summary>
        /// Override this function if you wish to add your own custom modifications to the <see cref="CharacterSpawnCard"/>.
        /// </summary>
        public virtual void ModifySpawnCard()
        {
            // Only spaces are removed, so "Void Crab" gives the asset name "cscVoidCrab".
            CharacterSpawnCard.name = "csc" + MonsterName.Replace(" ", "");
            // The card points at the master prefab, not the body.
            CharacterSpawnCard.prefab = this.MasterPrefab;
            CharacterSpawnCard.sendOverNetwork = true;
            CharacterSpawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;
            CharacterSpawnCard.requiredFlags = NodeFlags.None;
            // No node flags are required, but nodes flagged TeleporterOK are excluded from
            // spawning.
            CharacterSpawnCard.forbiddenFlags = NodeFlags.TeleporterOK;
        }

        /// <summary>
        /// Override this function if you wish to add your own custom modifications to the <see cref="DirectorCard"/> in this function that will also add your monster and its DirectorCard to the game.
        /// </summary>
        public virtual void ModifyDirectorCardAndAddInteractable()
        {
            // Only the link is made here; the monster is added to the director only when an
            // override calls AddMonster.
            DirectorCard.spawnCard = CharacterSpawnCard;
        }

        /// <summary>
        /// Use this function within the <see cref="ModifyDirectorCardAndAddInteractable"/> function call to add the monster's DirectorCard to the game's DirectorAPI.
        /// <para>Valid Categories are "Champions" "Minibosses" "Basic" "Drones"</para>
        /// <para>Optional stageName will add your monster to just that stage</para>
        /// </summary>
        public void AddMonster(string categoryName, string stageName = null)
        {
            // Reads the DirectorCard field, so it only works after Init has created and filled
            // that card.
            DirectorUtil.AddMonster(DirectorCard, categoryName, stageName);
        }
    }
}
