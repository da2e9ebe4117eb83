/*
 * Registers a monster with the game. Init looks up its asset object by name, hands its skill
 * families, skills, effects, projectiles, buffs, log unlock and four entity states to R2API's
 * content lists, fills the static prefab fields of the SigmaBeam and Burrow states, and adds the
 * monster to stages. The base-class overrides copy the body, master, spawn card and director card
 * values from that same object, so it has to be set before any of them run. SetHooks adds an armor
 * bonus tied to the first buff in the object's list.
 */
using HG;
using System;
using System.Runtime.CompilerServices;
using RoR2;
using R2API;
using UnityEngine;

using Spikestrip2_0.Core;
using TalneLin.Core;
using RoR2.Skills;
using R2API.Utils;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2.Networking;
using TalneLin.Content.Monsters.States;
using RoR2.Audio;
using UnityEngine.Playables;

namespace TalneLin.Content.Monsters
{
    public class SigmaConstruct : MonsterBase<SigmaConstruct>
    {
        /// <summary>
        /// Filled from the plugin's table in Init, and every other method here dereferences it, so
        /// it stays null until Init runs.
        /// </summary>
        public SSEnemyBaseSO scriptableObject;
        /// <summary>
        /// Also serves as the lookup key into the plugin's scriptable-object table in Init, so
        /// changing this text breaks that lookup unless the key changes too.
        /// </summary>
        public override string MonsterName => "Sigma Construct";

        public override void Init()
        {
            // Looked up before base.Init so the field is already set when the base setup runs.
            scriptableObject = TalneLin.Core.SyneRelPlugin.enemyBaseScriptableObjects[MonsterName];
            base.Init();

            #region Language
            //language
            LanguageAPI.Add("CHARACTER_SIGMACONSTRUCT_NAME", "Sigma Construct");
            LanguageAPI.Add("CHARACTER_SIGMACONSTRUCT_SUBTITLE", "Horde of Many");
            LanguageAPI.Add("CHARACTER_SIGMACONSTRUCT_LORE", "========================================\r\n<style=cMono>====   MyBabel Machine Translator   ====\r\n====    [Version 12.45.1.009 ]   ======\r\n========================================\r\nTraining… <100000000 cycles>\r\nTraining… <100000000 cycles>\r\nTraining... <100000000 cycles>\r\nTraining... <104819 cycles>\r\nComplete!\r\nDisplay result? Y/N\r\nY\r\n========================================</style>\r\n\r\nDETECTING LOW ENERGY SIGNAL FROM NEARBY QUADRANT.\r\n\r\nDETECTING UHF COMMUNICATIONS FROM NEARBY QUADRANT.\r\n\r\nOPENING LINE. UNITS UNKNOWN\r\n\r\nMAKING NOTE OF POTENTIAL HOSTILE.\r\n\r\nLISTENING\r\n\r\nVERIFYING HISTORY SLATES\r\n\r\nUNBELIEVABLE\r\n\r\nDESERVED\r\n\r\nLINE CLOSED");
            LanguageAPI.Add("UNLOCKABLE_LOG_SIGMACONSTRUCT", "Monster Log: Sigma Construct");
            #endregion

            #region Content 
            //skill families
            //body skills
            //moddedentitystates
            //projectiles
            //objects
            foreach (SkillFamily family in scriptableObject.SkillFamilies)
            {
                // Each list on the asset is registered entry by entry, and an empty list simply
                // registers nothing.
                ContentAddition.AddSkillFamily(family);
            }
            foreach (SkillDef skill in scriptableObject.Skills)
            {
                ContentAddition.AddSkillDef(skill);
            }
            foreach (GameObject effect in scriptableObject.Effects)
            {
                ContentAddition.AddEffect(effect);
            }
            foreach (GameObject projectile in scriptableObject.Projectiles)
            {
                ContentAddition.AddProjectile(projectile);
            }
            foreach (BuffDef buff in scriptableObject.Buffs)
            {
                ContentAddition.AddBuffDef(buff);
            }
            //unlockables
            ContentAddition.AddUnlockableDef(scriptableObject.logUnlock);
            // The four state types are added so the game's content lists know about them.
            ContentAddition.AddEntityState(typeof(SigmaBeam), out _);
            ContentAddition.AddEntityState(typeof(Burrow), out _);
            ContentAddition.AddEntityState(typeof(Closed), out _);
            ContentAddition.AddEntityState(typeof(Opened), out _);
            #endregion

            #region assigning
            // These static fields are shared by every instance of the states and are picked by
            // list position, so reordering MiscGameObjects or Effects in the asset changes which
            // prefab the beam and burrow use.
            SigmaBeam.laserEffect = scriptableObject.MiscGameObjects[0];
            // The muzzle flash, hit effect and loop sound are loaded from the game's own
            // addressable assets by key.
            SigmaBeam.muzzleFlashEffect = SpikestripUtil.AddressablesLoad<GameObject>("291e246b4f79c9e40901a4ecb7a1d543");
            SigmaBeam.hitEffectPrefab = SpikestripUtil.AddressablesLoad<GameObject>("75a9cf01972ef924d9c434318a2b4483");
            SigmaBeam.loopSoundDef = SpikestripUtil.AddressablesLoad<LoopSoundDef>("a4aab1b77369a9b418fd2e6e6a3a856a");
            Burrow.effect = scriptableObject.Effects[0];
            #endregion

            // OnValidate is called by hand on the prefab's hurtbox group so that its setup logic
            // runs when the prefab is loaded at runtime as well.
            var hurtBoxGroup = BodyPrefab.GetComponentInChildren<HurtBoxGroup>();
            hurtBoxGroup.OnValidate();

            // Three stages are added here and five more in ModifyDirectorCardAndAddInteractable,
            // each with the character category taken from the asset.
            AddMonster(ContentBase<SigmaConstruct>.instance.scriptableObject.CharacterCategory, "FBLScene");
            AddMonster(ContentBase<SigmaConstruct>.instance.scriptableObject.CharacterCategory, "forgottenhaven");
            AddMonster(ContentBase<SigmaConstruct>.instance.scriptableObject.CharacterCategory, CommonStages.Simulacrum("skymeadow"));
        }

        public override void ModifySpawnCard()
        {
            base.ModifySpawnCard();
            // Replaces whatever spawn card the base call built with the one stored in the asset.
            CharacterSpawnCard = scriptableObject.CharacterSpawnCard;
        }

        public override void ModifyDirectorCardAndAddInteractable()
        {
            base.ModifyDirectorCardAndAddInteractable();
            // Selection weight, spawn distance and the minimum number of completed stages come
            // from the asset, while preventOverhead is forced off whatever the asset holds.
            DirectorCard.selectionWeight = scriptableObject.SelectionWeight;
            DirectorCard.preventOverhead = false;
            DirectorCard.spawnDistance = scriptableObject.spawnDistance;
            DirectorCard.minimumStageCompletions = scriptableObject.MinimumStageCompletion;

            AddMonster(scriptableObject.CharacterCategory, "golemplains");
            AddMonster(scriptableObject.CharacterCategory, "golemplains2");
            AddMonster(scriptableObject.CharacterCategory, "sulfurpools");
            AddMonster(scriptableObject.CharacterCategory, "arena");
            AddMonster(scriptableObject.CharacterCategory, "skymeadow");
          
        }

        public override void AssignPrefab()
        {
            // Body and master prefabs come straight from the asset, and the body's model gets the
            // display rules built by SigmaConstructItemDisplays.
            BodyPrefab = scriptableObject.CharacterBody;
            MasterPrefab = scriptableObject.CharacterMaster;
            BodyPrefab.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<CharacterModel>().itemDisplayRuleSet = SigmaConstructItemDisplays.RegisterDisplays();
            // Starting health is set to the body's base max health so the prefab spawns at full
            // health.
            BodyPrefab.GetComponent<HealthComponent>().health = BodyPrefab.GetComponent<CharacterBody>().baseMaxHealth;
        }

        public override void SetHooks()
        {
            // Subscribes to R2API's stat recalculation event, and the handler is invoked for every
            // body, not just this monster.
            RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, RecalculateStatsAPI.StatHookEventArgs args)
        {
            // Any body holding the asset's first buff gets 400 flat armor. Under the game's armor
            // formula, that alone scales incoming damage to 100/(100+400), which is 20%.
            if (sender.HasBuff(scriptableObject.Buffs[0]))
            {
                args.armorAdd += 400;
            }
        }
    }
}
