/*
 * Plays the reveal animation and sound. On the authority it returns to Closed once the body is out
 * of combat and out of danger, which is the negation of Closed's exit test.
 */
using RoR2;
using UnityEngine;

namespace TalneLin.Content.Monsters.States
{
    public class Opened : EntityStates.BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            this.PlayAnimation("Body", "HiddenToRevealed");
            Util.PlaySound("Play_minorConstruct_attack_bodyOpen", base.gameObject);

        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.characterBody.outOfCombat && base.characterBody.outOfDanger)
            {
                outer.SetNextState(new Closed());
            }
        }
    }
}
