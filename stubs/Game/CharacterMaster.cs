// Stand-in for the game's masters and teams: CharacterMaster (inventory, spawning its body,
// inventory changes reaching the body), player controllers, TeamComponent member lists and TeamMask.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex : sbyte { None = -1, Neutral = 0, Player, Monster, Lunar, Void, Count }

    public partial class CharacterMaster : NetworkBehaviour
    {
        static readonly List<CharacterMaster> instances = new List<CharacterMaster>();
        public static readonly ReadOnlyCollection<CharacterMaster> readOnlyInstancesList = instances.AsReadOnly();

        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public float luck;
        [NonSerialized] CharacterBody body;

        public Inventory inventory => gameObject.FindComponent<Inventory>();
        public PlayerCharacterMasterController playerCharacterMasterController => gameObject.FindComponent<PlayerCharacterMasterController>();
        public bool hasBody => body;
        public CharacterBody GetBody() => body;

        protected void Awake()
        {
            if (!inventory) gameObject.AddComponent<Inventory>();
            inventory.onInventoryChanged += OnInventoryChanged;
        }

        protected void OnEnable() => instances.Add(this);
        protected void OnDisable() => instances.Remove(this);

        public void OnInventoryChanged() => global::On.RoR2.CharacterMaster.onInventoryChanged.Chain<global::On.RoR2.CharacterMaster.orig_OnInventoryChanged>(
            self => { if (self.body) self.body.OnInventoryChanged(); }, (h, o) => s => h(o, s))(this);

        /// <summary>Creates this master's body at the position, on the master's team, and starts it.</summary>
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            var bodyObject = UnityEngine.Object.Instantiate(bodyPrefab, position, rotation);
            body = bodyObject.GetComponent<CharacterBody>();
            body.master = this;
            if (body.teamComponent) body.teamComponent.teamIndex = teamIndex;
            NetworkServer.Spawn(bodyObject);
            body.OnInventoryChanged();
            return body;
        }

        /// <summary>
        /// A body's death only clears the body and, when destroyOnBodyDeath is set, destroys the
        /// master in this stub; the game's master also handles extra lives, spending an extra-life
        /// item to respawn the body instead of destroying the master.
        /// </summary>
        internal void OnBodyDeath(CharacterBody deadBody)
        {
            if (body == deadBody) body = null;
            if (destroyOnBodyDeath) Destroy(gameObject);
        }
    }

    public class PlayerCharacterMasterController : NetworkBehaviour
    {
        static readonly List<PlayerCharacterMasterController> instancesList = new List<PlayerCharacterMasterController>();
        public static readonly ReadOnlyCollection<PlayerCharacterMasterController> instances = instancesList.AsReadOnly();
        public NetworkUser networkUser;
        public CharacterMaster master => gameObject.FindComponent<CharacterMaster>();
        public bool isConnected => networkUser;
        protected void OnEnable() => instancesList.Add(this);
        protected void OnDisable() => instancesList.Remove(this);
    }

    public class TeamComponent : NetworkBehaviour
    {
        static readonly List<TeamComponent>[] members = Enumerable.Range(0, (int)TeamIndex.Count).Select(_ => new List<TeamComponent>()).ToArray();
        [SerializeField] TeamIndex team = TeamIndex.None;
        bool listed;

        public TeamIndex teamIndex
        {
            get => team;
            set
            {
                Unlist();
                team = value;
                if (isActiveAndEnabled) List();
            }
        }
        public CharacterBody body => gameObject.FindComponent<CharacterBody>();

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) =>
            teamIndex >= 0 && teamIndex < TeamIndex.Count ? members[(int)teamIndex].AsReadOnly() : new List<TeamComponent>().AsReadOnly();
        public static TeamIndex GetObjectTeam(GameObject gameObject) => gameObject && gameObject.TryGetComponent(out TeamComponent team) ? team.teamIndex : TeamIndex.None;

        void List()
        {
            if (listed || team < 0 || team >= TeamIndex.Count) return;
            members[(int)team].Add(this);
            listed = true;
        }
        void Unlist()
        {
            if (listed) members[(int)team].Remove(this);
            listed = false;
        }
        protected void OnEnable() => List();
        protected void OnDisable() => Unlist();
    }

    public struct TeamMask
    {
        public byte a;
        public static TeamMask none => default;
        public static TeamMask all => new TeamMask { a = (byte)((1 << (int)TeamIndex.Count) - 1) };
        public static TeamMask allButNeutral { get { var m = all; m.RemoveTeam(TeamIndex.Neutral); return m; } }
        public static TeamMask AllExcept(TeamIndex team) { var m = all; m.RemoveTeam(team); return m; }
        // The teams a team's attacks may hurt: all but its own.
        public static TeamMask GetUnprotectedTeams(TeamIndex team) => AllExcept(team);
        public static TeamMask GetEnemyTeams(TeamIndex team) { var m = allButNeutral; m.RemoveTeam(team); return m; }
        public bool HasTeam(TeamIndex team) => team >= 0 && team < TeamIndex.Count && (a & (1 << (int)team)) != 0;
        public void AddTeam(TeamIndex team) { if (team >= 0) a |= (byte)(1 << (int)team); }
        public void RemoveTeam(TeamIndex team) { if (team >= 0) a &= (byte)~(1 << (int)team); }
    }

    public static class FriendlyFireManager
    {
        /// <summary>
        /// Same-team hits never proceed in this stub unless the attacker's team is None; the game's
        /// manager also reads a friendly-fire mode that can let such hits through.
        /// </summary>
        public static bool ShouldDirectHitProceed(HealthComponent victim, TeamIndex attackerTeam) =>
            !victim || !victim.body || victim.body.teamIndex != attackerTeam || attackerTeam == TeamIndex.None;
        public static bool ShouldSplashHitProceed(HealthComponent victim, TeamIndex attackerTeam) => ShouldDirectHitProceed(victim, attackerTeam);
    }
}
