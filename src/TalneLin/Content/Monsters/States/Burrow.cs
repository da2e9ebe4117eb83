using RoR2;
using UnityEngine;

namespace TalneLin.Content.Monsters.States
{
    /// <summary>
    /// Spawn state of the burrowing construct: shows the burrow effect where it comes up, then
    /// hands over to the main state once the duration has passed.
    /// </summary>
    public class Burrow : EntityStates.BaseState
    {
        public static GameObject effect;
        public static float duration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (effect)
            {
                EffectManager.SimpleEffect(effect, base.transform.position, Quaternion.identity, false);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority() => EntityStates.InterruptPriority.Death;
    }
}
