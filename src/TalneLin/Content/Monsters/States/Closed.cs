/*
 * Closed pose of the construct. On entry it plays the hide animation and sound, grants the first
 * SigmaConstruct buff on the server and shows the Shield child; on exit it undoes the buff and the
 * shield. The authority switches to Opened as soon as the body is in combat or in danger.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Content.Monsters.States
{
    public class Closed : EntityStates.BaseState
    {

        public BuffDef buffDef;
        public override void OnEnter()
        {
            // Buffs[0] throws if the Buffs array is empty.
            buffDef = Spikestrip2_0.Core.ContentBase<SigmaConstruct>.instance.scriptableObject.Buffs[0];

            base.OnEnter();
            this.PlayAnimation("Body", "RevealedToHidden");
            Util.PlaySound("Play_minorConstruct_hide", base.gameObject);

            if (buffDef && NetworkServer.active)
            {
                base.characterBody.AddBuff(buffDef);
            }
            
            Transform shield = base.FindModelChild("Shield");

            if (shield)
            {
                shield.gameObject.SetActive(true);
            }

        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && (!base.characterBody.outOfCombat || !base.characterBody.outOfDanger))
            {
                outer.SetNextState(new Opened());
            }
        }
        public override void OnExit()
        {
            base.OnExit();
            // Removal uses the same server-only check as AddBuff in OnEnter, so each add is paired
            // with one remove.
            if (buffDef && NetworkServer.active)
            {
                base.characterBody.RemoveBuff(buffDef);
            }
            
            Transform shield = base.FindModelChild("Shield");

            if (shield)
            {
                shield.gameObject.SetActive(false);
            }
        }
    }
}
