/*
 * Tests ObligiatoryReference: two stacks move part of max health into shield, that shield does not
 * regenerate over time, and it refills only as the holder deals damage. Strike applies damage
 * straight to the victim's health component and then raises OnHitEnemy, which is where the
 * holder's damage is counted.
 */
using GarviRio;
using RoR2;
using UnityEngine;
using Xunit;

namespace Spikestrip2_0.Tests
{
    [Collection("Game")]
    public class ConstructTests : GameTest
    {
        static void Strike(CharacterBody attacker, CharacterBody victim, float multiples)
        {
            var info = new DamageInfo { attacker = attacker.gameObject, damage = attacker.damage * multiples, position = victim.corePosition };
            victim.healthComponent.TakeDamage(info);
            GlobalEventManager.instance.OnHitEnemy(info, victim.gameObject);
        }

        [Fact]
        public void ConstructMovesHealthToShieldThatRechargesOnlyByDealingDamage()
        {
            var holder = Spawn("CommandoBody", TeamIndex.Player, new Vector3(2000, 0, 0));
            var enemy = Spawn("GolemBody", TeamIndex.Monster, new Vector3(2000, 0, 5));
            holder.baseMaxHealth = 200;
            enemy.baseMaxHealth = 5000;
            enemy.MarkAllStatsDirty();
            Give(holder, ObligiatoryReference.instance.ItemDef, 2);
            // With 200 base health and 2 stacks, health drops to 128 and the other 72 becomes
            // shield.
            Assert.Equal(128, holder.maxHealth, 3);
            Assert.Equal(72, holder.maxShield, 3);

            Hit(holder, enemy, 15);
            GameLoop.Run(10);
            // Shield is still 72 − 15 = 57 after 10 s, so it has not regenerated.
            Assert.Equal(57, holder.healthComponent.shield, 3);

            // Threshold 75 * 0.85 = 63.75 multiples of damage; one refill is 10% of 200.
            var behavior = holder.GetComponent<ObligiatoryReference.ReferenceBehavior>();
            Strike(holder, enemy, 30);
            Strike(holder, enemy, 30);
            Assert.Equal(57, holder.healthComponent.shield, 3);
            Assert.Equal(60, behavior.damageCount, 3);
            // The third strike brings the count to 90, passing 63.75. It refills 20, capped at the
            // 72 maximum, and leaves 90 − 63.75 = 26.25.
            Strike(holder, enemy, 30);
            Assert.Equal(72, holder.healthComponent.shield, 3);
            Assert.Equal(26.25f, behavior.damageCount, 3);
            // With the shield full, a strike does not add to the count.
            Strike(holder, enemy, 30);
            Assert.Equal(26.25f, behavior.damageCount, 3);
        }
    }
}
