/*
 * Turns a subclass's name, description and icons into an artifact definition and registers it with
 * the content and language systems. It then ties the subclass's hooks to run state: SetHooks runs
 * when this artifact is enabled and UnsetHooks when it is disabled. Events only reach it after
 * Init has subscribed.
 */
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2.UI;
using RoR2.EntityLogic;
using On;

namespace Spikestrip2_0.Core
{
    /// <summary>
    /// T is the subclass itself, so each artifact is its own ContentBase type.
    /// </summary>
    public abstract class ArtifactBase<T> : ContentBase<T> where T : ArtifactBase<T>
    {
        /// <summary>
        /// Null until Init runs, and the enable/disable filters compare against it.
        /// </summary>
        public ArtifactDef artifactDef;
        public abstract string Name { get; }
        public abstract string Description { get; }
        public abstract Sprite EnabledIcon { get; }
        public abstract Sprite DisabledIcon { get; }
        public override string ConfigSection { get => "Artifacts"; }
        public override string ConfigName { get => GetFullName(); }
        /// <summary>
        /// When this is null or empty, GetFullName builds "Artifact of " plus Name instead.
        /// </summary>
        public virtual string OverrideFullName { get => null; }

        public override void Init()
        {
            artifactDef = ScriptableObject.CreateInstance<ArtifactDef>();
            artifactDef.cachedName = Name;
            // Tokens come from the uppercased Name; Name "Foo" gives
            // "SPIKESTRIPARTIFACT_FOO_NAME", so two artifacts sharing a Name share tokens.
            artifactDef.nameToken = "SPIKESTRIPARTIFACT_" + Name.ToUpper() + "_NAME";
            artifactDef.descriptionToken = "SPIKESTRIPARTIFACT_" + Name.ToUpper() + "_DESCRIPTION";
            artifactDef.smallIconSelectedSprite = EnabledIcon;
            artifactDef.smallIconDeselectedSprite = DisabledIcon;
            artifactDef.requiredExpansion = RequiredExpansionHolder;
            ContentAddition.AddArtifactDef(artifactDef);
            LanguageAPI.Add(artifactDef.nameToken, GetFullName());
            LanguageAPI.Add(artifactDef.descriptionToken, Description);
            RunArtifactManager.onArtifactEnabledGlobal += OnArtifactEnabled;
            RunArtifactManager.onArtifactDisabledGlobal += OnArtifactDisabled;
        }
        
        private void OnArtifactEnabled(RunArtifactManager runArtifactManager, ArtifactDef enabledArtifact)
        {
            // These global events fire for every artifact, so a reference comparison selects this
            // one.
            if (enabledArtifact == artifactDef)
            {
                SetHooks();
            }
        }
        private void OnArtifactDisabled(RunArtifactManager runArtifactManager, ArtifactDef disabledArtifact)
        {
            if (disabledArtifact == artifactDef)
            {
                UnsetHooks();
            }
        }

        public abstract void SetHooks();
        public abstract void UnsetHooks();
        public bool ArtifactActive()
        {
            // Returns false outside a run, when no manager instance exists.
            return RunArtifactManager.instance && RunArtifactManager.instance.IsArtifactEnabled(artifactDef);
        }

        public string GetFullName()
        {
            // Name "Foo" with no override yields "Artifact of Foo".
            return string.IsNullOrEmpty(OverrideFullName) ? "Artifact of " + Name : OverrideFullName;
        }
    }
}
