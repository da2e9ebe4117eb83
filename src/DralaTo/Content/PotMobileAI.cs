/*
 * Rebuilds a master's AI by deleting its AISkillDriver components and adding five new ones. The
 * game's AI checks drivers in the order they are attached and uses the first whose conditions
 * pass, so order sets priority. Skill use comes first, gated by health and distance, then direct
 * chasing, sprinting, and finally a pathing fallback with no limits.
 */
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2;
using UnityEngine;
using static RoR2.CharacterAI.AISkillDriver;

namespace DralaTo.Content
{
    public class PotMobileAI
    {
        public static void CreateAI(GameObject masterPrefab)
        {
            // DestroyImmediate removes the old drivers right away, so only the new ones are
            // attached afterwards.
            AISkillDriver[] drivers = masterPrefab.GetComponents<AISkillDriver>();
            foreach (var driver in drivers)
                GameObject.DestroyImmediate(driver);

            // Holds the primary skill when at or below half health, within 10 units and in line of
            // sight, moving straight at the target without using the node graph.
            var offnodedrive = masterPrefab.AddComponent<AISkillDriver>();
            offnodedrive.customName = "SuicideLowHealthOffNodeGraph";
            offnodedrive.skillSlot = SkillSlot.Primary;
            offnodedrive.moveTargetType = TargetType.CurrentEnemy;
            offnodedrive.movementType = MovementType.ChaseMoveTarget;
            offnodedrive.aimType = AimType.AtMoveTarget;
            offnodedrive.activationRequiresTargetLoS = true;
            offnodedrive.maxUserHealthFraction = .50f;
            offnodedrive.requireSkillReady = true;
            offnodedrive.selectionRequiresTargetLoS = true;
            offnodedrive.moveInputScale = 0.5f;
            offnodedrive.shouldSprint = false;
            offnodedrive.buttonPressType = ButtonPressType.Hold;
            offnodedrive.maxDistance = 10;
            offnodedrive.ignoreNodeGraph = true;

            // Holds the secondary skill at or below 75% health within 20 units, only once aim is
            // confirmed and the aim target is visible.
            var blastjumpdriver = masterPrefab.AddComponent<AISkillDriver>();
            blastjumpdriver.customName = "BlastJump";
            blastjumpdriver.skillSlot = SkillSlot.Secondary;
            blastjumpdriver.moveTargetType = TargetType.CurrentEnemy;
            blastjumpdriver.movementType = MovementType.ChaseMoveTarget;
            blastjumpdriver.aimType = AimType.AtMoveTarget;
            blastjumpdriver.activationRequiresTargetLoS = true;
            blastjumpdriver.activationRequiresAimConfirmation = true;
            blastjumpdriver.activationRequiresAimTargetLoS = true;
            blastjumpdriver.maxUserHealthFraction = 0.75f;
            blastjumpdriver.requireSkillReady = true;
            blastjumpdriver.selectionRequiresTargetLoS = true;
            blastjumpdriver.moveInputScale = 1f;
            blastjumpdriver.shouldSprint = true;
            blastjumpdriver.buttonPressType = ButtonPressType.Hold;
            blastjumpdriver.maxDistance = 20;

            // Without a skill, charges straight at a target within 15 units, ignoring the node
            // graph.
            var customchasetheplayerdriver = masterPrefab.AddComponent<AISkillDriver>();
            customchasetheplayerdriver.customName = "ChaseIgnoreNodeGraph";
            customchasetheplayerdriver.skillSlot = SkillSlot.None;
            customchasetheplayerdriver.moveTargetType = TargetType.CurrentEnemy;
            customchasetheplayerdriver.movementType = MovementType.ChaseMoveTarget;
            customchasetheplayerdriver.aimType = AimType.AtMoveTarget;
            customchasetheplayerdriver.shouldSprint = true;
            customchasetheplayerdriver.maxDistance = 15;
            customchasetheplayerdriver.ignoreNodeGraph = true;

            // Sprints toward a target within 35 units using normal pathing.
            var speeduparesomedriver = masterPrefab.AddComponent<AISkillDriver>();
            speeduparesomedriver.customName = "SpeedUpMidRange";
            speeduparesomedriver.skillSlot = SkillSlot.None;
            speeduparesomedriver.moveTargetType = TargetType.CurrentEnemy;
            speeduparesomedriver.movementType = MovementType.ChaseMoveTarget;
            speeduparesomedriver.aimType = AimType.AtMoveTarget;
            speeduparesomedriver.shouldSprint = true;
            speeduparesomedriver.maxDistance = 35;

            // Last fallback with no distance or health limits set here, so it catches every case
            // the drivers above skip.
            var longrangepathing = masterPrefab.AddComponent<AISkillDriver>();
            longrangepathing.customName = "PathFromAfar";
            longrangepathing.skillSlot = SkillSlot.None;
            longrangepathing.moveTargetType = TargetType.CurrentEnemy;
            longrangepathing.movementType = MovementType.ChaseMoveTarget;
            longrangepathing.aimType = AimType.AtMoveTarget;
        }
    }
}
