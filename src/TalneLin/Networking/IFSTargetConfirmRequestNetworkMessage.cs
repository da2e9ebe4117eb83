/*
 * Server reply that delivers a target verdict to clients. Each non-server instance stores isValid
 * in the matching targeter's targetIsValid. The server itself skips the message, so a host keeps
 * its own value. Field order in Serialize and Deserialize must match.
 */
using static TalneLin.Content.Equipment.ImpulseFrostShield;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Networking
{
    public class IFSTargetConfirmRequestNetworkMessage : INetMessage, ISerializableObject
    {
        public NetworkIdentity targeterInstance;
        public bool isValid;
        public void Deserialize(NetworkReader reader)
        {
            isValid = reader.ReadBoolean();
            targeterInstance = reader.ReadNetworkIdentity();
        }

        public void OnReceived()
        {
            if (!NetworkServer.active)
            {
                // Ignored if the identity could not be resolved or carries no targeter.
                if(targeterInstance != null && targeterInstance.GetComponent<ImpulseFrostTargeter>())
                {
                    targeterInstance.GetComponent<ImpulseFrostTargeter>().targetIsValid = isValid;
                }
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(isValid);
            writer.Write(targeterInstance);
        }
    }
}
