// Stand-in for game states that the plug-in names: FrozenState (the body machine held frozen for its
// duration, then back to its main state), Commando's pistol fire (FirePistol2's statics), and the
// spread bloom that shots add to a body.
using UnityEngine;

namespace EntityStates
{
    public class FrozenState : BaseState
    {
        public float freezeDuration;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= freezeDuration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Frozen;
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseSkillState
    {
        public static string firePistolSoundString = "";
        public static GameObject muzzleEffectPrefab;
    }
}

namespace RoR2
{
    public partial class CharacterBody
    {
        // Stand-in figures: each shot adds to the bloom (up to 1), which relaxes fully in a second; full bloom spreads 5 degrees.
        [System.NonSerialized] float bloom, bloomTime;
        float currentBloom => Mathf.Max(0f, bloom - (Time.fixedTime - bloomTime));
        public float spreadBloomAngle => currentBloom * 5f;
        public void AddSpreadBloom(float value)
        {
            bloom = Mathf.Min(1f, currentBloom + value);
            bloomTime = Time.fixedTime;
        }
    }
}
