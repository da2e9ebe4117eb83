/*
 * Asks the server to activate the ImpulseFrostShield equipment. The server copies the sent
 * validity into both flags on the targeter, then runs the EquipmentSlot on the same object if it
 * is ready. Serialize and Deserialize keep the same order: flag first, identity second.
 */
using static TalneLin.Content.Equipment.ImpulseFrostShield;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Networking
{
    public class IFSACtivateEquipmentNetworkMessage : INetMessage, ISerializableObject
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
            // Ignored on non-server receivers, and when the identity is unresolved or carries no
            // targeter.
            if (NetworkServer.active && targeterInstance != null && targeterInstance.GetComponent<ImpulseFrostTargeter>())
            {
                ImpulseFrostTargeter targeter = targeterInstance.GetComponent<ImpulseFrostTargeter>();
                targeter.targetIsValid = isValid;
                // Both flags are set before ExecuteIfReady, so activation sees the sender's
                // verdict.
                targeter.forceTargetIsValid = isValid;
                targeterInstance.GetComponent<EquipmentSlot>().ExecuteIfReady();
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(isValid);
            writer.Write(targeterInstance);
        }
    }
}
