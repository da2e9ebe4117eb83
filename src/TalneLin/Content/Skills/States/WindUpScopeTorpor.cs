/*
 * Scope entry state, set up like the wind-down but with the scope-in sound, its own crosshair and
 * a 0.1 s duration, and with ActiveScopeTorpor as the state that follows it.
 */
using EntityStates.Railgunner.Scope;
using EntityStates;
using RoR2;
using UnityEngine;

namespace TalneLin.Content.Skills.States
{
    public class WindUpScopeTorpor : BaseWindUp
    {
        public override void OnEnter()
        {
            this.scopeOverlayPrefab = Torpor.scopeOverlayPrefab;
            this.enterSoundString = "Play_railgunner_m2_scope_in";
            this.crosshairOverridePrefab = Spikestrip2_0.Core.SpikestripUtil.AddressablesLoad<GameObject>("8323d172701659846b133b5a84b01111");
            this.cameraParams = Torpor.cameraParams;
            baseDuration = 0.1f;
            base.OnEnter();
        }
        public override BaseActive GetNextState()
        {
            return new ActiveScopeTorpor();
        }
    }
}
