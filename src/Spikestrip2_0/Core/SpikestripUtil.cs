/*
 * Shared helpers for content pieces: stack scaling, colours from 0-255 values, synchronous game
 * asset loads, shader and renderer set-up for bundle prefabs, expansion requirements, empty prefabs,
 * array edits, networked sound events, skin baking, inert skill defs and unpooled effects.
 * UpdateGameObjectShader and GenerateRendererInfos are also called as extension methods, through
 * SpikestripUtilExtensions.
 */
using System;
using System.Linq;
using R2API;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace Spikestrip2_0.Core
{
    public static class SpikestripUtil
    {
        /// <summary>The game's standard shader.</summary>
        public static Shader hopoothegames => AddressablesLoad<Shader>("RoR2/Base/Shaders/HGStandard.shader");

        // The game's glass of the Infusion item, and the distortion shells of the wisp and of the artifact shell.
        public static Material infusionGlassMaterial => AddressablesLoad<Material>("RoR2/Base/Infusion/matInfusionGlass.mat");
        public static Material wispGlassDistortionMaterial => AddressablesLoad<Material>("RoR2/Base/Wisp/matWispGlassDistortion.mat");
        public static Material artifactShellDistortionMaterial => AddressablesLoad<Material>("RoR2/Base/ArtifactShell/matArtifactShellDistortion.mat");

        // The value at one stack is baseValue, and each further stack adds stackValue.
        public static int StackScaling(int baseValue, int stackValue, int stacks) => baseValue + stackValue * (stacks - 1);
        public static float StackScaling(float baseValue, float stackValue, int stacks) => baseValue + stackValue * (stacks - 1);

        /// <summary>The game's empty model, shown where an unlockable has no model of its own.</summary>
        public static GameObject nullModel => LegacyLoad<GameObject>("Prefabs/NullModel");

        // A coefficient as a percentage for descriptions: 0.75 gives 75.
        public static float Percent(float coefficient) => (float)Math.Round(coefficient * 100, 2);

        public static Color ColorRGB(float r, float g, float b, float a = 1f) => new Color(r / 255f, g / 255f, b / 255f, a);

        public static T AddressablesLoad<T>(string key) => Addressables.LoadAssetAsync<T>(key).WaitForCompletion();
        public static T LegacyLoad<T>(string path) where T : UnityEngine.Object => LegacyResourcesAPI.Load<T>(path);

        /// <summary>
        /// Puts the game's standard shader on every material of the prefab's renderers. With additive
        /// set, the material's emission is kept as the shader's emission colour.
        /// </summary>
        public static GameObject UpdateGameObjectShader(GameObject gameObject, bool additive = false)
        {
            foreach (var renderer in gameObject.GetComponentsInChildren<Renderer>(true))
            {
                foreach (var material in renderer.sharedMaterials.Where(m => m))
                {
                    material.shader = hopoothegames;
                    if (additive && material.HasProperty("_EmissionColor"))
                    {
                        material.SetColor("_EmColor", material.GetColor("_EmissionColor"));
                    }
                }
            }
            return gameObject;
        }

        public static CharacterModel.RendererInfo[] GenerateRendererInfos(GameObject gameObject, bool ignoreOverlays = false) =>
            gameObject.GetComponentsInChildren<Renderer>(true).Select(renderer => new CharacterModel.RendererInfo
            {
                renderer = renderer,
                defaultMaterial = renderer.sharedMaterial,
                defaultShadowCastingMode = renderer.shadowCastingMode,
                ignoreOverlays = ignoreOverlays,
            }).ToArray();

        /// <summary>Ties the prefab to the plug-in's expansion.</summary>
        public static void RequireExpansion(GameObject prefab)
        {
            if (!prefab.TryGetComponent(out ExpansionRequirementComponent requirement)) requirement = prefab.AddComponent<ExpansionRequirementComponent>();
            requirement.requiredExpansion = SpikestripContent.ExpansionDef;
        }

        public static GameObject EmptyPrefab(string name, bool registerNetwork = true)
        {
            var temporary = new GameObject(name);
            var prefab = PrefabAPI.InstantiateClone(temporary, name, registerNetwork);
            UnityEngine.Object.Destroy(temporary);
            return prefab;
        }

        /// <summary>A networked sound event for the sound's name, registered with the content.</summary>
        public static NetworkSoundEventDef nseFromString(string eventName)
        {
            var def = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            def.name = "nse" + eventName;
            def.eventName = eventName;
            ContentAddition.AddNetworkSoundEventDef(def);
            return def;
        }

        /// <summary>
        /// Applies the source model's default skin to the target (a copy of it) for good, and removes
        /// the target's skin controller so nothing applies a skin to it again.
        /// </summary>
        public static void BakeDefaultSkin(GameObject source, GameObject target)
        {
            var skins = source.GetComponent<ModelSkinController>();
            if (skins && skins.skins.Length > 0)
            {
                skins.skins[0].Apply(target);
            }
            UnityEngine.Object.DestroyImmediate(target.GetComponent<ModelSkinController>());
        }

        public static void AppendArrayIfMissing<T>(ref T[] array, T value)
        {
            if (Array.IndexOf(array, value) >= 0) return;
            Array.Resize(ref array, array.Length + 1);
            array[array.Length - 1] = value;
        }

        public static void RemoveFromArray<T>(ref T[] array, T value)
        {
            int index = Array.IndexOf(array, value);
            if (index >= 0) array = array.Where((_, i) => i != index).ToArray();
        }

        // A skill def from a bundle without an activation state gets the idle state, so using it does nothing.
        public static void FillInertSkillDef(RoR2.Skills.SkillDef skillDef)
        {
            if (skillDef.activationState.stateType == null) skillDef.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.Idle));
        }

        // Each spawn of the effect is then a new copy, not one reused from the effect pool.
        public static void DisableEffectPooling(GameObject effect)
        {
            if (!effect.TryGetComponent(out VFXAttributes attributes)) attributes = effect.AddComponent<VFXAttributes>();
            attributes.DoNotPool = true;
        }
    }

    // Extension forms; "using static SpikestripUtil" imports only the plain forms above.
    public static class SpikestripUtilExtensions
    {
        public static GameObject UpdateGameObjectShader(this GameObject gameObject, bool additive = false) => SpikestripUtil.UpdateGameObjectShader(gameObject, additive);
        public static CharacterModel.RendererInfo[] GenerateRendererInfos(this GameObject gameObject, bool ignoreOverlays = false) => SpikestripUtil.GenerateRendererInfos(gameObject, ignoreOverlays);
    }
}
