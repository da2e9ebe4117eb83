/*
 * Defines a common item whose kill-triggered burst applies a non-stacking debuff to enemies in a
 * radius that grows with stack count. Init creates and registers the debuff and a goo overlay
 * material, then hooks stat recalculation so any body carrying the debuff loses movement speed and
 * armor and has longer cooldowns. OnProcServer receives a struck hurtbox, the proc origin and the
 * stack count, applies the timed debuff and attaches FadeOutGoo. FadeOutGoo waits for the debuff
 * to end and then plays a short fading overlay before removing itself. The remaining overrides
 * build the burst effect and pickup model by cloning and recoloring existing game assets.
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
    public class GasolineGup : SpikestripGasolineBase<GasolineGup>
    {
        /// <summary>
        /// Created in Init; whether a body holds it drives both the stat penalties and the
        /// persistent overlay.
        /// </summary>
        public static BuffDef gooBuffDef;
        /// <summary>
        /// Shared by the persistent overlay and the fade-out overlay, so both show the same goo
        /// look.
        /// </summary>
        public static Material overlayMaterial;

        public override string ItemToken => base.ItemToken + "GUP";
        public override string ItemName => "Coagulated Mixture";
        public override string ItemPickup => "Killing an enemy slows down other nearby enemies.";
        public override string ItemDescription => $"Killing an enemy slows all enemies within <style=cIsDamage>9m</style> <style=cStack>(+3m per stack)</style> for " +
            $"<style=cIsDamage>3s</style> <style=cStack>(+1.5s per stack)</style>, reducing <style=cIsDamage>movement speed</style> by <style=cIsDamage>50%</style>, " +
            $"<style=cIsDamage>armor</style> by <style=cIsDamage>20</style>, and increasing <style=cIsDamage>cooldowns</style>.";
        public override string ItemLore => null;
        public override ItemTier Tier => ItemTier.Tier1;
        public override Sprite ItemIconSprite => GrooveBundle.LoadAsset<Sprite>("texGasolineGupIcon.png");

        /// <summary>
        /// Radius of 9 plus 3 per stack, matching the description text.
        /// </summary>
        public override float RadiusBase => 9;
        public override float RadiusStack => 3;

        public override void Init()
        {
            base.Init();

            gooBuffDef = ScriptableObject.CreateInstance<BuffDef>();
            gooBuffDef.name = "bdGasolineGup";
            gooBuffDef.buffColor = ColorRGB(219, 119, 61);
            // Non-stacking, so repeated kills never compound the penalties applied in the stat
            // hook.
            gooBuffDef.canStack = false;
            gooBuffDef.iconSprite = GrooveBundle.LoadAsset<Sprite>("texGupBuffIcon.png");
            gooBuffDef.isDebuff = true;
            ContentAddition.AddBuffDef(gooBuffDef);

            // Instantiate copies the game's material, so retexturing below leaves the original
            // clay goo material untouched.
            overlayMaterial = UnityEngine.Object.Instantiate(LegacyResourcesAPI.Load<Material>("materials/matClayGooDebuff"));
            overlayMaterial.SetTexture("_RemapTex", GrooveBundle.LoadAsset<Texture>("texGooRamp"));
            overlayMaterial.SetFloat("_ExternalAlpha", 0.4f);
            // The predicate is checked by the overlay system, so the goo appears and disappears
            // with the buff without explicit removal. That sudden disappearance is what FadeOutGoo
            // softens.
            OverlayMaterials.Register(overlayMaterial, (CharacterModel model) => model.body.HasBuff(gooBuffDef));

            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        /// <summary>
        /// Runs on each stat recalculation of any body. Only bodies holding the debuff are changed,
        /// so the hook costs one buff check elsewhere.
        /// </summary>
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            if (sender.HasBuff(gooBuffDef))
            {
                // Adds 1 to the movement speed reduction divisor, which halves base speed when
                // nothing else reduces it.
                args.moveSpeedReductionMultAdd += 1f;
                // Flat armor loss of 20, independent of stack count; stacks only lengthen the
                // duration and widen the radius.
                args.armorAdd += -20;
                // A negative cooldown reduction lengthens cooldowns instead of shortening them.
                args.cooldownReductionAdd += -2f;
            }
        }

        public override void OnProcServer(HurtBox hurtBox, Vector3 procOrigin, int stack)
        {
            // Hurtboxes without a health component or body are skipped, so nothing is applied to
            // them.
            if (hurtBox.healthComponent)
            {
                // StackScaling is given a base of 3 seconds and 1.5 seconds per stack, the same
                // figures the description advertises.
                float buffDuration = StackScaling(3, 1.5f, stack);
                if (hurtBox.healthComponent.body)
                {
                    hurtBox.healthComponent.body.AddTimedBuff(gooBuffDef, buffDuration);
                    // Keeps at most one FadeOutGoo per body even when several kills reapply the
                    // debuff.
                    if (!hurtBox.healthComponent.body.GetComponent<FadeOutGoo>())
                    {
                        hurtBox.healthComponent.body.gameObject.AddComponent<FadeOutGoo>();
                    }
                }
            }
        }

        /// <summary>
        /// Lives on a debuffed body only until the debuff ends, then adds one fading overlay and
        /// removes itself.
        /// </summary>
        public class FadeOutGoo : MonoBehaviour
        {
            /// <summary>
            /// Cached once in Start. If the object has no CharacterBody this stays null, and the
            /// first FixedUpdate skips the overlay and destroys the component.
            /// </summary>
            private CharacterBody body;

            public void Start()
            {
                body = GetComponent<CharacterBody>();
            }

            public void FixedUpdate()
            {
                // While the debuff lasts the component does nothing, so it outlives the debuff by
                // at most one physics tick.
                if (body && body.HasBuff(gooBuffDef)) return;

                // Each link is null-checked because the body, its model locator or its model may
                // be missing.
                Transform modelTransform = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                CharacterModel characterModel = modelTransform ? modelTransform.GetComponent<CharacterModel>() : null;
                if (characterModel)
                {
                    // The temporary overlay covers the moment the registered overlay switches off.
                    // Its alpha eases from 1 to 0 over 0.6 seconds, so the goo fades instead of
                    // vanishing. destroyComponentOnEnd removes the overlay once the fade
                    // completes.
                    TemporaryOverlayInstance temporaryOverlayInstance = AddOverlay(gameObject);
                    temporaryOverlayInstance.duration = 0.6f;
                    temporaryOverlayInstance.animateShaderAlpha = true;
                    temporaryOverlayInstance.alphaCurve = AnimationCurve.EaseInOut(0f, 1f, 1f, 0f);
                    temporaryOverlayInstance.destroyComponentOnEnd = true;
                    temporaryOverlayInstance.originalMaterial = overlayMaterial;
                    temporaryOverlayInstance.AddToCharacterModel(characterModel);
                }

                // Runs whether or not a model was found. A later reapplication of the debuff gets
                // a fresh component from OnProcServer.
                Destroy(this);
            }
        }

        public override void AssignEffectPrefab()
        {
            GameObject grandParentPrefab = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/muzzleflashes/GrandParentSunSpawn");
            // Copies the huge billboard goo material from a game effect before retexturing, so the
            // source prefab's material is unchanged.
            Material transparentGooMat = UnityEngine.Object.Instantiate(grandParentPrefab.transform.Find("Particles/Goo, Billboard Huge").GetComponent<Renderer>().material);
            transparentGooMat.SetTexture("_RemapTex", GrooveBundle.LoadAsset<Texture>("texGooRampTransparent"));
            transparentGooMat.SetFloat("_ExternalAlpha", 0.5f);

            GameObject clayBruiserPrefab = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/ClayBruiserSpawnEffect");
            Material omniMat = clayBruiserPrefab.transform.Find("Fizz").GetComponent<Renderer>().material;

            // Clones the inherited ignite explosion without network registration and then retints
            // it piece by piece.
            GasolineEffectPrefab = PrefabAPI.InstantiateClone(igniteExplosionVFX, "gooExplosionVFX", false);
            ParticleSystemRenderer explosionRenderer = GasolineEffectPrefab.GetComponent<ParticleSystemRenderer>();
            explosionRenderer.material = transparentGooMat;
            // main returns a module struct that writes through to the particle system, so setting
            // simulationSpeed on the local copy takes effect. A value of 2 plays the burst twice
            // as fast.
            var main = GasolineEffectPrefab.GetComponent<ParticleSystem>().main;
            main.simulationSpeed = 2;
            GasolineEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_clayboss_m2_shoot";
            Light light = GasolineEffectPrefab.GetComponentInChildren<Light>();
            light.color = ColorRGB(226, 113, 47);

            ParticleSystemRenderer fizzRenderer = GasolineEffectPrefab.transform.Find("OmniDirectionals").GetComponent<ParticleSystemRenderer>();
            // Copied for the same reason as the billboard material, keeping the source effect's
            // fizz material intact.
            Material newOmniMat = UnityEngine.Object.Instantiate(omniMat);
            newOmniMat.SetTexture("_RemapTex", GrooveBundle.LoadAsset<Texture>("texGooRampTransparent"));
            fizzRenderer.material = newOmniMat;

            // Registers the finished effect so the burst can spawn it.
            ContentAddition.AddEffect(GasolineEffectPrefab);
        }

        public override void AssignItemModels()
        {
            // The pickup is the shared gasoline model tinted orange.
            ItemPickupModel = CreateGasolineModel(ColorRGB(229, 110, 41));
        }
    }
}
