/*
 * Scope exit state: it fills the base wind-down's overlay, sound, crosshair and camera settings
 * from Torpor before base.OnEnter, and it runs for 0.2 s.
 */
using EntityStates.Railgunner.Scope;
using EntityStates;
using RoR2;
using UnityEngine;

namespace TalneLin.Content.Skills.States
{
    public class WindDownScopeTorpor : BaseWindDown
    {
        public override void OnEnter()
        {
            this.scopeOverlayPrefab = Torpor.scopeOverlayPrefab;
            this.enterSoundString = "Play_railgunner_m2_scope_out";
            this.crosshairOverridePrefab = Spikestrip2_0.Core.SpikestripUtil.AddressablesLoad<GameObject>("68aca88fb0a2954408252bc25017e154");
            this.cameraParams = Torpor.cameraParams;
            baseDuration = 0.2f;
            base.OnEnter();
        }
    }
}
