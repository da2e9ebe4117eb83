// Stand-in for the game's rule books and loadouts: the rule catalog (one On/Off rule per
// expansion), rule books in the lobby (PreGameController) and in the run, the run's end and its
// ending, the endless mode's waves; loadouts (skill variant per body and slot, locked variants
// reset), the profile's and the network user's copies of them; and entitlements, never owned.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class RuleDef
    {
        public readonly string globalName;
        public int globalIndex, defaultChoiceIndex;
        public readonly List<RuleChoiceDef> choices = new List<RuleChoiceDef>();
        public RuleDef(string globalName) { this.globalName = globalName; }

        public RuleChoiceDef AddChoice(string choiceName)
        {
            var choice = new RuleChoiceDef { ruleDef = this, globalName = globalName + "." + choiceName, localIndex = choices.Count };
            choices.Add(choice);
            return choice;
        }
    }

    public class RuleChoiceDef
    {
        public RuleDef ruleDef;
        public string globalName;
        public int localIndex, globalIndex;
    }

    public static class RuleCatalog
    {
        static RuleDef[] rules = Array.Empty<RuleDef>();
        static RuleChoiceDef[] choices = Array.Empty<RuleChoiceDef>();
        public static int ruleCount => rules.Length;

        /// <summary>Each expansion gets a rule "Expansions.name" with the choices On (the default, its enabledChoice) and Off.</summary>
        internal static void Init()
        {
            // Only expansion rules are built here, each with On first, so a default choice index
            // of 0 means On; the game's catalog also holds rules for difficulty, artifacts, items
            // and equipment.
            rules = ExpansionCatalog.expansionDefs.Select(expansion =>
            {
                var rule = new RuleDef("Expansions." + expansion.name);
                expansion.enabledChoice = rule.AddChoice("On");
                rule.AddChoice("Off");
                return rule;
            }).ToArray();
            for (int i = 0; i < rules.Length; i++) rules[i].globalIndex = i;
            choices = rules.SelectMany(r => r.choices).ToArray();
            for (int i = 0; i < choices.Length; i++) choices[i].globalIndex = i;
        }

        public static RuleDef GetRuleDef(int ruleDefIndex) => rules[ruleDefIndex];
        public static RuleChoiceDef GetChoiceDef(int ruleChoiceIndex) => choices[ruleChoiceIndex];
        public static RuleChoiceDef FindChoiceDef(string choiceDefGlobalName) => choices.FirstOrDefault(c => c.globalName == choiceDefGlobalName);
    }

    /// <summary>One chosen choice per rule, the defaults to begin with.</summary>
    public class RuleBook
    {
        readonly int[] ruleValues = Enumerable.Range(0, RuleCatalog.ruleCount).Select(i => RuleCatalog.GetRuleDef(i).defaultChoiceIndex).ToArray();

        public void ApplyChoice(RuleChoiceDef choiceDef) => ruleValues[choiceDef.ruleDef.globalIndex] = choiceDef.localIndex;
        public bool IsChoiceActive(RuleChoiceDef choiceDef) => ruleValues[choiceDef.ruleDef.globalIndex] == choiceDef.localIndex;
        public void Copy(RuleBook src) => Array.Copy(src.ruleValues, ruleValues, ruleValues.Length);
    }

    /// <summary>The lobby: its rule book, changed one choice at a time, tells the listeners each time it is set.</summary>
    public class PreGameController : NetworkBehaviour
    {
        public static PreGameController instance { get; private set; }
        public static event Action<PreGameController, RuleBook> onPreGameControllerSetRuleBookGlobal;
        [NonSerialized] readonly RuleBook ruleBook = new RuleBook();
        public RuleBook readOnlyRuleBook => ruleBook;

        protected void OnEnable() => instance = this;
        protected void OnDisable() { if (instance == this) instance = null; }

        public void ApplyChoice(int ruleChoiceIndex)
        {
            var newRuleBook = new RuleBook();
            newRuleBook.Copy(ruleBook);
            newRuleBook.ApplyChoice(RuleCatalog.GetChoiceDef(ruleChoiceIndex));
            SetRuleBook(newRuleBook);
        }

        public void SetRuleBook(RuleBook newRuleBook)
        {
            ruleBook.Copy(newRuleBook);
            onPreGameControllerSetRuleBookGlobal?.Invoke(this, ruleBook);
        }
    }

    public partial class Run
    {
        public static event Action<Run, RunReport> onClientGameOverGlobal;
        [NonSerialized] readonly RuleBook ruleBookBuffer = new RuleBook();
        public RuleBook ruleBook => ruleBookBuffer;

        public void SetRuleBook(RuleBook newRuleBook) => ruleBookBuffer.Copy(newRuleBook);

        // The run takes the lobby's rule book, and the lobby closes.
        partial void OnBegin()
        {
            if (!PreGameController.instance) return;
            SetRuleBook(PreGameController.instance.readOnlyRuleBook);
            DestroyImmediate(PreGameController.instance.gameObject);
        }

        /// <summary>Ends the run with the ending; every client hears of it with the run's report.</summary>
        public void BeginGameOver(GameEndingDef gameEndingDef) => onClientGameOverGlobal?.Invoke(this, new RunReport { gameEnding = gameEndingDef });
    }

    public class RunReport
    {
        public GameEndingDef gameEnding;
    }

    public class GameEndingDef : ScriptableObject { }

    public static partial class DLC1Content
    {
        public static class GameEndings
        {
            public static readonly GameEndingDef VoidEnding = (GameEndingDef)PlaceholderAssets.Blank("VoidEnding", typeof(GameEndingDef));
        }
    }

    /// <summary>The endless mode: waves one after another, each over once no monster is left alive.</summary>
    public class InfiniteTowerRun : Run
    {
        public static event Action<InfiniteTowerWaveController> onAllEnemiesDefeatedServer;
        public int waveIndex { get; private set; }
        public InfiniteTowerWaveController waveController { get; private set; }

        public void BeginNextWave()
        {
            if (waveController) Destroy(waveController.gameObject);
            waveIndex++;
            waveController = new GameObject("Wave " + waveIndex).AddComponent<InfiniteTowerWaveController>();
        }

        internal static void OnAllEnemiesDefeated(InfiniteTowerWaveController wave) => onAllEnemiesDefeatedServer?.Invoke(wave);
    }

    public class InfiniteTowerWaveController : NetworkBehaviour
    {
        public bool isFinished { get; private set; }

        protected void FixedUpdate()
        {
            if (isFinished || TeamComponent.GetTeamMembers(TeamIndex.Monster).Any(m => m.body && m.body.healthComponent && m.body.healthComponent.alive)) return;
            isFinished = true;
            InfiniteTowerRun.OnAllEnemiesDefeated(this);
        }
    }

    /// <summary>Skill variant chosen per body and slot; a body nobody changed has its families' defaults.</summary>
    public class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        public void Copy(Loadout dest) => bodyLoadoutManager.Copy(dest.bodyLoadoutManager);
        public bool ValueEquals(Loadout other) => bodyLoadoutManager.ValueEquals(other.bodyLoadoutManager);
        public void EnforceUnlockables(UserProfile userProfile) => bodyLoadoutManager.EnforceUnlockables(userProfile);

        public class BodyLoadoutManager
        {
            readonly Dictionary<BodyIndex, BodyLoadout> bodies = new Dictionary<BodyIndex, BodyLoadout>();

            BodyLoadout Get(BodyIndex bodyIndex) => bodies.TryGetValue(bodyIndex, out var body) ? body : bodies[bodyIndex] = new BodyLoadout(bodyIndex);
            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot) => Get(bodyIndex).GetSkillVariant(skillSlot);
            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant) => Get(bodyIndex).skillPreferences[skillSlot] = skillVariant;

            public void Copy(BodyLoadoutManager dest)
            {
                dest.bodies.Clear();
                foreach (var body in bodies.Values) dest.Get(body.bodyIndex).skillPreferences = (uint[])body.skillPreferences.Clone();
            }

            public bool ValueEquals(BodyLoadoutManager other) =>
                bodies.Keys.Concat(other.bodies.Keys).All(b => Get(b).skillPreferences.SequenceEqual(other.Get(b).skillPreferences));

            /// <summary>Every slot holding a variant the profile may not use goes back to its family's default.</summary>
            public void EnforceUnlockables(UserProfile userProfile)
            {
                // Only skill slots are reset here, because this stub keeps no skins; the game's
                // loadout also resets a skin the profile has not unlocked.
                foreach (var body in bodies.Values)
                    for (int slot = 0; slot < body.skillPreferences.Length; slot++)
                        if (body.IsSkillVariantLocked(slot, userProfile)) body.skillPreferences[slot] = body.GetSkillFamily(slot).defaultVariantIndex;
            }

            public class BodyLoadout
            {
                public readonly BodyIndex bodyIndex;
                public uint[] skillPreferences;

                public BodyLoadout(BodyIndex bodyIndex)
                {
                    this.bodyIndex = bodyIndex;
                    skillPreferences = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex).Select(s => s.skillFamily ? s.skillFamily.defaultVariantIndex : 0).ToArray();
                }

                public SkillFamily GetSkillFamily(int skillSlotIndex) => BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex)[skillSlotIndex].skillFamily;
                public uint GetSkillVariant(int skillSlotIndex) => skillPreferences[skillSlotIndex];

                /// <summary>A variant behind an unlockable the profile lacks is locked.</summary>
                public bool IsSkillVariantLocked(int skillSlotIndex, UserProfile userProfile) => global::On.RoR2.Loadout.BodyLoadoutManager.BodyLoadout.isSkillVariantLocked
                    .Chain<global::On.RoR2.Loadout.BodyLoadoutManager.BodyLoadout.orig_IsSkillVariantLocked>((self, slot, profile) =>
                    {
                        var unlockable = self.GetSkillFamily(slot).variants[self.GetSkillVariant(slot)].unlockableDef;
                        return unlockable && !profile.HasUnlockable(unlockable);
                    }, (h, o) => (s, i, p) => h(o, s, i, p))(this, skillSlotIndex, userProfile);
            }
        }
    }

    public partial class UserProfile
    {
        [NonSerialized] readonly Loadout loadout = new Loadout();
        public readonly List<string> achievementsList = new List<string>();
        public event Action onLoadoutChanged;

        public void CopyLoadout(Loadout dest) => loadout.Copy(dest);

        public void SetLoadout(Loadout newLoadout)
        {
            if (loadout.ValueEquals(newLoadout)) return;
            newLoadout.Copy(loadout);
            onLoadoutChanged?.Invoke();
        }

        public bool HasAchievement(string achievementName) => achievementsList.Contains(achievementName);
        public void AddAchievement(string achievementName, bool isExternal) { if (!HasAchievement(achievementName)) achievementsList.Add(achievementName); }
    }

    public partial class NetworkUser
    {
        public static event Action<NetworkUser> onLoadoutChangedGlobal;
        [NonSerialized] public readonly Loadout networkLoadout = new Loadout();
        public BodyIndex bodyIndexPreference = BodyIndex.None;

        protected void Start()
        {
            if (localUser == null) return;
            localUser.userProfile.onLoadoutChanged += PullLoadoutFromUserProfile;
            PullLoadoutFromUserProfile();
        }

        protected void OnDestroy()
        {
            if (localUser != null) localUser.userProfile.onLoadoutChanged -= PullLoadoutFromUserProfile;
        }

        /// <summary>The network copy takes the profile's loadout without the variants the profile may not use, and the listeners hear of it.</summary>
        public void PullLoadoutFromUserProfile()
        {
            localUser.userProfile.CopyLoadout(networkLoadout);
            networkLoadout.EnforceUnlockables(localUser.userProfile);
            onLoadoutChangedGlobal?.Invoke(this);
        }
    }

    public partial class CharacterBody
    {
        /// <summary>Each skill slot takes the loadout's variant of its family.</summary>
        public void SetLoadoutServer(Loadout loadout)
        {
            var slots = gameObject.GetComponents<GenericSkill>();
            for (int i = 0; i < slots.Length; i++)
                if (slots[i].skillFamily) slots[i].SetBaseSkill(slots[i].skillFamily.variants[loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i)].skillDef);
        }
    }
}

namespace RoR2.EntitlementManagement
{
    public static class EntitlementManager
    {
        public static readonly LocalUserEntitlementTracker localUserEntitlementTracker = new LocalUserEntitlementTracker();
    }

    // Paid content is never owned in the stand-in.
    public class LocalUserEntitlementTracker
    {
        public bool UserHasEntitlement(LocalUser localUser, EntitlementDef entitlementDef) => false;
    }
}
