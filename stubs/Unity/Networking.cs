// Stand-in for Unity's networking (UNET, UnityEngine.Networking): one process is the host, server
// and local client at once. Network identities get an id when they join the live game; writers and
// readers turn values into bytes and back.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public bool IsEmpty() => Value == 0;
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct NetworkHash128
    {
        public ulong hash;
        public bool IsValid() => hash != 0;
        /// <summary>
        /// The hash comes from the string's GetHashCode with the low bit set, where Unity parses
        /// the text as hexadecimal digits.
        /// </summary>
        public static NetworkHash128 Parse(string text) => new NetworkHash128 { hash = (ulong)text.GetHashCode() | 1 };
    }

    public static class NetworkServer
    {
        /// <summary>
        /// Always true in this stub; Unity reports false until a server has been started.
        /// </summary>
        public static bool active => true;
        public static void Spawn(GameObject obj) => obj.FindComponent<NetworkIdentity>()?.AssignId();
    }

    public static class ClientScene
    {
        internal static readonly Dictionary<uint, NetworkIdentity> objects = new Dictionary<uint, NetworkIdentity>();
        internal static readonly Dictionary<NetworkHash128, GameObject> prefabs = new Dictionary<NetworkHash128, GameObject>();
        public static GameObject FindLocalObject(NetworkInstanceId netId) =>
            objects.TryGetValue(netId.Value, out var identity) && identity ? identity.gameObject : null;
        public static void RegisterPrefab(GameObject prefab) => RegisterPrefab(prefab, prefab.GetComponent<NetworkIdentity>().assetId);
        public static void RegisterPrefab(GameObject prefab, NetworkHash128 newAssetId) => prefabs[newAssetId] = prefab;
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        static uint lastId;
        [SerializeField] NetworkHash128 networkAssetId;
        public NetworkInstanceId netId { get; private set; }
        public NetworkHash128 assetId { get => networkAssetId; set => networkAssetId = value; }

        internal void AssignId()
        {
            if (!netId.IsEmpty()) return;
            netId = new NetworkInstanceId(++lastId);
            ClientScene.objects[netId.Value] = this;
        }

        /// <summary>
        /// An id is handed out on Awake here, where UNET assigns netId only when the server spawns
        /// the object.
        /// </summary>
        void Awake() => AssignId();
        void OnDestroy() => ClientScene.objects.Remove(netId.Value);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : default;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
        public void Write(byte value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(NetworkInstanceId value) => Write(value.Value);
        public void Write(NetworkIdentity value) => Write(value ? value.netId : default);
        public void Write(GameObject value) => Write(value && value.TryGetComponent(out NetworkIdentity identity) ? identity.netId : default);
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public byte ReadByte() => reader.ReadByte();
        public bool ReadBoolean() => reader.ReadBoolean();
        public int ReadInt32() => reader.ReadInt32();
        public uint ReadUInt32() => reader.ReadUInt32();
        public float ReadSingle() => reader.ReadSingle();
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());
        public GameObject ReadGameObject() => ClientScene.FindLocalObject(ReadNetworkId());
        public NetworkIdentity ReadNetworkIdentity() { var go = ReadGameObject(); return go ? go.GetComponent<NetworkIdentity>() : null; }
    }
}
