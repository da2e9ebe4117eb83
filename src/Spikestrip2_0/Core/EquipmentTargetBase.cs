/*
 * Targeting for equipment aimed at bodies. The behaviour sits on the body holding the equipment
 * (EquipmentBase.EquipmentBehaviour). A search looks along the equipment slot's aim ray with a
 * BullseyeSearch: within MaxDistance and MaxAngleFilter degrees of the aim, on the holder's enemy
 * teams, sorted by SortMode, leaving out the holder. Each target gets an indicator showing the prefab
 * GetTargetIndicatorPrefab returns for it. The single-target behaviour keeps the best target every
 * update; the multi-target behaviour keeps every target found.
 */
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Spikestrip2_0.Core
{
    public abstract class EquipmentTargetBase : MonoBehaviour
    {
        // Every targeting equipment aims at enemies.
        public enum TargetOption
        {
            Enemy
        }

        public CharacterBody body;
        private readonly List<Indicator> indicators = new List<Indicator>();

        public virtual float MaxDistance => 60f;
        public virtual float MaxAngleFilter => 10f;
        public virtual BullseyeSearch.SortMode SortMode => BullseyeSearch.SortMode.Angle;
        public virtual TargetOption TargetType => TargetOption.Enemy;

        /// <summary>
        /// The indicator shown on the target; null shows none.
        /// </summary>
        public virtual GameObject GetTargetIndicatorPrefab(EquipmentSlot.UserTargetInfo info) => null;

        /// <summary>
        /// Runs when the component is added, once body is set.
        /// </summary>
        public virtual void OnAwake()
        {
        }

        protected void Awake()
        {
            body = GetComponent<CharacterBody>();
            OnAwake();
        }

        protected List<EquipmentSlot.UserTargetInfo> FindTargets()
        {
            Ray aimRay = GetComponent<EquipmentSlot>().GetAimRay();
            BullseyeSearch search = new BullseyeSearch
            {
                searchOrigin = aimRay.origin,
                searchDirection = aimRay.direction,
                maxDistanceFilter = MaxDistance,
                maxAngleFilter = MaxAngleFilter,
                teamMaskFilter = TeamMask.GetEnemyTeams(body.teamComponent.teamIndex),
                sortMode = SortMode,
                filterByLoS = true
            };
            search.RefreshCandidates();
            return search.GetResults().Select(hurtBox => new EquipmentSlot.UserTargetInfo(hurtBox)).ToList();
        }

        /// <summary>
        /// One indicator per target, in order; indicators left over are hidden.
        /// </summary>
        protected void ShowIndicators(List<EquipmentSlot.UserTargetInfo> targets)
        {
            while (indicators.Count < targets.Count)
            {
                indicators.Add(new Indicator(gameObject, null));
            }
            for (int i = 0; i < indicators.Count; i++)
            {
                if (i < targets.Count)
                {
                    indicators[i].targetTransform = targets[i].hurtBox.transform;
                    indicators[i].visualizerPrefab = GetTargetIndicatorPrefab(targets[i]);
                }
                indicators[i].active = i < targets.Count;
            }
        }

        protected void OnDisable()
        {
            ShowIndicators(new List<EquipmentSlot.UserTargetInfo>());
        }
    }

    public abstract class EquipmentSingleTargetBehaviour : EquipmentTargetBase
    {
        /// <summary>
        /// The best target of the last update; its hurtBox is null when there is none.
        /// </summary>
        public EquipmentSlot.UserTargetInfo currentTarget;

        protected void Update()
        {
            currentTarget = FindTargets().FirstOrDefault();
            ShowIndicators(currentTarget.hurtBox ? new List<EquipmentSlot.UserTargetInfo> { currentTarget } : new List<EquipmentSlot.UserTargetInfo>());
        }
    }

    public abstract class EquipmentMultiTargetBehaviour : EquipmentTargetBase
    {
        /// <summary>
        /// Every target of the last update, best first.
        /// </summary>
        public List<EquipmentSlot.UserTargetInfo> currentTargets = new List<EquipmentSlot.UserTargetInfo>();

        protected void Update()
        {
            UpdateTargets();
        }

        public void UpdateTargets()
        {
            currentTargets = FindTargets();
            ShowIndicators(currentTargets);
        }

        public void InvalidateCurrentTargets()
        {
            currentTargets.Clear();
            ShowIndicators(currentTargets);
        }
    }
}
