// Stand-in for the game's artifacts: ArtifactDef, the run's RunArtifactManager (which comes with
// every run; its stand-in entry point SetArtifactEnabled turns an artifact on or off in the run and
// raises the global events) and R2API's ContentAddition.AddArtifactDef.
using System;
using System.Collections.Generic;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class ArtifactDef : ScriptableObject
    {
        public string cachedName, nameToken, descriptionToken;
        public Sprite smallIconSelectedSprite, smallIconDeselectedSprite;
        public ExpansionDef requiredExpansion;
    }

    public class RunArtifactManager : NetworkBehaviour
    {
        public static RunArtifactManager instance { get; private set; }
        public static event Action<RunArtifactManager, ArtifactDef> onArtifactEnabledGlobal, onArtifactDisabledGlobal;
        readonly HashSet<ArtifactDef> enabledArtifacts = new HashSet<ArtifactDef>();

        protected void OnEnable() => instance = this;
        protected void OnDisable() { if (instance == this) instance = null; }
        public bool IsArtifactEnabled(ArtifactDef artifactDef) => enabledArtifacts.Contains(artifactDef);

        /// <summary>Stand-in entry point: turns the artifact on or off in this run; a change raises the matching global event.</summary>
        public void SetArtifactEnabled(ArtifactDef artifactDef, bool enabled)
        {
            if (enabled ? enabledArtifacts.Add(artifactDef) : enabledArtifacts.Remove(artifactDef))
                (enabled ? onArtifactEnabledGlobal : onArtifactDisabledGlobal)?.Invoke(this, artifactDef);
        }
    }

    public partial class Run
    {
        protected void Awake() => gameObject.AddComponent<RunArtifactManager>();
    }
}

namespace R2API
{
    public static partial class ContentAddition
    {
        public static bool AddArtifactDef(ArtifactDef artifactDef) => ContentManager.Add(ContentManager.added.artifactDefs, artifactDef);
    }
}
