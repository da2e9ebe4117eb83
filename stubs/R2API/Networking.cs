// Stand-in for R2API's NetworkingAPI: a message sent to the server or the clients is written with
// NetworkWriter to bytes and read back into a new message with NetworkReader before OnReceived
// runs, once for the host's server part and once for its local client.
using System;
using System.Collections.Generic;
using R2API.Networking.Interfaces;
using UnityEngine.Networking;

namespace R2API.Networking
{
    [Flags]
    public enum NetworkDestination : byte { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> messageTypes = new HashSet<Type>();

        public static bool RegisterMessageType<TMessage>() where TMessage : INetMessage, new() => messageTypes.Add(typeof(TMessage));

        internal static void Deliver(INetMessage message, NetworkDestination destination)
        {
            if (!messageTypes.Contains(message.GetType())) throw new InvalidOperationException("Unregistered message type " + message.GetType());
            foreach (var target in new[] { NetworkDestination.Server, NetworkDestination.Clients })
            {
                if ((destination & target) == 0) continue;
                var writer = new NetworkWriter();
                message.Serialize(writer);
                var received = (INetMessage)Activator.CreateInstance(message.GetType(), true);
                received.Deserialize(new NetworkReader(writer));
                received.OnReceived();
            }
        }
    }

    public static class NetMessageExtensions
    {
        public static void Send(this INetMessage message, NetworkDestination destination) => NetworkingAPI.Deliver(message, destination);
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }
}
