/*
 * Adds a tier-2 damage item whose effect runs on the server: it multiplies damage against enemies
 * whose monster log entry the attacking player's local profile has unlocked. Init builds a tinted
 * impact effect by cloning a crit spark and attaching a recoloured dagger particle child,
 * registers that effect, and then hooks HealthComponent.TakeDamage. The hook scales
 * damageInfo.damage before calling the original method and divides it back afterwards, so later
 * readers of the same DamageInfo see the unscaled value. AssignItemModels builds the pickup model
 * and a follower display prefab, and PopulateItemDisplayRules parents that display prefab to a
 * bone on each listed character model.
 */
using System;
using R2API;
using Rewired.ComponentControls.Effects;
using RoR2;
using Spikestrip2_0.Core;
using UnityEngine;
using UnityEngine.Networking;
using UnitySpace = UnityEngine.Space;
using RotationAxis = Rewired.ComponentControls.Effects.RotateAroundAxis.RotationAxis;
using Speed = Rewired.ComponentControls.Effects.RotateAroundAxis.Speed;

namespace DralaTo.Content {
	public class InfinityCodex : ItemBase<InfinityCodex> {	
		/// <summary>
		/// Built once in Init and shared by every boosted hit; it stays null until Init runs, which
		/// is why the damage hook is only subscribed at the end of Init.
		/// </summary>
		public static GameObject impactEffect;
		public static Color logbookColor = SpikestripUtil.ColorRGB(244, 216, 255);
		public static Color effectTint = SpikestripUtil.ColorRGB(207, 177, 219);
		/// <summary>
		/// Registered during static initialisation of the class, so the colour index exists before
		/// any hit can use it.
		/// </summary>
		public static DamageColorIndex codexColorIndex = ColorsAPI.RegisterDamageColor(logbookColor);
		public override string ItemToken => "INFINITYCODEX";
		public override string ItemName => "Infinity Codex";
		public override string ItemPickup => "Deal extra damage to enemies in your Monster Log Database.";
		public override string ItemDescription =>
			"Deal an additional <style=cIsDamage>50%</style> damage <style=cStack>(+50% per stack)</style> to enemies in your <style=cIsUtility>Monster Log Database</style>.";
		public override string ItemLore =>
			"\"...His conquest was unrivaled, for none could hope to rival him. He knew everything; nothing was outside his reach. Every traitorious plot, every political subtlety, and every nuance of battle, understood in a singular instant of serenity. Some tried of course. They burned him 'till nothing but his bones remained. They stabbed him through the heart with a poisonous blade. But he could not die, and he did not forget. As his empire grew, from horizon to horizon, planet to planet, universe to universe, it became clear that only one other could challenge him - infinity herself...\"\n\n- Galactic Fables, Volume XXV";
		public override ItemTier Tier => ItemTier.Tier2;
		public override ItemTag[] ItemTags => new ItemTag[] {ItemTag.Damage};
		/// <summary>
		/// The getter calls LoadAsset on every access rather than caching the sprite.
		/// </summary>
		public override Sprite ItemIconSprite => SpikestripContent.GrooveBundle.LoadAsset<Sprite>("texInfinityCodexIcon.png");

		public override void Init() {
			base.Init();

			// The third argument false skips network registration, because the effect reaches
			// clients through EffectManager rather than as a networked object.
			impactEffect = PrefabAPI.InstantiateClone(
				LegacyResourcesAPI.Load<GameObject>("prefabs/effects/impacteffects/Critspark"),
				"CodexImpact", false);
			
			ParticleSystemRenderer[] impactRenderers =
				impactEffect.GetComponentsInChildren<ParticleSystemRenderer>();
			foreach (ParticleSystemRenderer pSysRen in impactRenderers) {
				// Gives each renderer of the clone its own material instance instead of the one
				// shared with the source prefab.
				Material newMat = UnityEngine.Object.Instantiate(pSysRen.material);
				pSysRen.material = newMat;

				// Each renderer is expected to sit on a ParticleSystem, or pSys is null and the
				// next line throws; main is a struct view whose setters write straight into the
				// system, so it needs no reassignment.
				ParticleSystem pSys = pSysRen.GetComponent<ParticleSystem>();
				ParticleSystem.MainModule main = pSys.main;
				main.startColor = effectTint;
				
				// Multiplying by 1 gives unit scale, which replaces any scale inherited from the
				// source prefab.
				pSysRen.transform.localScale = Vector3.one * 1;
			}

			// Only the Daggers child of the railgun impact is cloned, not the whole effect.
			GameObject daggers = PrefabAPI.InstantiateClone(
				SpikestripUtil.LegacyLoad<GameObject>("Prefabs/Effects/ImpactEffects/ImpactRailgunLight")
					.transform.Find("Daggers").gameObject,
				"CodexDaggers", false);
			
			ParticleSystemRenderer ps = daggers.GetComponent<ParticleSystemRenderer>();
			// The texture, tint and boost changes go onto this copy so the railgun effect keeps
			// its own material.
			Material mat = UnityEngine.Object.Instantiate(ps.material);
			mat.SetTexture("_RemapTex", SpikestripUtil.AddressablesLoad<Texture>("2574f290f1aba294f9e6879c37bd1350"));
			mat.SetColor("_TintColor", effectTint);
			mat.SetFloat("_Boost", 5f);
			ps.material = mat;
			
			// As a child of impactEffect, the daggers play whenever the impact is spawned; zero
			// local position centres them on the hit, and the 45-degree turn about world forward
			// tilts them.
			daggers.transform.SetParent(impactEffect.transform);
			daggers.transform.localPosition = Vector3.zero;
			daggers.transform.Rotate(Vector3.forward, 45, UnitySpace.World);
			
			// Assumes the cloned crit spark carries an EffectComponent; the sound plays with each
			// spawn.
			EffectComponent ef = impactEffect.GetComponent<EffectComponent>();
			ef.soundName = "Play_lunar_exploder_m1_impact";
			
			// Registers the effect so EffectManager can resolve it when SimpleImpactEffect is
			// called.
			ContentAddition.AddEffect(impactEffect);
			
			On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
		}

		private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo) {
			// Stays null unless the bonus applies; after orig runs, it decides whether the damage
			// has to be restored.
			float? factor = null;
			// Damage is resolved on the server, so clients skip the bonus and call orig with
			// damageInfo unchanged.
			if (NetworkServer.active) {
				DeathRewards reward = self.GetComponent<DeathRewards>();
				CharacterBody attackerBody =
					damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
				// A victim counts only if it has DeathRewards with a log unlockable, and a hit
				// without an attacker CharacterBody is never boosted.
				if (attackerBody && reward && reward.logUnlockableDef) {
					CharacterMaster master = attackerBody.master;
					if (master && master.inventory && master.inventory.GetItemCountEffective(ItemDef) > 0) {
						PlayerCharacterMasterController playerMasterController =
							master.GetComponent<PlayerCharacterMasterController>();
						// The attacker's master must have a PlayerCharacterMasterController, so
						// masters without one get no bonus even when they hold the item.
						if (playerMasterController) {
							NetworkUser networkUser = playerMasterController.networkUser;
							if (networkUser) {
								LocalUser localUser = networkUser.localUser;
								// When localUser is null the hit passes unscaled; otherwise the
								// log check reads that user's profile.
								if (localUser != null && localUser.userProfile.HasUnlockable(reward.logUnlockableDef)) {
									// Each stack adds 0.5: one stack gives 1.5 and three stacks
									// give 2.5, so 100 damage with two stacks becomes 200.
									factor = 1 + 0.5f * master.inventory.GetItemCountEffective(ItemDef);
									damageInfo.damage *= factor.Value;
									// Recolours the damage number so boosted hits stand out.
									damageInfo.damageColorIndex = codexColorIndex;
									// Spawns at the hit point, facing against the damage force;
									// true sends the effect to clients.
									EffectManager.SimpleImpactEffect(impactEffect, damageInfo.position,
										-damageInfo.force,
										true);
								}
							}
						}
					}
				}
			}

			// orig receives the already scaled damage.
			orig.Invoke(self, damageInfo);

			if (factor.HasValue) {
				// Undoes the scaling on the shared object, so in the example above 200 / 2 returns
				// to 100.
				damageInfo.damage /= factor.Value;
			}
		}
		
		public override void AssignItemModels() {
			// Takes the second material of the log pickup's first MeshRenderer, so that renderer
			// must have at least two materials.
			Material logbookMaterial =
				LegacyResourcesAPI.Load<GameObject>("prefabs/networkedobjects/LogPickup").GetComponentInChildren<MeshRenderer>()
					.sharedMaterials[1];
			Material distortion = SpikestripUtil.artifactShellDistortionMaterial;
			ItemPickupModel =
				SpikestripUtil.UpdateGameObjectShader(
					SpikestripContent.GrooveBundle.LoadAsset<GameObject>("InfinityCodex.prefab"), true);
			Transform main = ItemPickupModel.transform.Find("Main");
			main.SetAsFirstSibling();
			MeshRenderer mainRenderer = main.GetComponent<MeshRenderer>();
			Material[] mainMats = mainRenderer.sharedMaterials;
			// ArrayAppend grows the array by one, giving Main the logbook material as an extra
			// slot after its own materials.
			HG.ArrayUtils.ArrayAppend(ref mainMats, ref logbookMaterial);
			// The length argument makes the renderer take every slot, including the appended one.
			mainRenderer.SetSharedMaterials(mainMats, mainMats.Length);
			Transform sphere = ItemPickupModel.transform.Find("Sphere");
			sphere.GetComponent<MeshRenderer>().material = logbookMaterial;
			Transform dist1 = ItemPickupModel.transform.Find("Distortion1");
			// The three distortion shells spin about local X, Y and Z at 40, 50 and 60, so they
			// never line up with one another.
			RotateAroundAxis rot1 = dist1.gameObject.AddComponent<RotateAroundAxis>();
			rot1.speed = Speed.Slow;
			rot1.slowRotationSpeed = 40;
			rot1.relativeTo = UnitySpace.Self;
			rot1.rotateAroundAxis = RotationAxis.X;
			dist1.GetComponent<MeshRenderer>().material = distortion;
			Transform dist2 = ItemPickupModel.transform.Find("Distortion2");
			RotateAroundAxis rot2 = dist2.gameObject.AddComponent<RotateAroundAxis>();
			rot2.speed = Speed.Slow;
			rot2.slowRotationSpeed = 50;
			rot2.relativeTo = UnitySpace.Self;
			rot2.rotateAroundAxis = RotationAxis.Y;
			dist2.GetComponent<MeshRenderer>().material = distortion;
			Transform dist3 = ItemPickupModel.transform.Find("Distortion3");
			RotateAroundAxis rot3 = dist3.gameObject.AddComponent<RotateAroundAxis>();
			rot3.speed = Speed.Slow;
			rot3.slowRotationSpeed = 60;
			rot3.relativeTo = UnitySpace.Self;
			rot3.rotateAroundAxis = RotationAxis.Z;
			dist3.GetComponent<MeshRenderer>().material = distortion;

			// The display prefab is an empty parent, and the visible model comes from the
			// ItemFollower.
			ItemDisplayModel = SpikestripUtil.EmptyPrefab("DisplayInfinityCodexParent", false);
			ItemDisplay ID = ItemDisplayModel.AddComponent<ItemDisplay>();
			// An empty renderer list means this display hands no renderers of its own to the
			// character model.
			ID.rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
			// The follower instantiates ItemPickupModel and tracks the parent itself, so the
			// pickup model doubles as the worn model.
			ItemFollower follower = ItemDisplayModel.AddComponent<ItemFollower>();
			follower.targetObject = ItemDisplayModel;
			follower.followerPrefab = ItemPickupModel;
			follower.distanceDampTime = 0.025f;
			follower.distanceMaxSpeed = 0;
			// Spins the whole worn display about its local Z axis, on top of the shells' own
			// rotation.
			RotateAroundAxis fRot = ItemDisplayModel.AddComponent<RotateAroundAxis>();
			fRot.speed = Speed.Slow;
			fRot.slowRotationSpeed = 40;
			fRot.relativeTo = UnitySpace.Self;
			fRot.rotateAroundAxis = RotationAxis.Z;
		}
		
		/// <summary>
		/// Fifteen character models each receive one parented rule that attaches ItemDisplayModel
		/// to a named child transform with hand-tuned position, angles and uniform scale; a key
		/// with no matching model shows nothing.
		/// </summary>
		public override void PopulateItemDisplayRules(ItemDisplayRuleDict itemDisplayRuleDict) {
			itemDisplayRuleDict.Add("mdlCommandoDualies", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandL",
					localPos = new Vector3(-0.0118f, 0.10399f, 0.21944f),
					localAngles = new Vector3(90f, 23.1812f, 0f),
					localScale = new Vector3(0.20156f, 0.20156f, 0.20156f),
				}
			});
			itemDisplayRuleDict.Add("mdlHuntress", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Arrow",
					localPos = new Vector3(0.17142f, 0.00257f, -0.11466f),
					localAngles = new Vector3(0.00079f, 270.0016f, 347.0542f),
					localScale = new Vector3(0.154f, 0.154f, 0.154f),
				}
			});
			// Larger bodies need larger scales; here the scale is about 0.49, against roughly 0.2
			// on the hand-sized survivors.
			itemDisplayRuleDict.Add("mdlToolbot", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandR",
					localPos = new Vector3(0.23248f, 3.41215f, 1.03342f),
					localAngles = new Vector3(90f, 270.6725f, 0f),
					localScale = new Vector3(0.48898f, 0.48898f, 0.48898f),
				}
			});
			itemDisplayRuleDict.Add("mdlEngi", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandL",
					localPos = new Vector3(-0.01359f, 0.3892f, -0.03742f),
					localAngles = new Vector3(90f, 274.7973f, 0f),
					localScale = new Vector3(0.28403f, 0.28403f, 0.28403f),
				}
			});
			itemDisplayRuleDict.Add("mdlMage", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandL",
					localPos = new Vector3(0.01081f, 0.3493f, -0.06109f),
					localAngles = new Vector3(90f, 185.4058f, 0f),
					localScale = new Vector3(0.18999f, 0.18999f, 0.18999f),
				}
			});
			itemDisplayRuleDict.Add("mdlMerc", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandR",
					localPos = new Vector3(-0.01527f, 0.42046f, 0.00802f),
					localAngles = new Vector3(90f, 61.07398f, 0f),
					localScale = new Vector3(0.20442f, 0.20442f, 0.20442f),
				}
			});
			itemDisplayRuleDict.Add("mdlTreebot", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "PlatformBase",
					localPos = new Vector3(0.78366f, 2.99204f, -0.30956f),
					localAngles = new Vector3(270.8016f, 112.376f, 140.4246f),
					localScale = new Vector3(0.38452f, 0.38452f, 0.38452f),
				}
			});
			itemDisplayRuleDict.Add("mdlLoader", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "MechHandRight",
					localPos = new Vector3(-0.00774f, 0.61206f, -0.01084f),
					localAngles = new Vector3(90f, 273.5195f, 0f),
					localScale = new Vector3(0.28912f, 0.28912f, 0.28912f),
				}
			});
			// Attached to the head rather than a hand, with a large Y offset to sit clear of the
			// body.
			itemDisplayRuleDict.Add("mdlCroco", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Head",
					localPos = new Vector3(0.01286f, 6.69856f, 0.84139f),
					localAngles = new Vector3(90f, 189.246f, 0f),
					localScale = new Vector3(0.33528f, 0.33528f, 0.33528f),
				}
			});
			itemDisplayRuleDict.Add("mdlCaptain", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandR",
					localPos = new Vector3(-0.01373f, 0.41272f, 0.01367f),
					localAngles = new Vector3(90f, 240.6622f, 0f),
					localScale = new Vector3(0.22458f, 0.22458f, 0.22458f),
				}
			});
			itemDisplayRuleDict.Add("mdlBandit2", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "MainWeapon",
					localPos = new Vector3(0.03278f, 0.48047f, -0.15187f),
					localAngles = new Vector3(90f, 261.3419f, 0f),
					localScale = new Vector3(0.19061f, 0.19061f, 0.19061f),
				}
			});
			itemDisplayRuleDict.Add("mdlRailGunner", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Backpack",
					localPos = new Vector3(0.47912f, 0.24076f, 0.02718f),
					localAngles = new Vector3(357.3892f, 87.60921f, 262.9175f),
					localScale = new Vector3(0.19061f, 0.19061f, 0.19061f),
				}
			});
			itemDisplayRuleDict.Add("mdlVoidSurvivor", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "ShoulderL",
					localPos = new Vector3(0.44676f, 0.61637f, -0.66275f),
					localAngles = new Vector3(339.801f, 173.9947f, 81.37047f),
					localScale = new Vector3(0.19061f, 0.19061f, 0.19061f),
				}
			});
			// The largest scale in the table, just over 1.
			itemDisplayRuleDict.Add("mdlScav", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "HandL",
					localPos = new Vector3(0.51037f, 4.94177f, -0.05225f),
					localAngles = new Vector3(90f, 127.6054f, 0f),
					localScale = new Vector3(1.03384f, 1.03384f, 1.03384f),
				}
			});
			// The turret uses its Head transform with a deep negative Z offset.
			itemDisplayRuleDict.Add("mdlEngiTurret", new ItemDisplayRule[] {
				new ItemDisplayRule {
					ruleType = ItemDisplayRuleType.ParentedPrefab,
					followerPrefab = ItemDisplayModel,
					childName = "Head",
					localPos = new Vector3(0.0413f, 0.73552f, -2.28041f),
					localAngles = new Vector3(0.0001f, 180.0001f, 332.1636f),
					localScale = new Vector3(0.46173f, 0.46173f, 0.46173f),
				}
			});
		}
	}
}
