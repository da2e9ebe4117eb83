/*
 * At Start, builds a fresh RampFog settings object from the public fields and adds it to the
 * target volume's profile. Each parameter gets its value and has its override flag turned on, so
 * the volume applies these numbers instead of the effect's defaults. The fields are only read
 * once, in Start, so later changes to them have no effect. target must be assigned before Start
 * runs, since its profile is used without a null check.
 */
using TalneLin.Core;
using RoR2;
using RoR2.Networking;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering.PostProcessing;

namespace TalneLin.Components
{
    public class TheCoolerRampFog : MonoBehaviour
    {
        public PostProcessVolume target;

        public float intensity = 1;
        public float power = 1;
        public float fogOne = 0.5f;
        public Color32 startColor = Color.white;
        public Color32 middleColor = Color.grey;
        public Color32 endColor = Color.black;
        public float skyboxPower = 0.1f;
        public float fogZero = 0f;

        private void Start()
        {
            RampFog rampFog = ScriptableObject.CreateInstance<RampFog>();
            // Enabling the effect itself is separate from the per-parameter overrides set below.
            rampFog.enabled.value = true;
            rampFog.fogIntensity.value = this.intensity;
            // Without overrideState set to true, the post-processing stack ignores the assigned
            // value and uses the default.
            rampFog.fogIntensity.overrideState = true;
            rampFog.fogPower.value = this.power;
            rampFog.fogPower.overrideState = true;
            rampFog.fogOne.value = this.fogOne;
            rampFog.fogOne.overrideState = true;
            rampFog.fogZero.value = this.fogZero;
            rampFog.fogZero.overrideState = true;
            rampFog.fogColorStart.value = this.startColor;
            rampFog.fogColorStart.overrideState = true;
            rampFog.fogColorMid.value = this.middleColor;
            rampFog.fogColorMid.overrideState = true;
            rampFog.fogColorEnd.value = this.endColor;
            rampFog.fogColorEnd.overrideState = true;
            rampFog.skyboxStrength.value = this.skyboxPower;
            rampFog.skyboxStrength.overrideState = true;
            this.target.profile.AddSettings(rampFog);
        }
    }
}
