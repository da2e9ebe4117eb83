/*
 * Client request asking the server to judge a frost-shield target. The server reads the body's
 * out-of-combat stopwatch. It then answers all clients with an
 * IFSTargetConfirmRequestNetworkMessage for the same targeter.
 */
using static TalneLin.Content.Equipment.ImpulseFrostShield;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

namespace TalneLin.Networking
{
    public class IFSClientTargetRequestNetworkMessage : INetMessage, ISerializableObject
    {
        public NetworkIdentity targeterInstance;
        public GameObject bodyGameObject;
        public void Deserialize(NetworkReader reader)
        {
            bodyGameObject = reader.ReadGameObject();
            targeterInstance = reader.ReadNetworkIdentity();
        }

        public void OnReceived()
        {
            //validate
            if (!NetworkServer.active) return;
            if (bodyGameObject)
            {
                // A target is valid when the body left combat no more than 0.75 seconds ago, read
                // through reflection. A stopwatch of 0.5 passes and 1.2 fails.
                bool targetIsValid = bodyGameObject.GetComponent<CharacterBody>().GetFieldValue<float>("outOfCombatStopwatch") <= 0.75f;
                new IFSTargetConfirmRequestNetworkMessage()
                {
                    targeterInstance = targeterInstance,
                    isValid = targetIsValid
                }.Send(NetworkDestination.Clients);
            }
            else
            {
                // A missing or destroyed body still gets a reply, always marked invalid, so the
                // client hears back either way.
                new IFSTargetConfirmRequestNetworkMessage()
                {
                    targeterInstance = targeterInstance,
                    isValid = false
                }.Send(NetworkDestination.Clients);
            }
        }

        /// <summary>
        /// Writes the body first and the identity second, matching Deserialize.
        /// </summary>
        public void Serialize(NetworkWriter writer)
        {
            writer.Write(bodyGameObject);
            writer.Write(targeterInstance);
        }
    }
}
