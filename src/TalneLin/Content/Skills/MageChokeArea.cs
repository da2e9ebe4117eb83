/*
 * Registers the content for a Mage skill built around void bolts and prepares its visuals. Init
 * pulls its scriptable object by SkillName and registers each misc skill definition, effect,
 * projectile and buff it holds. It then adds language tokens and builds a purple muzzle flash
 * cloned from the mage's large lightning flash. Afterwards it reaches into projectile ghosts and
 * effect prefabs by fixed child index and swaps in materials, several of which reuse the
 * recoloured void-spark material made for the muzzle flash.
 */
using Spikestrip2_0.Core;
using EntityStates;
using HG;
using TalneLin.Core;
using TalneLin.Content.Skills;
using R2API;
using RoR2;
using UnityEngine;
using RoR2.Skills;
using System;
using R2API.Utils;
using DralaTo;
using R2API.Networking;
using RoR2.Projectile;
using Spikestrip2_0.Content;
using Spikestrip2_0.Content.Projectiles;
using HG.GeneralSerializer;
using RoR2.Orbs;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;
using On.EntityStates.Huntress;
using DralaTo.Content.Skills.States;

namespace TalneLin.Content.Skills
{
    public class MageChokeArea : SpikestripVoidAltSkillsBase<MageChokeArea>
    {
        public override string SkillName => "「Choke」";
        public override string SkillDescription => scriptableObject.Description;
        public override string SkillToken => scriptableObject.SkillToken;
        public override string PrerequisiteIdentifier => scriptableObject.PrerequisiteIdentifier;
        public override string CharacterName => scriptableObject.CharacterName;
        public override string AchievementName => scriptableObject.AchievementName;
        public override Sprite SkillIcon => scriptableObject.SkillIcon;
        public override GameObject OwnerBodyPrefab => SpikestripUtil.LegacyLoad<GameObject>(scriptableObject.OwnerBodyPath);
        public override SkillFamily[] SkillFamilies => new SkillFamily[] { SpikestripUtil.LegacyLoad<SkillFamily>(scriptableObject.SkillFamilyPath) };
        public override Type[] EntityStateTypes => new Type[] { typeof(States.Choke), typeof(States.ChokeFire), typeof(States.FireVoidBolts) };

        public static GameObject muzzleFlashEffect;

        public static TalneLin.Core.SSSkillBaseSO scriptableObject;

        public static GameObject mainProjectile;

        public override SkillDef GetSkillDef()
        {
            return scriptableObject.SkillDefinition;
        }

        public override void Init()
        {
            // Must run first; the loops below iterate collections on the object this lookup fills.
            SyneRelPlugin.skillBaseScriptableObjects.TryGetValue(SkillName, out scriptableObject);
            foreach (SkillDef skillDef in scriptableObject.MiscSkillDefs)
            {
                ContentAddition.AddSkillDef(skillDef);
            }

            foreach (GameObject go in scriptableObject.Effects)
            {
                // Pooling is turned off only for effects that carry an OrbEffect; every effect,
                // pooled or not, is then registered.
                if (go.GetComponent<OrbEffect>())
                {
                    SpikestripUtil.DisableEffectPooling(go);
                }
                ContentAddition.AddEffect(go);
            }

            foreach (GameObject go in scriptableObject.Projectiles)
            {

                ContentAddition.AddProjectile(go);
                // Each projectile is registered both as content and as a network prefab.
                PlasmaUtils.RegisterNetworkPrefab(go);
            }

            foreach (BuffDef buff in scriptableObject.buffs)
            {
                ContentAddition.AddBuffDef(buff);
            }

            base.Init();

            LanguageAPI.Add("MAGE_OVERRIDE_VOIDBOLTS_NAME", "「Void Bolts」");
            LanguageAPI.Add("MAGE_OVERRIDE_VOIDBOLTS_DESC", "Fire a bolt for <style=cIsVoid>220% damage</style> that <style=cIsVoid>marks</style> in a small area. Hold up to 4.</style>");
            LanguageAPI.Add("KEYWORD_CRUSH",
                $"<style=cKeywordName>Crushing</style>" +
                $"<style=cSub>Targets suffer <style=cIsVoid>25% more damage</style> for each character within 4m.</style>"
                );

            // Cloned with network registration off, so the source lightning flash is left as it
            // was. The clone is registered as an effect at the end of this block.
            muzzleFlashEffect = PrefabAPI.InstantiateClone(SpikestripUtil.LegacyLoad<GameObject>("Prefabs/Effects/MuzzleFlashes/MuzzleflashMageLightningLarge"), "MuzzleflashMageVoidLarge", false);
            // Renderers are used by their order in the clone's hierarchy: 0 core, 1 lightning, 2
            // extra sparks, 3 void spark. Changing the prefab's child order shifts which renderer
            // each block edits.
            var particleSystemRenderers = muzzleFlashEffect.GetComponentsInChildren<ParticleSystemRenderer>();

            var coreThing = particleSystemRenderers[0];
            // Each material is instantiated before retexturing, so the edit doesn't reach the
            // material shared with the original prefab.
            coreThing.material = UnityEngine.Object.Instantiate(coreThing.material);
            coreThing.material.SetTexture("_RemapTex", scriptableObject.MiscTextures[2]);
            // The main module is a struct, but its setters write through to the particle system,
            // so assigning startColor here recolours the lightning.
            var lightningMain = particleSystemRenderers[1].GetComponent<ParticleSystem>().main;
            lightningMain.startColor = (Color)new Color32(249, 23, 255, 255);

            var excessSparks = particleSystemRenderers[2];
            excessSparks.material = UnityEngine.Object.Instantiate(excessSparks.material);
            excessSparks.material.SetTexture("_RemapTex", scriptableObject.MiscTextures[1]);

            var voidSpark = particleSystemRenderers[3];
            voidSpark.material = UnityEngine.Object.Instantiate(voidSpark.material);
            voidSpark.material.SetTexture("_RemapTex", scriptableObject.MiscTextures[0]);
            // These boosts apply to this copy only. The same material is later reused on the ghost
            // and effect renderers below.
            voidSpark.material.SetFloat("_Boost", 1);
            voidSpark.material.SetFloat("_AlphaBoost", 3);

            muzzleFlashEffect.GetComponentInChildren<Light>().color = new Color32(249, 23, 255, 255);

            ContentAddition.AddEffect(muzzleFlashEffect);

            var projectileGhost = scriptableObject.Projectiles[0].GetComponent<ProjectileController>().ghostPrefab;
            // The edits that follow land on the Effects[3] prefab, which this assignment leaves in
            // projectileGhost.
            projectileGhost = scriptableObject.Effects[3];

            // Children are addressed by fixed index (2, 0 and 5, plus the post-process volume),
            // and the materials and profile are loaded by addressable key.
            projectileGhost.transform.GetChild(2).GetComponent<ParticleSystemRenderer>().material = SpikestripUtil.AddressablesLoad<Material>("cc20cbe750bfc654e871cd6df71758df");
            projectileGhost.transform.GetChild(0).GetComponent<MeshRenderer>().materials = new Material[] { SpikestripUtil.AddressablesLoad<Material>("1501cfe00570370439ba4b8b88565b12") };
            projectileGhost.transform.GetComponentInChildren<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile = SpikestripUtil.AddressablesLoad<UnityEngine.Rendering.PostProcessing.PostProcessProfile>("de37d74cae517ba4ca557bf528fd331f");
            projectileGhost.transform.GetChild(5).GetComponent<ParticleSystemRenderer>().material = voidSpark.material;

            // The ghosts of both other projectiles take the void-spark material on their child 1.
            scriptableObject.Projectiles[1].GetComponent<ProjectileController>().ghostPrefab.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = voidSpark.material;
            scriptableObject.Projectiles[2].GetComponent<ProjectileController>().ghostPrefab.transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = voidSpark.material;

            // Effects[2] gets the same addressable material used on Effects[3]'s mesh, reached two
            // levels down its hierarchy.
            scriptableObject.Effects[2].transform.GetChild(0).GetChild(3).GetComponent<MeshRenderer>().material = SpikestripUtil.AddressablesLoad<Material>("1501cfe00570370439ba4b8b88565b12");

            // The void-spark material is also reused on Effects[4].
            scriptableObject.Effects[4].transform.GetChild(1).GetComponent<ParticleSystemRenderer>().material = voidSpark.material;
        }
    }
}
