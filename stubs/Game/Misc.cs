// Stand-in for the game's small helpers: Util (rolls on the one seedable generator, sounds,
// network lookups), the run's fixed time stamps, effects (EffectManager spawning effect prefabs,
// EffectComponent, DestroyOnTimer), body attachments, local users and profiles, equipment
// definitions, unlockables, display parts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class Util
    {
        /// <summary>Rolls percentChance out of 100; the master's luck rerolls, keeping the better (positive) or worse (negative) roll.</summary>
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0) return false;
            bool hit = UnityEngine.Random.Range(0f, 100f) <= percentChance;
            for (int i = 0; i < Mathf.Abs(luck); i++)
            {
                bool reroll = UnityEngine.Random.Range(0f, 100f) <= percentChance;
                hit = luck > 0 ? hit || reroll : hit && reroll;
            }
            return hit;
        }
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) =>
            CheckRoll(percentChance, effectOriginMaster ? effectOriginMaster.luck : 0f, effectOriginMaster);

        public static readonly List<string> playedSounds = new List<string>();
        /// <summary>
        /// Nothing is played here. The sound name is added to playedSounds, and the call returns
        /// the list's new length as its id, so the first sound gets 1. The game posts the event to
        /// its sound engine and returns that engine's playing id.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            playedSounds.Add(soundString);
            return (uint)playedSounds.Count;
        }
        /// <summary>
        /// The attack speed is dropped, so this does the same as PlaySound; the game's version
        /// passes the speed on to the sound.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => PlaySound(soundString, gameObject);

        public static GameObject FindNetworkObject(NetworkInstanceId networkInstanceId) => ClientScene.FindLocalObject(networkInstanceId);
        /// <summary>
        /// Any live object counts as having authority in this stub. The game checks the object's
        /// network identity, so on a client most objects lack authority.
        /// </summary>
        public static bool HasEffectiveAuthority(GameObject gameObject) => gameObject;
        public static uint IntToUintPlusOne(int value) => (uint)(value + 1);
        public static int UintToIntMinusOne(uint value) => (int)value - 1;
    }

    public partial class Run : NetworkBehaviour
    {
        /// <summary>A moment on the game's fixed clock.</summary>
        public struct FixedTimeStamp
        {
            public readonly float t;
            FixedTimeStamp(float t) { this.t = t; }
            public static FixedTimeStamp now => new FixedTimeStamp(Time.fixedTime);
            public float timeSince => Time.fixedTime - t;
        }
    }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1, genericFloat;
        public uint genericUInt;
        public GameObject rootObject;
        public void SetHurtBoxReference(HurtBox hurtBox) => rootObject = hurtBox ? hurtBox.gameObject : null;
        public EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public string soundName;
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public enum VFXIntensity { Low }
        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
        public bool DoNotPool;
    }

    /// <summary>Spawns an effect prefab as a live object at the effect data's origin.</summary>
    public static class EffectManager
    {
        public static readonly List<(GameObject prefab, EffectData data)> spawned = new List<(GameObject, EffectData)>();

        /// <summary>
        /// The transmit flag is ignored, so nothing goes to other clients, unlike the game. Each
        /// call is recorded in spawned before the prefab is instantiated, and the effect component
        /// gets a clone of the data.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab) return;
            spawned.Add((effectPrefab, effectData));
            var effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var component = effect.FindComponent<EffectComponent>();
            if (component) component.effectData = effectData.Clone();
            if (effectData.scale != 1) effect.transform.localScale = Vector3.one * effectData.scale;
        }
        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = position, rotation = rotation }, transmit);
        /// <summary>
        /// The muzzle name is ignored, so the flash appears at the object's own position and is not
        /// parented. The game finds the named muzzle child and places the flash there.
        /// </summary>
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = obj ? obj.transform.position : Vector3.zero }, transmit);
        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit) =>
            SpawnEffect(effectPrefab, new EffectData { origin = hitPos, rotation = Quaternion.LookRotation(normal) }, transmit);
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;
        protected void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }

    /// <summary>Follows the body or object it is attached to.</summary>
    public class NetworkedBodyAttachment : NetworkBehaviour
    {
        public GameObject attachedBodyObject;
        public bool shouldParentToAttachedBody = true;

        /// <summary>
        /// The child name is ignored, so the attachment is parented to the object's root, unlike
        /// the game, which can parent it to the named child.
        /// </summary>
        public void AttachToGameObjectAndSpawn(GameObject newAttachedBodyObject, string attachedBodyChildName = null)
        {
            attachedBodyObject = newAttachedBodyObject;
            if (shouldParentToAttachedBody) transform.SetParent(newAttachedBodyObject.transform, true);
            NetworkServer.Spawn(gameObject);
        }

        protected void FixedUpdate()
        {
            if (!attachedBodyObject) Destroy(gameObject);
        }
    }

    public partial class UserProfile
    {
        public string name = "";
        public readonly List<string> unlockables = new List<string>();
        public bool HasUnlockable(UnlockableDef unlockableDef) => unlockableDef && unlockables.Contains(unlockableDef.cachedName);
        public bool HasUnlockable(string unlockableName) => unlockables.Contains(unlockableName);
        public void GrantUnlockable(UnlockableDef unlockableDef) { if (unlockableDef && !HasUnlockable(unlockableDef)) unlockables.Add(unlockableDef.cachedName); }
    }

    public class LocalUser
    {
        public UserProfile userProfile;
        public NetworkUser currentNetworkUser;
        public CharacterMaster cachedMaster => currentNetworkUser ? currentNetworkUser.master : null;
        public CharacterBody cachedBody => cachedMaster ? cachedMaster.GetBody() : null;
    }

    public static class LocalUserManager
    {
        static readonly List<LocalUser> users = new List<LocalUser>();
        public static event Action<LocalUser> onUserSignIn, onUserSignOut;

        public static LocalUser GetFirstLocalUser() => users.FirstOrDefault();

        /// <summary>Signs a local user in with the profile.</summary>
        public static LocalUser AddUser(UserProfile userProfile)
        {
            var user = new LocalUser { userProfile = userProfile };
            users.Add(user);
            onUserSignIn?.Invoke(user);
            return user;
        }

        public static void RemoveUser(LocalUser user)
        {
            if (!users.Remove(user)) return;
            onUserSignOut?.Invoke(user);
        }
    }

    public partial class NetworkUser : NetworkBehaviour
    {
        public LocalUser localUser;
        public GameObject masterObject;
        public CharacterMaster master => masterObject ? masterObject.FindComponent<CharacterMaster>() : null;
    }

    public partial class EquipmentDef : ScriptableObject
    {
        public string nameToken, pickupToken, descriptionToken, loreToken;
        public Sprite pickupIconSprite;
        public GameObject pickupModelPrefab;
        public float cooldown = 45;
        public bool canBeRandomlyTriggered = true;
        public ExpansionManagement.ExpansionDef requiredExpansion;
        [NonSerialized] public EquipmentIndex equipmentIndex = EquipmentIndex.None;
    }

    public static partial class EquipmentCatalog
    {
        internal static EquipmentDef[] defs = Array.Empty<EquipmentDef>();
        public static HG.ReadOnlyArray<EquipmentDef> equipmentDefs => defs;

        internal static void Init(IEnumerable<EquipmentDef> all)
        {
            defs = all.Distinct().ToArray();
            for (int i = 0; i < defs.Length; i++) defs[i].equipmentIndex = (EquipmentIndex)i;
        }

        public static EquipmentDef GetEquipmentDef(EquipmentIndex index) => index >= 0 && (int)index < defs.Length ? defs[(int)index] : null;
        public static EquipmentIndex FindEquipmentIndex(string name) => defs.FirstOrDefault(d => d.name == name)?.equipmentIndex ?? EquipmentIndex.None;
    }

    public partial class UnlockableDef : ScriptableObject
    {
        public string nameToken;
        public GameObject displayModelPrefab;
        public bool hidden;
        public Func<string> getHowToUnlockString, getUnlockedString;
        public string cachedName { get => name; set => name = value; }
    }

    public class ItemDisplay : MonoBehaviour
    {
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
    }

    [Serializable]
    public struct Wave
    {
        public float amplitude, frequency;
    }

    public class FlickerLight : MonoBehaviour
    {
        public Light light;
        public Wave[] sinWaves = Array.Empty<Wave>();
    }

    public partial class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
    }

    public enum ItemDisplayRuleType { ParentedPrefab }
    public enum LimbFlags { None = 0 }

    [Serializable]
    public struct ItemDisplayRule
    {
        public ItemDisplayRuleType ruleType;
        public GameObject followerPrefab;
        public string childName;
        public Vector3 localPos, localAngles, localScale;
        public LimbFlags limbMask;
    }
}
