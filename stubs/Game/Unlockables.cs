// Stand-in for the game's unlockables and achievements: the unlockable catalog (with its metadata
// pass and the unlockable-to-expansion mapping), achievement definitions, one achievement manager
// per signed-in local user that installs the achievements its profile lacks, the client-side
// achievements (body requirement, server tracking) and their server-side trackers, and granting:
// the profile gets the achievement and its reward unlockable.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2.Achievements;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace RoR2
{
    public partial class UnlockableDef
    {
        /// <summary>
        /// In the game, this icon is read at runtime from the achievement that rewards this
        /// unlockable; this stub only stores whatever a caller sets.
        /// </summary>
        public Sprite achievementIcon;
    }

    public static class UnlockableCatalog
    {
        static UnlockableDef[] unlockableDefs = Array.Empty<UnlockableDef>();
        static readonly Dictionary<UnlockableDef, ExpansionDef> expansionMapping = new Dictionary<UnlockableDef, ExpansionDef>();

        internal static void Init(IEnumerable<UnlockableDef> all)
        {
            unlockableDefs = all.Distinct().ToArray();
            GenerateUnlockableMetaData(unlockableDefs);
        }

        // The metadata is built from scratch, so the expansion mapping starts empty.
        public static void GenerateUnlockableMetaData(UnlockableDef[] unlockableDefs) => global::On.RoR2.UnlockableCatalog.generateUnlockableMetaData
            .Chain<global::On.RoR2.UnlockableCatalog.orig_GenerateUnlockableMetaData>(defs => expansionMapping.Clear(), (h, o) => d => h(o, d))(unlockableDefs);

        public static bool TryAddExpansionMapping(UnlockableDef unlockableDef, ExpansionDef expansionDef) =>
            unlockableDef && expansionDef && expansionMapping.TryAdd(unlockableDef, expansionDef);
        public static UnlockableDef GetUnlockableDef(string name) => unlockableDefs.FirstOrDefault(d => d.cachedName == name);
    }

    public class AchievementDef
    {
        public string identifier, unlockableRewardIdentifier, prerequisiteAchievementIdentifier, nameToken, descriptionToken;
        public Type type, serverTrackerType;
        public Sprite achievedIcon;
    }

    public static class AchievementManager
    {
        static AchievementDef[] achievementDefs = Array.Empty<AchievementDef>();
        static readonly Dictionary<LocalUser, UserAchievementManager> managers = new Dictionary<LocalUser, UserAchievementManager>();

        internal static void Init(IEnumerable<AchievementDef> defs) => achievementDefs = defs.ToArray();
        public static AchievementDef GetAchievementDef(string achievementIdentifier) => achievementDefs.FirstOrDefault(d => d.identifier == achievementIdentifier);

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void ListenForUsers()
        {
            LocalUserManager.onUserSignIn += user => managers[user] = new UserAchievementManager(user, achievementDefs);
            LocalUserManager.onUserSignOut += user =>
            {
                managers[user].UninstallAll();
                managers.Remove(user);
            };
        }
    }

    /// <summary>A signed-in user's achievements: each one the profile lacks is installed and listens until granted.</summary>
    public class UserAchievementManager
    {
        public readonly LocalUser localUser;
        readonly List<BaseAchievement> achievements = new List<BaseAchievement>();

        internal UserAchievementManager(LocalUser localUser, IEnumerable<AchievementDef> defs)
        {
            this.localUser = localUser;
            foreach (var def in defs.Where(d => !localUser.userProfile.HasAchievement(d.identifier)))
            {
                var achievement = (BaseAchievement)Activator.CreateInstance(def.type);
                achievement.owner = this;
                achievement.localUser = localUser;
                achievement.achievementDef = def;
                achievements.Add(achievement);
                achievement.OnInstall();
            }
        }

        public void GrantAchievement(AchievementDef achievementDef)
        {
            var profile = localUser.userProfile;
            if (profile.HasAchievement(achievementDef.identifier)) return;
            profile.AddAchievement(achievementDef.identifier, true);
            profile.GrantUnlockable(UnlockableCatalog.GetUnlockableDef(achievementDef.unlockableRewardIdentifier));
            foreach (var achievement in achievements.Where(a => a.achievementDef == achievementDef).ToArray())
            {
                achievements.Remove(achievement);
                achievement.OnUninstall();
            }
        }

        internal void UninstallAll()
        {
            foreach (var achievement in achievements) achievement.OnUninstall();
            achievements.Clear();
        }
    }
}

namespace RoR2.Achievements
{
    /// <summary>A user's achievement: with a required body it follows whether the user's current body is that body, and can be tracked on the server meanwhile.</summary>
    public class BaseAchievement
    {
        public UserAchievementManager owner;
        public LocalUser localUser;
        public AchievementDef achievementDef;
        BodyIndex requiredBodyIndex = BodyIndex.None;
        bool meetsBodyRequirement;
        BaseServerAchievement serverAchievement;

        public virtual BodyIndex LookUpRequiredBodyIndex() => BodyIndex.None;
        public virtual void OnBodyRequirementMet() { }
        public virtual void OnBodyRequirementBroken() { }

        public virtual void OnInstall()
        {
            requiredBodyIndex = LookUpRequiredBodyIndex();
            if (requiredBodyIndex == BodyIndex.None) return;
            CharacterBody.onBodyStartGlobal += OnBodyStarted;
            CharacterBody.onBodyDestroyGlobal += OnBodyDestroyed;
            CheckBody(null);
        }

        public virtual void OnUninstall()
        {
            CharacterBody.onBodyStartGlobal -= OnBodyStarted;
            CharacterBody.onBodyDestroyGlobal -= OnBodyDestroyed;
            if (meetsBodyRequirement)
            {
                meetsBodyRequirement = false;
                OnBodyRequirementBroken();
            }
            SetServerTracked(false);
        }

        void OnBodyStarted(CharacterBody body) => CheckBody(null);
        void OnBodyDestroyed(CharacterBody body) => CheckBody(body);

        void CheckBody(CharacterBody leaving)
        {
            var body = localUser.cachedBody;
            bool meets = body && body != leaving && body.bodyIndex == requiredBodyIndex;
            if (meets == meetsBodyRequirement) return;
            meetsBodyRequirement = meets;
            if (meets) OnBodyRequirementMet();
            else OnBodyRequirementBroken();
        }

        /// <summary>Starts or stops this achievement's server-side tracker for the user's network user.</summary>
        public void SetServerTracked(bool shouldTrack)
        {
            // This stub builds the tracker directly on the local side. In the game, the request
            // goes over the network, and the server builds the tracker for the user's network
            // user.
            if (shouldTrack == (serverAchievement != null)) return;
            if (shouldTrack)
            {
                serverAchievement = (BaseServerAchievement)Activator.CreateInstance(achievementDef.serverTrackerType);
                serverAchievement.client = this;
                serverAchievement.OnInstall();
                return;
            }
            var tracker = serverAchievement;
            serverAchievement = null;
            tracker.OnUninstall();
        }

        /// <summary>
        /// The grant runs at once here. In the game, Grant only marks the achievement, and the
        /// user's achievement manager grants it on a later update.
        /// </summary>
        public void Grant() => owner.GrantAchievement(achievementDef);
    }

    /// <summary>The server's side of an achievement: granting it grants the user's achievement.</summary>
    public class BaseServerAchievement
    {
        internal BaseAchievement client;

        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        /// <summary>
        /// This stub calls the client's Grant directly. In the game, a server-side grant is sent
        /// over the network to the user's client.
        /// </summary>
        public void Grant() => client.Grant();
    }
}
