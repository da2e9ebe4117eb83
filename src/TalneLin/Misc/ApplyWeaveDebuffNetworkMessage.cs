/*
 * Carries an attacker, a target and a damage value to the server. The server marks the target with
 * the weave buff and sends a WeaveOrb from the target to each other body already carrying that
 * buff. Serialize and Deserialize must keep the same field order: attacker, target, then damage.
 */
using TalneLin.Content.Skills;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using RoR2.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TalneLin.Misc
{
    public class ApplyWeaveDebuffNetworkMessage : INetMessage, ISerializableObject
    {
        public GameObject attacker, target;
        public float damage;
        public void Deserialize(NetworkReader reader)
        {
            attacker = reader.ReadGameObject();
            target = reader.ReadGameObject();
            damage = reader.ReadSingle();
        }

        public void OnReceived()
        {
            // Only the server spawns orbs and applies the buff; any other receiver ignores the
            // message.
            if (!NetworkServer.active) return;

            CharacterBody targetBody = target ? target.GetComponent<CharacterBody>() : null;
            if (!targetBody)
                return;

            // Records which health components already got an orb, so a body reached through more
            // than one bullseye hurtbox is hit only once.
            List<HealthComponent> hcList = new List<HealthComponent>(0);
            foreach (HurtBox hurtbox in HurtBox.readOnlyBullseyesList)
            {
                if (hurtbox.healthComponent
                    && hurtbox.healthComponent != targetBody.healthComponent
                    && hurtbox.healthComponent.body.HasBuff(Weave.scriptableObject.buffs[0])
                    && !hcList.Contains(hurtbox.healthComponent))
                {
                    WeaveOrb orb = new WeaveOrb();
                    orb.damage = damage;
                    orb.origin = target.transform.position;
                    orb.target = hurtbox;
                    // Each orb gets the sent damage directly and leaves isCrit at its default. A
                    // missing attacker leaves attackerBody null, and WeaveOrb then deals no
                    // damage.
                    orb.attackerBody = attacker ? attacker.GetComponent<CharacterBody>() : null;
                    OrbManager.instance.AddOrb(orb);
                    hcList.Add(hurtbox.healthComponent);
                }
            }

            // The target is excluded in the loop, so it never gets an orb from its own message.
            // Once buffed for 4 seconds, it can receive orbs from later messages about other
            // targets.
            targetBody.AddTimedBuff(Weave.scriptableObject.buffs[0], 4f);
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(attacker);
            writer.Write(target);
            writer.Write(damage);
        }
    }
}
