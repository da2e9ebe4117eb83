// Stand-in for the game's deployables: a master's deployables by slot, each slot held to its limit
// (the oldest undeployed past it), a Deployable leaving its owner's list when destroyed; skins
// (SkinDef, ModelSkinController); and masters dying with their body.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public enum DeployableSlot { }

    public class Deployable : MonoBehaviour
    {
        public CharacterMaster ownerMaster;
        public UnityEvent onUndeploy = new UnityEvent();

        protected void OnDestroy()
        {
            if (ownerMaster) ownerMaster.RemoveDeployable(this);
        }
    }

    public partial class CharacterMaster
    {
        public struct DeployableInfo
        {
            public Deployable deployable;
            public DeployableSlot slot;
        }

        public bool destroyOnBodyDeath = true;
        public readonly List<DeployableInfo> deployablesList = new List<DeployableInfo>();

        public int GetDeployableCount(DeployableSlot slot) => deployablesList.Count(d => d.slot == slot);
        public int GetDeployableSameSlotLimit(DeployableSlot slot) => R2API.DeployableAPI.GetLimit(this, slot, 1);

        public void AddDeployable(Deployable deployable, DeployableSlot slot)
        {
            deployable.ownerMaster = this;
            deployablesList.Add(new DeployableInfo { deployable = deployable, slot = slot });
            while (GetDeployableCount(slot) > GetDeployableSameSlotLimit(slot))
            {
                var oldest = deployablesList.First(d => d.slot == slot);
                deployablesList.Remove(oldest);
                oldest.deployable.onUndeploy.Invoke();
            }
        }

        public void RemoveDeployable(Deployable deployable) => deployablesList.RemoveAll(d => d.deployable == deployable);

        /// <summary>Kills the body for good and ends the master.</summary>
        public void TrueKill()
        {
            if (body) body.healthComponent.Suicide();
            Destroy(gameObject);
        }
    }

    public class SkinDef : ScriptableObject
    {
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = System.Array.Empty<CharacterModel.RendererInfo>();

        /// <summary>Gives the model's renderers (at the same places in its hierarchy as the skin's under its root) their materials, and its CharacterModel those renderer infos.</summary>
        public void Apply(GameObject modelObject)
        {
            var sources = rootObject.GetComponentsInChildren<Renderer>(true).ToList();
            var targets = modelObject.GetComponentsInChildren<Renderer>(true);
            var infos = rendererInfos.Select(info =>
            {
                info.renderer = targets[sources.IndexOf(info.renderer)];
                info.renderer.sharedMaterial = info.defaultMaterial;
                return info;
            }).ToArray();
            var model = modelObject.GetComponent<CharacterModel>();
            if (model) model.baseRendererInfos = infos;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = System.Array.Empty<SkinDef>();
    }
}
