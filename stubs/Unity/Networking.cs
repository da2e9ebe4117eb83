// Stand-in for Unity's networking (UNET, UnityEngine.Networking): one process is the host, server
// and local client at once. Network identities get an id when they join the live game; writers and
// readers turn values into bytes and back.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { public string hook; }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientCallbackAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class NetworkSettingsAttribute : Attribute { public int channel; public float sendInterval; }

    [Serializable]
    public struct NetworkInstanceId : IEquatable<NetworkInstanceId>
    {
        public NetworkInstanceId(uint value) { Value = value; }
        public uint Value { get; }
        public static NetworkInstanceId Invalid => new NetworkInstanceId(uint.MaxValue);
        public bool IsEmpty() => Value == 0;
        public bool Equals(NetworkInstanceId other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkInstanceId other && Equals(other);
        public override int GetHashCode() => (int)Value;
        public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) => a.Value == b.Value;
        public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) => a.Value != b.Value;
        public override string ToString() => Value.ToString();
    }

    [Serializable]
    public struct NetworkHash128
    {
        public ulong hash;
        public bool IsValid() => hash != 0;
        public static NetworkHash128 Parse(string text) => new NetworkHash128 { hash = (ulong)text.GetHashCode() | 1 };
    }

    public static class NetworkServer
    {
        public static bool active => true;
        public static void Spawn(GameObject obj) => obj.FindComponent<NetworkIdentity>()?.AssignId();
        public static void Destroy(GameObject obj) => Object.Destroy(obj);
    }

    public static class NetworkClient
    {
        public static bool active => true;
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

    public class NetworkConnection
    {
        public int connectionId;
        public bool isReady = true;
    }

    public sealed class NetworkIdentity : MonoBehaviour
    {
        static uint lastId;
        [SerializeField] NetworkHash128 networkAssetId;
        public bool localPlayerAuthority, serverOnly;
        public NetworkInstanceId netId { get; private set; }
        public NetworkHash128 assetId { get => networkAssetId; set => networkAssetId = value; }
        public bool isServer => true;
        public bool isClient => true;
        public bool hasAuthority => true;
        public bool isLocalPlayer => true;
        public NetworkConnection clientAuthorityOwner => null;
        public bool AssignClientAuthority(NetworkConnection connection) => true;

        internal void AssignId()
        {
            if (!netId.IsEmpty()) return;
            netId = new NetworkInstanceId(++lastId);
            ClientScene.objects[netId.Value] = this;
        }

        void Awake() => AssignId();
        void OnDestroy() => ClientScene.objects.Remove(netId.Value);
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => true;
        public bool isClient => true;
        public bool hasAuthority => true;
        public bool localPlayerAuthority => true;
        public bool isLocalPlayer => true;
        public NetworkIdentity netIdentity => GetComponent<NetworkIdentity>();
        public NetworkInstanceId netId => netIdentity ? netIdentity.netId : default;
        public NetworkConnection connectionToClient => null;
        public uint syncVarDirtyBits { get; private set; }
        public void SetDirtyBit(uint dirtyBit) => syncVarDirtyBits |= dirtyBit;
        public void ClearAllDirtyBits() => syncVarDirtyBits = 0;
        public virtual bool OnSerialize(NetworkWriter writer, bool initialState) => false;
        public virtual void OnDeserialize(NetworkReader reader, bool initialState) { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void PreStartClient() { }
        public virtual int GetNetworkChannel() => 0;
        public virtual float GetNetworkSendInterval() => 0.1f;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        public NetworkWriter() { writer = new BinaryWriter(stream); }
        public byte[] ToArray() { writer.Flush(); return stream.ToArray(); }
        public short Position => (short)stream.Position;
        public void Write(byte value) => writer.Write(value);
        public void Write(sbyte value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(short value) => writer.Write(value);
        public void Write(ushort value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(uint value) => writer.Write(value);
        public void Write(long value) => writer.Write(value);
        public void Write(ulong value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(double value) => writer.Write(value);
        public void Write(string value) => writer.Write(value ?? "");
        public void Write(char value) => writer.Write(value);
        public void Write(Vector2 value) { Write(value.x); Write(value.y); }
        public void Write(Vector3 value) { Write(value.x); Write(value.y); Write(value.z); }
        public void Write(Quaternion value) { Write(value.x); Write(value.y); Write(value.z); Write(value.w); }
        public void Write(Color value) { Write(value.r); Write(value.g); Write(value.b); Write(value.a); }
        public void Write(NetworkInstanceId value) => Write(value.Value);
        public void Write(NetworkHash128 value) => Write(value.hash);
        public void Write(NetworkIdentity value) => Write(value ? value.netId : default);
        public void Write(GameObject value) => Write(value && value.TryGetComponent(out NetworkIdentity identity) ? identity.netId : default);
        public void Write(Transform value) => Write(value ? value.gameObject : null);
        public void WritePackedUInt32(uint value) => Write(value);
        public void WritePackedUInt64(ulong value) => Write(value);
        public void WriteBytesFull(byte[] buffer) { Write(buffer?.Length ?? 0); if (buffer != null) writer.Write(buffer); }
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;
        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer)); }
        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }
        public byte ReadByte() => reader.ReadByte();
        public sbyte ReadSByte() => reader.ReadSByte();
        public bool ReadBoolean() => reader.ReadBoolean();
        public short ReadInt16() => reader.ReadInt16();
        public ushort ReadUInt16() => reader.ReadUInt16();
        public int ReadInt32() => reader.ReadInt32();
        public uint ReadUInt32() => reader.ReadUInt32();
        public long ReadInt64() => reader.ReadInt64();
        public ulong ReadUInt64() => reader.ReadUInt64();
        public float ReadSingle() => reader.ReadSingle();
        public double ReadDouble() => reader.ReadDouble();
        public string ReadString() => reader.ReadString();
        public char ReadChar() => reader.ReadChar();
        public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
        public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public Color ReadColor() => new Color(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadUInt32());
        public NetworkHash128 ReadNetworkHash128() => new NetworkHash128 { hash = ReadUInt64() };
        public GameObject ReadGameObject() => ClientScene.FindLocalObject(ReadNetworkId());
        public NetworkIdentity ReadNetworkIdentity() { var go = ReadGameObject(); return go ? go.GetComponent<NetworkIdentity>() : null; }
        public Transform ReadTransform() { var go = ReadGameObject(); return go ? go.transform : null; }
        public uint ReadPackedUInt32() => ReadUInt32();
        public ulong ReadPackedUInt64() => ReadUInt64();
        public byte[] ReadBytesAndSize() => reader.ReadBytes(ReadInt32());
    }
}
