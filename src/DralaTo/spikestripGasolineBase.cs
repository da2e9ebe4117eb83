/*
 * Base for gasoline-style items that fire when any character dies. ProcItem reads the attacker's
 * effective item count and rolls ShouldProc. It then collects hurt boxes around the victim's core
 * and hands each one to OnProcServer for subclass effects. Finally it fires a blast and a visual
 * effect, both scaled by item count. Subclasses tune radius, damage, proc chance and targeting
 * through the virtual properties and supply the effect prefab in AssignEffectPrefab, while Init
 * adds the item to Arson's gasoline list and hides it from logbook selection.
 */
using R2API;
using System.Collections.Generic;
using static RoR2.BlastAttack;
using RoR2;
using RoR2.ExpansionManagement;
using UnityEngine;
using Spikestrip2_0.Core;
using MonoMod.RuntimeDetour;
using static RoR2.UI.LogBook.LogBookController;
using On.RoR2.UI.LogBook;

namespace DralaTo
{
    public abstract class SpikestripGasolineBase<T> : ItemBase<T> where T : SpikestripGasolineBase<T>
    {
        /// <summary>
        /// Each Base and Stack pair is combined with the item count through
        /// SpikestripUtil.StackScaling.
        /// </summary>
        public virtual float RadiusBase { get; } = 12f;
        public virtual float RadiusStack { get; } = 4f;

        public virtual float ExplosionDamageBase { get; } = 1.5f;
        public virtual float ExplosionDamageStack { get; } = 0f;

        public virtual float ProcChanceBase { get; } = 100f;
        public virtual float ProcChanceStack { get; } = 0f;

        public virtual DamageType DamageType { get; } = DamageType.Generic;
        public virtual float ProcCoefficient { get; } = 0f;
        public virtual FalloffModel FalloffModel { get; } = FalloffModel.None;
        /// <summary>
        /// When true, OnProcServer targets come from the attacker's own team instead of the teams
        /// it can hurt; the blast below is not affected.
        /// </summary>
        public virtual bool InvertTeamFilter { get; } = false;
        public GameObject GasolineEffectPrefab;

        public static GameObject igniteExplosionVFX = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/IgniteExplosionVFX");

        /// <summary>
        /// Static members of a generic class, so each closed type T has its own search and buffer,
        /// shared by every death that type handles; the buffer is cleared after each use.
        /// </summary>
        private static readonly SphereSearch gasolineSphereSearch = new SphereSearch();
        private static readonly List<HurtBox> gasolineHurtBoxBuffer = new List<HurtBox>();

        public abstract void AssignEffectPrefab();

        public override string ItemToken => "IGNITEONKILL";
        public override System.Type DependsOn => typeof(Content.Arson);

        public virtual void OnProcServer(HurtBox hurtBox, Vector3 procOrigin, int stack)
        {

        }

        public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict)
        {
        }

        public bool ShouldProc(int stack, CharacterMaster master)
        {
            // A chance of 100 or more skips the roll, and 0 or less never procs; anything between
            // is rolled with Util.CheckRoll using the attacker's master.
            float procChance = SpikestripUtil.StackScaling(ProcChanceBase, ProcChanceStack, stack);

            if(procChance >= 100)
                return true;

            if(procChance <= 0)
                return false;

            return Util.CheckRoll(procChance, master);
        }

        public override void Init()
        {
            base.Init();

            // Called before the death hook is added, so GasolineEffectPrefab is set before any
            // proc can happen.
            AssignEffectPrefab();

            Content.Arson.gasolineItemDefs.Add(ItemDef);

            // Each subclass subscribes its own ProcItem, so one death runs the check once for
            // every gasoline item type.
            GlobalEventManager.onCharacterDeathGlobal += ProcItem;

            On.RoR2.UI.LogBook.LogBookController.CanSelectItemEntry += LogBookController_CanSelectItemEntry;
        }

        private bool LogBookController_CanSelectItemEntry(
            On.RoR2.UI.LogBook.LogBookController.orig_CanSelectItemEntry orig, 
            ItemDef itemDef, 
            Dictionary<ExpansionDef, bool> expansionAvailability)
        {
            // Short-circuits to false for this item so it cannot be selected in the logbook; every
            // other item gets the original answer.
            return itemDef != ItemDef && orig(itemDef, expansionAvailability);
        }

        // Taken off of igniteOnKill
        private void ProcItem(DamageReport damageReport)
        {
            CharacterBody attackerBody = damageReport.attackerBody;
            CharacterBody victimBody = damageReport.victimBody;
            CharacterMaster attackerMaster = damageReport.attackerMaster;
            TeamIndex teamIndex = damageReport.attackerTeamIndex;

            // Deaths without an attacker body, victim body, attacker master or inventory are
            // ignored.
            if (!attackerBody || !victimBody || !attackerMaster || !attackerMaster.inventory)
                return;

            int itemCount = attackerMaster.inventory.GetItemCountEffective(ItemDef);

            if(itemCount <= 0)
                return;

            if(!ShouldProc(itemCount, attackerMaster)) 
                return;

            // The victim's radius is added to the scaled range so the reach is measured from the
            // victim's surface. Damage is the scaled coefficient times the attacker's damage stat.
            float explosionRange = SpikestripUtil.StackScaling(RadiusBase, RadiusStack, itemCount) + victimBody.radius;
            float explosionDamage = SpikestripUtil.StackScaling(ExplosionDamageBase, ExplosionDamageStack, itemCount) * attackerBody.damage;

            TeamMask teamMask = TeamMask.GetUnprotectedTeams(teamIndex);

            if(InvertTeamFilter)
            {
                teamMask = TeamMask.none;
                teamMask.AddTeam(teamIndex);
            }

            Vector3 corePosition = victimBody.corePosition;

            // Collects one hurt box per entity within range, nearest first, into the shared
            // buffer.
            gasolineSphereSearch.origin = corePosition;
            gasolineSphereSearch.mask = LayerIndex.entityPrecise.mask;
            gasolineSphereSearch.radius = explosionRange;
            gasolineSphereSearch.RefreshCandidates();
            gasolineSphereSearch.FilterCandidatesByHurtBoxTeam(teamMask);
            gasolineSphereSearch.FilterCandidatesByDistinctHurtBoxEntities();
            gasolineSphereSearch.OrderCandidatesByDistance();
            gasolineSphereSearch.GetHurtBoxes(gasolineHurtBoxBuffer);
            gasolineSphereSearch.ClearCandidates();

            for (int i = 0; i < gasolineHurtBoxBuffer.Count; i++)
            {
                HurtBox hurtBox = gasolineHurtBoxBuffer[i];
                // Called for every target found, even when the blast below is skipped.
                OnProcServer(hurtBox, corePosition, itemCount);
            }

            gasolineHurtBoxBuffer.Clear();

            // With a coefficient of zero or less, no blast is fired and OnProcServer is the only
            // effect.
            if (explosionDamage > 0f)
            {
                new BlastAttack
                {
                    // Uses the attacker's team for its own filtering and rolls crit from the
                    // attacker's crit chance.
                    radius = explosionRange,
                    baseDamage = explosionDamage,
                    procCoefficient = ProcCoefficient,
                    crit = Util.CheckRoll(damageReport.attackerBody.crit, damageReport.attackerMaster),
                    damageColorIndex = DamageColorIndex.Item,
                    attackerFiltering = AttackerFiltering.Default,
                    falloffModel = FalloffModel,
                    attacker = damageReport.attacker,
                    teamIndex = teamIndex,
                    position = corePosition,
                    damageType = DamageType
                }.Fire();
            }

            if (GasolineEffectPrefab)
            {
                // The effect is scaled to the explosion range and faces along the killing blow's
                // force; the true argument sends it to clients.
                EffectManager.SpawnEffect(GasolineEffectPrefab, new EffectData
                {
                    origin = corePosition,
                    rotation = Util.QuaternionSafeLookRotation(damageReport.damageInfo.force),
                    scale = explosionRange
                }, true);
            }
        }

        public GameObject CreateGasolineModel(Color color)
        {
            // Clones the stock gasoline pickup without network registration and names it after
            // ItemName.
            GameObject clonedModel = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("prefabs/pickupmodels/PickupGasoline"), $"Pickup{ItemName}", false);
            MeshRenderer renderer = clonedModel.GetComponentInChildren<MeshRenderer>();

            // Tinting a fresh Material instance leaves the original pickup's material untouched;
            // the uncoloured texture lets color set the final tint.
            Material newMat = Object.Instantiate(renderer.material);
            newMat.color = color;
            newMat.mainTexture = SpikestripContent.GrooveBundle.LoadAsset<Texture>("texGasolineUncoloredDiffuse");

            renderer.material = newMat;

            return clonedModel;
        }
    }
}
