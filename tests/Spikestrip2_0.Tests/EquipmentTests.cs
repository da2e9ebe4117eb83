/*
 * Tests MultiTargetEquip's sphere: it hits every enemy in front of the holder, the equipment
 * returns half a second after the last hit, the sphere moves on when a target disappears, and
 * nothing happens when no enemy is in view. Holder gives a Commando the equipment and zero crit.
 * Press holds the activate input for exactly one tick.
 */
using System.Collections.Generic;
using System.Linq;
using DralaTo.Content;
using RoR2;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class EquipmentTests : GameTest
    {
        static EquipmentIndex Sphere => MultiTargetEquip.instance.EquipmentDef.equipmentIndex;

        CharacterBody Holder(Vector3 position)
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, position);
            // Zero crit keeps every hit at exactly 84.
            holder.baseCrit = 0;
            holder.inventory.SetEquipmentIndex(Sphere);
            GameLoop.Tick();
            return holder;
        }

        static void Press(CharacterBody body)
        {
            body.inputBank.activateEquipment.PushState(true);
            GameLoop.Tick();
            body.inputBank.activateEquipment.PushState(false);
        }

        [Fact]
        public void CourierSphereHitsEveryEnemyInViewThenComesBackHalfASecondAfterTheLastHit()
        {
            var at = new Vector3(0, 0, 3000);
            var holder = Holder(at);
            var inView = new[] { new Vector3(0, 0, 10), new Vector3(20, 0, 40), new Vector3(-30, 0, 100) }
                .Select(offset => Spawn("CommandoBody", TeamIndex.Monster, at + offset)).ToArray();
            var aside = Spawn("CommandoBody", TeamIndex.Monster, at + new Vector3(20, 0, 5));
            var dealt = new Dictionary<CharacterBody, float>();
            void Record(DamageReport report) => dealt[report.victimBody] = dealt.GetValueOrDefault(report.victimBody) + report.damageDealt;
            GlobalEventManager.onServerDamageDealt += Record;

            Press(holder);
            // The equipment slot stays empty while the sphere is out.
            Assert.Equal(EquipmentIndex.None, holder.inventory.currentEquipmentIndex);
            // The loop stops once three bodies have been hit, or after 500 ticks so that it cannot
            // run forever.
            for (int steps = 0; dealt.Count < 3 && steps < 500; steps++) GameLoop.Tick();
            GlobalEventManager.onServerDamageDealt -= Record;
            // The enemy close by at the side takes nothing; each of the three in front takes 84.
            Assert.Equal(new[] { 84f, 84f, 84f, 0f }, inView.Append(aside).Select(e => dealt.GetValueOrDefault(e)));

            // The equipment is still away 0.46 s after the last hit and back by 0.52 s.
            GameLoop.Run(0.46f);
            Assert.Equal(EquipmentIndex.None, holder.inventory.currentEquipmentIndex);
            GameLoop.Run(0.06f);
            Assert.Equal(Sphere, holder.inventory.currentEquipmentIndex);
        }

        [Fact]
        public void CourierSphereGoesOnToTheNextTargetsWhenItsTargetDiesInFlight()
        {
            var at = new Vector3(3000, 0, 3000);
            var holder = Holder(at);
            var inView = new[] { new Vector3(0, 0, 10), new Vector3(20, 0, 40), new Vector3(-30, 0, 100) }
                .Select(offset => Spawn("CommandoBody", TeamIndex.Monster, at + offset)).ToArray();

            var hit = new List<CharacterBody>();
            void Record(DamageReport report) => hit.Add(report.victimBody);
            GlobalEventManager.onServerDamageDealt += Record;

            Press(holder);
            // The first target is destroyed right after the press. Only the other two are hit, in
            // order, and the equipment is back within 3 s.
            Object.Destroy(inView[0].gameObject);
            GameLoop.Run(3);
            GlobalEventManager.onServerDamageDealt -= Record;
            Assert.Equal(inView.Skip(1), hit);
            Assert.Equal(Sphere, holder.inventory.currentEquipmentIndex);
        }

        [Fact]
        public void CourierSphereWithNoEnemyInViewDoesNothing()
        {
            var at = new Vector3(0, 0, -3000);
            var holder = Holder(at);
            var behind = Spawn("LemurianBody", TeamIndex.Monster, at - new Vector3(0, 0, 10));
            var slot = holder.GetComponent<EquipmentSlot>();

            // With the only enemy behind the holder, ExecuteIfReady returns false. The stock stays
            // at 1, the equipment stays in place and the enemy keeps full health.
            Assert.False(slot.ExecuteIfReady());
            Press(holder);
            GameLoop.Run(1);
            Assert.Equal(Sphere, holder.inventory.currentEquipmentIndex);
            Assert.Equal(1, slot.stock);
            Assert.Equal(behind.maxHealth, behind.healthComponent.health);
        }
    }
}
