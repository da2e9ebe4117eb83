/*
 * Tests several plug-in components one at a time: the wrath meteor controller, the projectile
 * impact spawner, artifact hooks through ArtifactBase, the max-shield helper, the ramp fog and the
 * material loader. Prefab turns a throwaway live object into a prefab clone for the projectile
 * test. ArmorArtifact gives the artifact test a base subclass whose effect can be read straight
 * off a body's armour.
 */
using System;
using System.Linq;
using R2API;
using RoR2;
using RoR2.Projectile;
using Spikestrip2_0.Core;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;
using VelvaNix.utils;
using Xunit;
using Object = UnityEngine.Object;

namespace Spikestrip2_0.Tests
{
    // A caller's artifact on the plug-in's base: while enabled, every body gets +100 armour.
    public class ArmorArtifact : ArtifactBase<ArmorArtifact>
    {
        public override string Name => "Plating";
        public override string Description => "Bodies have more armour.";
        public override Sprite EnabledIcon => null;
        public override Sprite DisabledIcon => null;
        static void Armor(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args) => args.armorAdd += 100;
        /// <summary>
        /// The artifact test expects armour to read 100 while the artifact is enabled and 0 again
        /// after it is disabled, so UnsetHooks must remove exactly the handler that SetHooks adds.
        /// </summary>
        public override void SetHooks() => RecalculateStatsAPI.GetStatCoefficients += Armor;
        public override void UnsetHooks() => RecalculateStatsAPI.GetStatCoefficients -= Armor;
    }

    [Collection("Game")]
    public class ComponentTests : GameTest
    {
        /// <summary>
        /// InstantiateClone is called with false, so the clone is not registered for networking.
        /// The live source is then destroyed and only the clone is returned as the prefab.
        /// </summary>
        static GameObject Prefab(string name, params Type[] components)
        {
            var live = new GameObject(name, components);
            var prefab = live.InstantiateClone(name, false);
            Object.Destroy(live);
            return prefab;
        }

        [Fact]
        public void MeteorControllerDropsOneShardOnANodeNearEachPlayerEveryTenSecondsAlsoOverAPit()
        {
            Run.Begin(5);
            // Two players stand 1000 apart, and each node lies 3 units along +x from a player's
            // feet. Only the first player gets ground; the second stands over empty space.
            var feet = new[] { new Vector3(6000, 0, 0), new Vector3(6000, 0, 1000) };
            var world = new GameObject("Stage nodes", typeof(SceneInfo));
            var nodes = world.GetComponent<SceneInfo>().groundNodes = ScriptableObject.CreateInstance<RoR2.Navigation.NodeGraph>();
            nodes.positions = feet.Select(f => f + new Vector3(3, 0, 0)).ToArray();
            nodes.hulls = new[] { HullClassification.Human, HullClassification.Human };
            foreach (var f in feet)
            {
                Spawn("CommandoBody", TeamIndex.Player, f, "PlayerMaster");
                if (f.z > 0) continue; // the second player stands over a pit
                var ground = new GameObject("Ground", typeof(BoxCollider)) { layer = LayerIndex.world.intVal };
                ground.transform.SetParent(world.transform);
                ground.transform.position = f + Vector3.down * 0.5f;
                ground.GetComponent<BoxCollider>().size = new Vector3(40, 1, 40);
            }
            ProjectileController[] Shards() => Object.FindObjectsOfType<ProjectileController>().Where(p => p.name.StartsWith("SkyShardProjectile")).ToArray();

            world.AddComponent<TalneLin.Components.WrathMeteorController>();
            GameLoop.Run(9.9f);
            Assert.Empty(Shards());
            GameLoop.Run(0.2f);
            // Shards appear between 9.9 s and 10.1 s, exactly on the two node positions, sorted by
            // z to match the node order. This holds even for the player over the pit. The owner is
            // the stage object and the damage is 150.
            Assert.Equal(nodes.positions, Shards().Select(p => p.transform.position).OrderBy(p => p.z));
            Assert.All(Shards(), p => Assert.Equal((world, 150f), (p.owner, p.GetComponent<ProjectileDamage>().damage)));
            foreach (var shard in Shards()) Object.Destroy(shard.gameObject);
            Object.Destroy(world);
        }

        [Fact]
        public void ImpactSpawnerFiresItsPrefabWithTheProjectilesDamageAndOwner()
        {
            var at = new Vector3(-3000, 0, 3000);
            var owner = Spawn("CommandoBody", TeamIndex.Player, at);
            // The wall is 1 unit thick and centred 10 ahead of the shot, so its near face is at z
            // + 9.5.
            var wall = new GameObject("Wall", typeof(BoxCollider)) { layer = LayerIndex.world.intVal };
            wall.transform.position = at + new Vector3(0, 0, 10);
            wall.GetComponent<BoxCollider>().size = new Vector3(10, 10, 1);
            var shooter = Prefab("Shooter", typeof(ProjectileController), typeof(ProjectileDamage), typeof(ProjectileSimple), typeof(ProjectileImpactSpawner));
            shooter.GetComponent<ProjectileSimple>().desiredForwardSpeed = 50;
            shooter.GetComponent<ProjectileImpactSpawner>().prefab = Prefab("Splinter", typeof(ProjectileController), typeof(ProjectileDamage));

            ProjectileManager.instance.FireProjectile(shooter, at + Vector3.up, Quaternion.identity, owner.gameObject, 37, 0, false);
            // At 50 units a second the shot has moved 5 units after 0.1 s, so nothing has spawned
            // yet. It reaches the face at 9.5 after 0.19 s, so by 0.3 s exactly one splinter sits
            // at the impact point, carrying the shot's owner and its 37 damage.
            GameLoop.Run(0.1f);
            Assert.DoesNotContain(Object.FindObjectsOfType<ProjectileController>(), p => p.name.StartsWith("Splinter"));
            GameLoop.Run(0.2f);
            var splinter = Assert.Single(Object.FindObjectsOfType<ProjectileController>(), p => p.name.StartsWith("Splinter"));
            Assert.Equal((owner.gameObject, 37f), (splinter.owner, splinter.GetComponent<ProjectileDamage>().damage));
            Assert.Equal(at + new Vector3(0, 1, 9.5f), splinter.transform.position);
            Object.Destroy(wall);
            Object.Destroy(splinter.gameObject);
        }

        [Fact]
        public void ArtifactHooksRunWhileItIsEnabledInTheRun()
        {
            // The instance is reused and Init runs only if there is no def yet, so the artifact is
            // never set up twice in one test process. The language token is built from Name,
            // giving "Artifact of Plating".
            var artifact = ArmorArtifact.instance ?? new ArmorArtifact();
            if (artifact.artifactDef == null) artifact.Init();
            Assert.Equal("Artifact of Plating", Language.GetString("SPIKESTRIPARTIFACT_PLATING_NAME"));
            Run.Begin(3);
            var body = Spawn("CommandoBody", TeamIndex.Player, new Vector3(-3000, 0, -3000));
            Assert.False(artifact.ArtifactActive());

            // A blank, unrelated ArtifactDef is enabled as well; the armour of exactly 100 shows
            // it adds nothing.
            RunArtifactManager.instance.SetArtifactEnabled(ScriptableObject.CreateInstance<ArtifactDef>(), true);
            RunArtifactManager.instance.SetArtifactEnabled(artifact.artifactDef, true);
            body.RecalculateStats();
            Assert.True(artifact.ArtifactActive());
            Assert.Equal(100, body.armor);
            RunArtifactManager.instance.SetArtifactEnabled(artifact.artifactDef, false);
            body.RecalculateStats();
            Assert.Equal(0, body.armor);
        }

        [Fact]
        public void ShieldHelperAddsItsShareOfHealth()
        {
            var body = Spawn("CommandoBody", TeamIndex.Player, new Vector3(3000, 0, -6000));
            body.baseMaxHealth = 200;
            body.RecalculateStats();
            var args = new RecalculateStatsAPI.StatHookEventArgs();
            // A stack count of 0 adds no shield. With 200 health and 3 stacks the result is 40,
            // which is 200 × 0.2 and matches 0.1 for the first stack plus 0.05 for each of the
            // other two.
            ItemHelpers.AddMaxShieldHelper(body, args, 3, 0.1f, 0.05f);
            ItemHelpers.AddMaxShieldHelper(body, args, 0, 0.1f, 0.05f);
            Assert.Equal(40, args.baseShieldAdd, 3);

            // With Transcendence the share comes from the health rebuilt from base, Knurls and health boosts.
            Give(body, RoR2Content.Items.ShieldOnly);
            Give(body, RoR2Content.Items.Knurl);
            Give(body, RoR2Content.Items.BoostHp, 2);
            args = new RecalculateStatsAPI.StatHookEventArgs();
            ItemHelpers.AddMaxShieldHelper(body, args, 1, 0.1f, 0.05f);
            // One stack gives a 0.1 share of the rebuilt health: (200 + 40) × 1.2 = 288, so 28.8
            // shield.
            Assert.Equal((200 + 40) * 1.2f * 0.1f, args.baseShieldAdd, 3);
        }

        [Fact]
        public void FogAndMaterialLoaderApplyTheirSettingsWhenAttached()
        {
            var go = new GameObject("Fog", typeof(PostProcessVolume));
            var volume = go.GetComponent<PostProcessVolume>();
            volume.profile = ScriptableObject.CreateInstance<PostProcessProfile>();
            var fog = go.AddComponent<TalneLin.Components.TheCoolerRampFog>();
            fog.target = volume;
            fog.power = 3;
            // One tick adds a single RampFog setting to the volume's profile. It is enabled, its
            // power of 3 has its override on, and its middle colour is mid-grey.
            GameLoop.Tick();
            var settings = Assert.IsType<RampFog>(Assert.Single(volume.profile.settings));
            Assert.Equal((true, 3f, true, (Color)new Color32(128, 128, 128, 255)), (settings.enabled.value, settings.fogPower.value, settings.fogPower.overrideState, settings.fogColorMid.value));

            var model = new GameObject("Model", typeof(MeshRenderer), typeof(ParticleSystemRenderer), typeof(CharacterModel));
            model.SetActive(false);
            var loader = model.AddComponent<LoadMaterialFromAdress>();
            var ran = 0;
            loader.matAddresses = new[] { "RoR2/Base/Infusion/matInfusionGlass.mat", "RoR2/Base/Wisp/matWispGlassDistortion.mat" };
            loader.targetRenderer = model.GetComponent<MeshRenderer>();
            loader.targetTrail = model.GetComponent<ParticleSystemRenderer>();
            loader.targetCharacterModel = model.GetComponent<CharacterModel>();
            loader.targetCharacterModel.baseRendererInfos = new CharacterModel.RendererInfo[1];
            loader.action = new UnityEvent();
            loader.action.AddListener(() => ran++);
            model.SetActive(true);
            var glass = SpikestripUtil.infusionGlassMaterial;
            // The first address, infusion glass, goes to the trail and to the model's one base
            // renderer slot. The mesh renderer gets both materials in address order, and the
            // action runs once.
            Assert.Equal((glass, glass, 1), (loader.targetTrail.trailMaterial, loader.targetCharacterModel.baseRendererInfos[0].defaultMaterial, ran));
            Assert.Equal(new[] { "matInfusionGlass", "matWispGlassDistortion" }, loader.targetRenderer.sharedMaterials.Select(m => m.name));
            Object.Destroy(go);
            Object.Destroy(model);
        }
    }
}
