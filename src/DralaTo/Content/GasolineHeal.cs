/*
 * Defines a common item whose kill-triggered burst gives affected bodies a short regeneration
 * buff, with a duration that grows with stack count. The zero damage values and the inverted team
 * filter are read by the shared base, and by the pickup text they point the burst at allies rather
 * than enemies. The effect prefab is the shared ignite explosion retextured with materials
 * borrowed from the teleporter heal pulse and the health orb flash.
 */
using RoR2;
using UnityEngine;
using static Spikestrip2_0.Core.SpikestripUtil;
using static Spikestrip2_0.Core.SpikestripContent;
using static RoR2.TemporaryOverlayManager;
using RoR2.Orbs;
using Spikestrip2_0.Core;
using R2API;

namespace DralaTo.Content
{
    public class GasolineHeal : SpikestripGasolineBase<GasolineHeal>
    {
        #region Item Parameters

        public override string ItemToken => base.ItemToken + "HEAL";
        public override string ItemName => "Essential Oils";
        public override string ItemPickup => "Killing an enemy regenerates nearby allies.";
        public override string ItemDescription => $"Killing an enemy regenerates allies within <style=cIsHealing>12m</style> <style=cStack>(+4m per stack)</style> for " +
            $"<style=cIsHealing>5%</style> <style=cStack>(+2.5% per stack)</style> of <style=cIsHealing>maximum health</style>.";
        public override string ItemLore => null;
        public override ItemTier Tier => ItemTier.Tier1;
        public override Sprite ItemIconSprite => GrooveBundle.LoadAsset<Sprite>("texGasolineHealIcon.png");
        /// <summary>
        /// Both damage figures are zero, so the burst carries only the healing proc.
        /// </summary>
        public override float ExplosionDamageBase => 0;
        public override float ExplosionDamageStack => 0;
        /// <summary>
        /// Flips the base's team filter; per the description, nearby allies are the targets here.
        /// </summary>
        public override bool InvertTeamFilter => true;

        #endregion

        /// <summary>
        /// Nothing is added beyond the base setup; the item uses an existing game buff, so it has
        /// no buff of its own to register.
        /// </summary>
        public override void Init()
        {
            base.Init();

        }

        public override void OnProcServer(HurtBox hurtBox, Vector3 procOrigin, int stack)
        {
            // Skips hurtboxes lacking a health component or body.
            if (hurtBox.healthComponent && hurtBox.healthComponent.body)
            {
                // Durations are 0.5 seconds base and 0.25 per stack. The description's 5% and 2.5%
                // of maximum health are ten times these figures.
                hurtBox.healthComponent.body.AddTimedBuff(RoR2.RoR2Content.Buffs.CrocoRegen, StackScaling(0.5f, 0.25f, stack));
            }
        }

        public override void AssignEffectPrefab()
        {
            // Borrows the sphere and crosses materials from the teleporter heal pulse prefab. They
            // are used unmodified, so they are assigned directly rather than copied.
            GameObject heresyPrefab = LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/TeleporterHealNovaPulse");
            GameObject effect = heresyPrefab.transform.Find("PulseEffect").gameObject;
            Material effectMat = effect.transform.Find("Sphere").GetComponent<Renderer>().material;
            Material flamesMat = effect.transform.Find("Crosses").GetComponent<Renderer>().material;

            GameObject cleansingPrefab = LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/HealthOrbFlash");
            Material dropletsMat = cleansingPrefab.transform.Find("Droplets").GetComponent<Renderer>().material;

            // Clones the inherited ignite explosion without network registration before swapping
            // its materials.
            GasolineEffectPrefab = PrefabAPI.InstantiateClone(igniteExplosionVFX, "healExplosionVFX", false);
            GasolineEffectPrefab.GetComponent<ParticleSystemRenderer>().material = effectMat;
            GasolineEffectPrefab.GetComponent<EffectComponent>().soundName = "Play_siphonOnLowHealth_retract";
            Light light = GasolineEffectPrefab.GetComponentInChildren<Light>();
            light.color = ColorRGB(153, 239, 131);

            GasolineEffectPrefab.transform.Find("OmniDirectionals").GetComponent<ParticleSystemRenderer>().material = dropletsMat;

            // The flames child is repurposed to show crosses. The particle size is capped at 0.03
            // and the transform is scaled up fourfold.
            Transform flames = GasolineEffectPrefab.transform.Find("Flames");
            ParticleSystemRenderer renderer = flames.GetComponent<ParticleSystemRenderer>();
            renderer.material = flamesMat;
            renderer.maxParticleSize = 0.03f;
            flames.transform.localScale = Vector3.one * 4;

            // Registers the effect so the burst can spawn it.
            ContentAddition.AddEffect(GasolineEffectPrefab);
        }

        public override void AssignItemModels()
        {
            // The pickup is the shared gasoline model tinted green.
            ItemPickupModel = CreateGasolineModel(ColorRGB(99, 176, 79));
        }
    }
}
