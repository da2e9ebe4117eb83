// Stand-in for the survivor parts the plug-in's skills build on: Railgunner's scope states (wind-up,
// active, wind-down), its snipe and its active reload (Reloading, Boosted, Waiting) with the reload
// bar; Artificer's fire bolt gauntlets; Acrid's damage type controller; camera parameters, crosshair
// overrides and the sniper target viewer. The stand-in has no camera and no HUD: overlays are live
// copies of their prefabs, made and removed with the states that show them.
using System.Collections.Generic;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;

namespace EntityStates.Railgunner.Scope
{
    /// <summary>Shows the scope overlay and asks for the scope's crosshair while it runs.</summary>
    public abstract class BaseScopeState : BaseSkillState
    {
        public static string mecanimBoolName = "isScoped";
        public GameObject scopeOverlayPrefab, crosshairOverridePrefab;
        public CharacterCameraParams cameraParams;
        public CrosshairUtils.OverrideRequest crosshairOverrideRequest;
        GameObject overlay;

        public override void OnEnter()
        {
            base.OnEnter();
            if (scopeOverlayPrefab) overlay = Object.Instantiate(scopeOverlayPrefab);
            if (crosshairOverridePrefab) crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(characterBody, crosshairOverridePrefab, CrosshairUtils.OverridePriority.Skill);
        }

        public override void OnExit()
        {
            EndScopeParamsOverride(0f);
            RemoveOverlay(0f);
            crosshairOverrideRequest?.Dispose();
            base.OnExit();
        }

        public void EndScopeParamsOverride(float transitionDuration) { } // no camera in the stand-in
        public void RemoveOverlay(float transitionDuration)
        {
            if (overlay) Object.Destroy(overlay, transitionDuration);
        }

        // The next scope state carries on for the skill that started the scope.
        protected void SetNextScopeState(BaseScopeState next)
        {
            next.activatorSkillSlot = activatorSkillSlot;
            outer.SetNextState(next);
        }
    }

    /// <summary>Plays its sound and hands over to the active scope after its duration.</summary>
    public abstract class BaseWindUp : BaseScopeState
    {
        public string enterSoundString;
        public float baseDuration, duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(enterSoundString, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) SetNextScopeState(GetNextState());
        }

        public abstract BaseActive GetNextState();
    }

    /// <summary>Scoped while the skill's key is held: plays its loop and overrides the primary skill; letting go winds the scope down.</summary>
    public abstract class BaseActive : BaseScopeState
    {
        public LoopSoundDef loopSound;
        public LoopSoundManager.SoundLoopPtr loopPtr;
        public SkillDef primaryOverride;
        public GenericSkill overriddenSkill;

        public override void OnEnter()
        {
            base.OnEnter();
            if (loopSound) loopPtr = LoopSoundManager.PlaySoundLoopLocal(gameObject, loopSound);
            var primary = skillLocator ? skillLocator.primary : null;
            if (primary)
            {
                TryOverrideSkill(primary);
                primary.onSkillChanged += TryOverrideSkill;
            }
            var animator = GetModelAnimator();
            if (animator) animator.SetBool(mecanimBoolName, true);
        }

        // Puts the override (back) on the skill, also when the skill changes while scoped.
        public void TryOverrideSkill(GenericSkill skill)
        {
            if (!skill || !primaryOverride) return;
            overriddenSkill = skill;
            skill.SetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && !IsKeyDownAuthority()) SetNextScopeState(GetNextState());
        }

        public override void OnExit()
        {
            LoopSoundManager.StopSoundLoopLocal(loopPtr);
            if (skillLocator && skillLocator.primary) skillLocator.primary.onSkillChanged -= TryOverrideSkill;
            if (overriddenSkill) overriddenSkill.UnsetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
            var animator = GetModelAnimator();
            if (animator) animator.SetBool(mecanimBoolName, false);
            base.OnExit();
        }

        public abstract BaseWindDown GetNextState();
    }

    /// <summary>Plays its sound, then returns the machine to its main state after its duration.</summary>
    public abstract class BaseWindDown : BaseScopeState
    {
        public string enterSoundString;
        public float baseDuration, duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            Util.PlaySound(enterSoundString, gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }
    }
}

namespace EntityStates.Railgunner.Weapon
{
    /// <summary>One snipe: bullets of damageCoefficient times damage along the aim (the subclass may change the attack first), paid with a secondary stock when asked.</summary>
    public abstract class BaseFireSnipe : BaseState
    {
        public GameObject crosshairOverridePrefab, hitEffectPrefab, muzzleFlashPrefab, tracerEffectPrefab;
        public string fireSoundString, headshotSoundString, animationStateName, animationPlaybackRateParam, animationLayerName, muzzleName;
        public float force, damageCoefficient, critDamageMultiplier, bulletRadius, baseDuration, recoilAmplitudeY, recoilAmplitudeX, procCoefficient,
            piercingDamageCoefficientPerTarget, minSpread, maxSpread, maxDistance, spreadYawScale, spreadPitchScale, spreadBloomValue, selfKnockbackForce;
        public int bulletCount;
        public bool queueReload, isPiercing, useSmartCollision, useSecondaryStocks, wasMiss = true, wasAtLeastOneWeakpoint;
        float duration;
        CrosshairUtils.OverrideRequest crosshairOverrideRequest;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            if (crosshairOverridePrefab) crosshairOverrideRequest = CrosshairUtils.RequestOverrideForBody(characterBody, crosshairOverridePrefab, CrosshairUtils.OverridePriority.Skill);
            Util.PlaySound(fireSoundString, gameObject);
            PlayAnimation(animationLayerName, animationStateName, animationPlaybackRateParam, duration);
            if (useSecondaryStocks && skillLocator.secondary) skillLocator.secondary.DeductStock(1);
            AddRecoil(-recoilAmplitudeY, -recoilAmplitudeY, -recoilAmplitudeX, recoilAmplitudeX);
            if (muzzleFlashPrefab) EffectManager.SimpleMuzzleFlash(muzzleFlashPrefab, gameObject, muzzleName, false);
            if (!isAuthority) return;
            Ray aimRay = GetAimRay();
            var bulletAttack = new BulletAttack
            {
                owner = gameObject, weapon = gameObject, origin = aimRay.origin, aimVector = aimRay.direction, minSpread = minSpread, maxSpread = maxSpread,
                bulletCount = (uint)bulletCount, damage = damageCoefficient * damageStat, force = force, procCoefficient = procCoefficient, radius = bulletRadius,
                maxDistance = maxDistance, smartCollision = useSmartCollision, isCrit = RollCrit(), muzzleName = muzzleName,
                tracerEffectPrefab = tracerEffectPrefab, hitEffectPrefab = hitEffectPrefab,
            };
            ModifyBullet(bulletAttack);
            bulletAttack.Fire();
            characterBody.AddSpreadBloom(spreadBloomValue);
            if (characterMotor) characterMotor.ApplyForce(-selfKnockbackForce * aimRay.direction);
            if (wasAtLeastOneWeakpoint) Util.PlaySound(headshotSoundString, gameObject);
        }

        public virtual void ModifyBullet(BulletAttack bulletAttack) { }
        public virtual EntityState InstantiateBackpackState() => null; // the stand-in's Railgunner has no backpack states

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            crosshairOverrideRequest?.Dispose();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Skill;
    }
}

namespace EntityStates.Railgunner.Reload
{
    /// <summary>The reload machine's rest.</summary>
    public class Waiting : BaseState { }

    /// <summary>A boosted reload: the next shot adds its bonus damage.</summary>
    public class Boosted : BaseState
    {
        public float bonusDamageCoefficient;
        public float GetBonusDamage() => bonusDamageCoefficient * damageStat;
        public void ConsumeBoost(bool queueReload) => outer.SetNextState(new Waiting());
    }

    /// <summary>The active reload: overrides the primary skill and shows the reload bar; a boost window opens after its delay.</summary>
    public class Reloading : BaseState
    {
        public SkillDef primaryOverride;
        public GameObject overlayPrefab;
        public string overlayChildLocatorEntry, failSoundString, endNoBoostSoundString;
        public float boostWindowDuration, boostWindowDelay, boostGracePeriod, baseDuration, duration, adjustedBoostWindowDelay, adjustedBoostWindowDuration;
        public List<ActiveReloadBarController> reloadUiList = new List<ActiveReloadBarController>();
        GameObject overlay;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            adjustedBoostWindowDelay = boostWindowDelay / attackSpeedStat;
            adjustedBoostWindowDuration = boostWindowDuration / attackSpeedStat;
            if (skillLocator.primary) skillLocator.primary.SetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
            if (!overlayPrefab) return;
            overlay = Object.Instantiate(overlayPrefab);
            reloadUiList.AddRange(overlay.GetComponentsInChildren<ActiveReloadBarController>());
        }

        // The window, with the grace period on both sides.
        public bool IsInBoostWindow() => fixedAge >= adjustedBoostWindowDelay - boostGracePeriod && fixedAge <= adjustedBoostWindowDelay + adjustedBoostWindowDuration + boostGracePeriod;

        public override void OnExit()
        {
            if (skillLocator.primary) skillLocator.primary.UnsetSkillOverride(this, primaryOverride, GenericSkill.SkillOverridePriority.Contextual);
            if (overlay) Object.Destroy(overlay);
            base.OnExit();
        }
    }
}

namespace EntityStates.Mage.Weapon
{
    public class FireFireBolt : BaseState
    {
        public enum Gauntlet { Left, Right }
    }
}

namespace RoR2
{
    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
    }

    [System.Serializable]
    public struct CharacterCameraParamsData
    {
        public BlendableFloat fov;
    }

    [System.Serializable]
    public struct BlendableFloat
    {
        public float value;
    }

    /// <summary>Acrid's attacks carry the damage type its passive gives: the poison.</summary>
    public class CrocoDamageTypeController : MonoBehaviour
    {
        public GenericSkill passiveSkillSlot;

        public DamageTypeCombo GetDamageType() => global::On.RoR2.CrocoDamageTypeController.getDamageType.Chain<global::On.RoR2.CrocoDamageTypeController.orig_GetDamageType>(
            self => DamageType.PoisonOnHit, (h, o) => s => h(o, s))(this);
    }
}

namespace RoR2.UI
{
    // The stand-in draws no crosshairs: a request only has to be disposable.
    public static class CrosshairUtils
    {
        public enum OverridePriority { Sprint, Skill }

        public class OverrideRequest : System.IDisposable
        {
            public void Dispose() { }
        }

        public static OverrideRequest RequestOverrideForBody(CharacterBody body, GameObject crosshairPrefab, OverridePriority priority) => new OverrideRequest();
    }

    /// <summary>Marks the sniper targets in view with copies of its visualizer.</summary>
    public class SniperTargetViewer : MonoBehaviour
    {
        public GameObject visualizerPrefab;
    }

    // The reload bar: the stand-in draws no UI, so what the reload tells it is not kept.
    public class ActiveReloadBarController : MonoBehaviour
    {
        public void SetTValue(float value) { }
        public void SetIsWindowActive(bool active) { }
        public void SetWasFailure(bool failure) { }
    }
}
