// Stand-in for the game's model overlays: CharacterModel's overlay slots, refilled by UpdateOverlays
// after each update from the temporary overlays on the model, and TemporaryOverlayManager's
// timed overlays (alpha animated over their duration, removed when it ends).
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public partial class CharacterModel
    {
        public const int maxOverlays = 6;
        public readonly Material[] currentOverlays = new Material[maxOverlays];
        public int activeOverlayCount;
        internal readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();

        protected void Update()
        {
            foreach (var overlay in temporaryOverlays.ToArray()) overlay.Step(Time.deltaTime);
            UpdateOverlays();
        }

        public void UpdateOverlays() => global::On.RoR2.CharacterModel.updateOverlays.Chain<global::On.RoR2.CharacterModel.orig_UpdateOverlays>(self =>
        {
            self.activeOverlayCount = 0;
            foreach (var overlay in self.temporaryOverlays)
                if (self.activeOverlayCount < maxOverlays) self.currentOverlays[self.activeOverlayCount++] = overlay.materialInstance;
        }, (h, o) => s => h(o, s))(this);
    }

    public class TemporaryOverlayInstance
    {
        public GameObject gameObject;
        public float duration = 1, stopwatch;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        public Material originalMaterial, materialInstance;
        CharacterModel model;

        public void AddToCharacterModel(CharacterModel characterModel)
        {
            model = characterModel;
            materialInstance = new Material(originalMaterial);
            characterModel.temporaryOverlays.Add(this);
        }

        // Ends when its duration is over or its object is gone.
        internal void Step(float deltaTime)
        {
            stopwatch += deltaTime;
            if (animateShaderAlpha) materialInstance.SetFloat("_ExternalAlpha", alphaCurve.Evaluate(stopwatch / duration));
            if (stopwatch >= duration || !gameObject) model.temporaryOverlays.Remove(this);
        }
    }

    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject gameObject) => new TemporaryOverlayInstance { gameObject = gameObject };
    }
}
