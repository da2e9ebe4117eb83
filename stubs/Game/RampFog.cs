// Stand-in for the game's ramp fog post-process effect (RoR2.RampFog): its settings, made of the
// post-processing stack's parameters.
using System;
using UnityEngine.Rendering.PostProcessing;

namespace RoR2
{
    [Serializable]
    public sealed class RampFog : PostProcessEffectSettings
    {
        public FloatParameter fogIntensity = new FloatParameter(), fogPower = new FloatParameter(), fogZero = new FloatParameter(), fogOne = new FloatParameter(), skyboxStrength = new FloatParameter();
        public ColorParameter fogColorStart = new ColorParameter(), fogColorMid = new ColorParameter(), fogColorEnd = new ColorParameter();
    }
}
