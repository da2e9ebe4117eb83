/*
 * Defines a common item with a 50% proc chance whose kill-triggered burst pulls nearby enemies
 * toward the proc origin. OnProcServer turns each struck body's mass into an inward force, so the
 * pull is proportional to how heavy the target is. The burst effect is the shared ignite explosion
 * stripped of its particles. In their place it carries a shrinking sphere indicator and a timer
 * whose 0.2 second length matches the indicator's shrink.
 */
using RoR2;
using UnityEngine;
using static Spikestrip2_0.Core.SpikestripUtil;
using static Spikestrip2_0.Core.SpikestripContent;
using static RoR2.TemporaryOverlayManager;
using RoR2.Orbs;
using System;
using Spikestrip2_0.Core;
using R2API;

namespace DralaTo.Content
{
    public class GasolinePressure : SpikestripGasolineBase<GasolinePressure>
    {
        #region Item Parameters

        public override string ItemToken => base.ItemToken + "PRESSURE";
        public override string ItemName => "Pressurized Fluid";
        public override string ItemPickup => "Chance on killing an enemy to pull together other nearby enemies.";
        public override string ItemDescription => $"<style=cIsUtility>50% chance</style> on killing an enemy to pull together all enemies within <style=cIsUtility>8m</style> <style=cStack>(+4m per stack)</style>.";
        public override string ItemLore => null;
        public override ItemTier Tier => ItemTier.Tier1;
        public override Sprite ItemIconSprite => GrooveBundle.LoadAsset<Sprite>("texGasolinePressureIcon.png");

        /// <summary>
        /// Proc chance of 50, the 50% the description advertises, with a radius of 8 plus 4 per
        /// stack.
        /// </summary>
        public override float ProcChanceBase => 50;
        public override float RadiusBase => 8;
        public override float RadiusStack => 4;

        #endregion

        /// <summary>
        /// No extra setup; the pull needs no buff or hook.
        /// </summary>
        public override void Init()
        {
            base.Init();
        }

        public override void OnProcServer(HurtBox hurtBox, Vector3 procOrigin, int stack)
        {
            if (hurtBox.healthComponent && hurtBox.healthComponent.body)
            {
                // Points from the origin to the target and is negated when applied, so the force
                // points inward. A target sitting exactly on the origin normalizes to a zero
                // vector and receives no pull.
                Vector3 directionalVector = hurtBox.transform.position - procOrigin;
                CharacterBody body = hurtBox.healthComponent.body;
                float mass = 0f;
                // The motor's mass is preferred and the rigidbody is the fallback. Bodies with
                // neither keep mass 0 and are skipped by the check below.
                if (body.characterMotor)
                {
                    mass = body.characterMotor.mass;
                }
                else if (body.rigidbody)
                {
                    mass = body.rigidbody.mass;
                }
                if (mass > 0f)
                {
                    // Scaling by mass gives heavier targets proportionally more force; a mass of
                    // 100 yields a force of 3000. The true argument forces the push to apply.
                    hurtBox.healthComponent.TakeDamageForce(-directionalVector.normalized * 30f * mass, true, false);
                }
            }
        }

        public override void AssignEffectPrefab()
        {
            #region Model

            // The ramp texture, heal material and indicator prefab are loaded by asset key. The
            // material is copied before retexturing and tinting, so the loaded original stays
            // unchanged.
            Texture rampTex = AddressablesLoad<Texture>("aaa1e96a308d0114d8b33961d925fbcf");
            Material matIntenseHeal = AddressablesLoad<Material>("a37f2d5c24c83c34a9dc89f5479a294b");
            Material newHealMat = UnityEngine.Object.Instantiate(matIntenseHeal);
            newHealMat.SetTexture("_RemapTex", rampTex);
            newHealMat.SetColor("_TintColor", ColorRGB(221, 185, 66));

            // The indicator is cloned without network registration and reskinned with the tinted
            // material.
            GameObject indicatorPrefab = PrefabAPI.InstantiateClone(AddressablesLoad<GameObject>("a96e011a250b79b4981af530b6e48433"), "PressureExplosionIndicator", false);
            indicatorPrefab.transform.Find("Expander/Sphere").GetComponent<MeshRenderer>().material = newHealMat;
            ObjectScaleCurve curve = indicatorPrefab.GetComponentInChildren<ObjectScaleCurve>();
            // Only the overall curve drives the scale, shrinking the indicator from full size to
            // zero over 0.2 seconds.
            curve.useOverallCurveOnly = true;
            curve.overallCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
            curve.timeMax = 0.2f;

            GasolineEffectPrefab = PrefabAPI.InstantiateClone(igniteExplosionVFX, "pressureExplosionVFX", false);
            // DestroyImmediate removes the particle components at once during setup. With no
            // particles left, DestroyOnParticleEnd is removed too, and a 0.2 second timer ends the
            // effect when the shrink finishes.
            UnityEngine.Object.DestroyImmediate(GasolineEffectPrefab.GetComponent<ParticleSystem>());
            UnityEngine.Object.DestroyImmediate(GasolineEffectPrefab.GetComponent<ParticleSystemRenderer>());
            UnityEngine.Object.DestroyImmediate(GasolineEffectPrefab.GetComponent<DestroyOnParticleEnd>());
            DestroyOnTimer timer = GasolineEffectPrefab.AddComponent<DestroyOnTimer>();
            timer.duration = 0.2f;
            // Parented at the effect's center with unit scale, so the indicator follows wherever
            // and however large the effect is spawned.
            indicatorPrefab.transform.SetParent(GasolineEffectPrefab.transform);
            indicatorPrefab.transform.localPosition = Vector3.zero;
            indicatorPrefab.transform.localScale = Vector3.one;
            GasolineEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_mage_m2_iceSpear_shoot";
            Light light = GasolineEffectPrefab.GetComponentInChildren<Light>();
            light.color = ColorRGB(221, 185, 66);

            // Registers the rebuilt effect so the burst can spawn it.
            ContentAddition.AddEffect(GasolineEffectPrefab);

            #endregion
        }

        public override void AssignItemModels()
        {
            // The pickup uses the same gold tint as the indicator and light.
            ItemPickupModel = CreateGasolineModel(ColorRGB(221, 185, 66));
        }
    }
}
