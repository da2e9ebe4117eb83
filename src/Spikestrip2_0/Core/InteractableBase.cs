/*
 * Turns a subclass into a networked interactable that the scene director can spawn. Init runs in a
 * fixed order. First it calls SetHooks. Then AssignPrefab fills InteractablePrefab, which is
 * registered as a network prefab. When UsesDirector is true, Init builds a ground-node spawn card
 * and a director card through the two virtual Modify methods. Both cards are fields shared between
 * those steps, so overrides work on the instances the base already created and must call
 * AddInteractable themselves.
 */
using R2API;
using RoR2;
using RoR2.Navigation;
using System;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public abstract class InteractableBase<T> : ContentBase<T> where T : InteractableBase<T>
    {
        /// <summary>
        /// The prefab for the interactable
        /// </summary>
        public GameObject InteractablePrefab;
        /// <summary>
        /// The interactable spawncard of the interactable
        /// </summary>
        public InteractableSpawnCard InteractableSpawnCard;
        /// <summary>
        /// The directorcard of the interactable
        /// </summary>
        public DirectorCard DirectorCard;

        /// <summary>
        /// The name of the interactable
        /// </summary>
        /// <returns></returns>
        public abstract string InteractableName { get; }

        public override string ConfigSection => "Interactables";
        public override string ConfigName => InteractableName;

        /// <summary>
        /// Assign the variable <see cref="InteractablePrefab"/>
        /// </summary>
        public abstract void AssignPrefab();
        /// <summary>
        /// Add your On Methods and IL Methods here.
        /// </summary>
        public abstract void SetHooks();

        /// <summary>
        /// Override and return false if you do not want your interactable to be added through a directorcard
        /// </summary>
        public virtual bool UsesDirector => true;

        public override void Init()
        {
            // Just did this to be safe
            SetHooks();

            AssignPrefab();

            // Registration is skipped when AssignPrefab left the prefab unset.
            if (InteractablePrefab)
            {
                SpikestripUtil.RequireExpansion(InteractablePrefab);
                PrefabAPI.RegisterNetworkPrefab(InteractablePrefab);
            }

            if (UsesDirector)
            {
                // The card is created before ModifySpawnCard, so an override can call
                // base.ModifySpawnCard and then change fields on the same instance.
                InteractableSpawnCard = ScriptableObject.CreateInstance<InteractableSpawnCard>();
                ModifySpawnCard();

                // Create a new directorcard for our interactable, and modify it to our liking
                // NOTE: The reason that we create it here is so that you can inherit InteractableBase, 
                // and start overriding things from here, AND still have your own entirely custom DirectorCard class/new contents and values
                DirectorCard = new DirectorCard();
                ModifyDirectorCardAndAddInteractable();
            }
        }

        /// <summary>
        /// Override this function if you wish to add your own custom modifications to the <see cref="InteractableSpawnCard"/>.
        /// </summary>
        public virtual void ModifySpawnCard()
        {
            // Only spaces are removed, so "Cursed Shrine" gives the asset name "iscCursedShrine".
            InteractableSpawnCard.name = "isc" + InteractableName.Replace(" ", "");
            InteractableSpawnCard.prefab = this.InteractablePrefab;
            InteractableSpawnCard.sendOverNetwork = true;
            // Ground nodes are the default; an override can change the graph type after calling
            // the base.
            InteractableSpawnCard.nodeGraphType = MapNodeGroup.GraphType.Ground;
        }

        /// <summary>
        /// Override this function if you wish to add your own custom modifications to the <see cref="DirectorCard"/> in this function that will also add your interactable and its DirectorCard to the game.
        /// </summary>
        public virtual void ModifyDirectorCardAndAddInteractable()
        {
            // The base only links the spawn card. The interactable reaches the director only if an
            // override also calls AddInteractable.
            DirectorCard.spawnCard = InteractableSpawnCard;
        }

        /// <summary>
        /// Use this function within the <see cref="ModifyDirectorCardAndAddInteractable"/> function call to add the interactable's DirectorCard to the game's DirectorAPI.
        /// <para>Valid Categories are "Lunar" "Void" "Enigma" "Interactable" "SpecialInteractable" "Drone"</para>
        /// <para>Optional stageName will add your interactable to just that stage</para>
        /// </summary>
        public void AddInteractable(string categoryName, string stageName = null)
        {
            // Uses the DirectorCard field, so it must be called after Init has created and
            // configured that card.
            DirectorUtil.AddInteractable(DirectorCard, categoryName, stageName);
        }
    }
}
