/*
 * Attaches a component to a character while it holds a given buff, keeps that component's stack
 * equal to the buff count, and removes it when the count drops to zero. Register records buff and
 * component-type pairs in a shared static list, and the first call hooks SetBuffCount. The hook
 * runs on the server only and applies every matching entry. Entries not marked server-only are
 * also sent to clients as their list index plus the body's network id. Clients then look up the
 * same index, so every peer must register entries in the same order, and Init must run before any
 * message is sent.
 */
using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace Spikestrip2_0.Core
{
	public static class BuffBehaviours
	{
		private struct BuffBehaviour
		{
			public BuffDef buffDef;
			public System.Type behaviour;
			public bool serverOnly;
		}
		
		private static readonly List<BuffBehaviour> behaviours = new List<BuffBehaviour>();

		internal static void Init()
		{
			NetworkingAPI.RegisterMessageType<SyncBuffBehaviour>();
		}

		public static void Register(BuffDef buffDef, System.Type behaviour, bool serverOnly = true)
		{
			// The hook is attached only on the first registration, so later calls just add to the
			// list.
			if (behaviours.Count == 0)
			{
				On.RoR2.CharacterBody.SetBuffCount += CharacterBody_SetBuffCount;
			}
			behaviours.Add(new BuffBehaviour {buffDef  = buffDef, behaviour  = behaviour, serverOnly = serverOnly});
		}
		
		private static void CharacterBody_SetBuffCount(On.RoR2.CharacterBody.orig_SetBuffCount orig, CharacterBody self, BuffIndex buffType, int newCount)
		{
			// The original runs first so the body's buff count is already updated before
			// components react.
			orig.Invoke(self, buffType, newCount);
			
			// Clients return here and get their updates only through SyncBuffBehaviour.
			if (!NetworkServer.active || !self)
			{
				return;
			}
			
			for (int c = 0; c < behaviours.Count; c++)
			{
				if (behaviours[c].buffDef.buffIndex != buffType)
				{
					continue;
				}
					
				UpdateBehaviour(self, behaviours[c], newCount);

				if (!behaviours[c].serverOnly)
				{
					if (self.TryGetComponent(out NetworkIdentity i))
					{
						// The list position c is sent rather than the buff, so the client's list
						// must hold the same entry at that index.
						new SyncBuffBehaviour(c, newCount, i.netId).Send(NetworkDestination.Clients);
					}
				}
			}
		}
		
		private class SyncBuffBehaviour : INetMessage
		{
			private int index;
			private int count;
			private NetworkInstanceId bodyId;

			public SyncBuffBehaviour() { }
			public SyncBuffBehaviour(int index, int count, NetworkInstanceId bodyId)
			{
				this.index = index;
				this.count = count;
				this.bodyId = bodyId;
			}
			public void Serialize(NetworkWriter writer)
			{
				writer.Write(index);
				writer.Write(count);
				writer.Write(bodyId);
			}
			public void Deserialize(NetworkReader reader)
			{
				index = reader.ReadInt32();
				count = reader.ReadInt32();
				bodyId = reader.ReadNetworkId();
			}
			public void OnReceived()
			{
				// A host already applied the update inside the hook, so it skips the echoed
				// message.
				if (NetworkServer.active)
				{
					return;
				}

				var bodyGo = Util.FindNetworkObject(bodyId);
				if (bodyGo && bodyGo.TryGetComponent(out CharacterBody body))
				{
					UpdateBehaviour(body, behaviours[index], count);
				}
			}
		}
		
		/// <summary>
		/// The component type must derive from CharacterBody.ItemBehavior or the casts throw; for
		/// example, a count of 3 creates the component if needed and sets stack to 3, and a count
		/// of 0 destroys it.
		/// </summary>
		private static void UpdateBehaviour(CharacterBody body, BuffBehaviour buffBehaviour, int stack)
		{
			var cBehaviour = (CharacterBody.ItemBehavior)body.GetComponent(buffBehaviour.behaviour);
			if (stack > 0)
			{
				if (!cBehaviour)
				{
					cBehaviour = (CharacterBody.ItemBehavior)body.gameObject.AddComponent(buffBehaviour.behaviour);
					cBehaviour.body = body;
					cBehaviour.enabled = true;
				}

				cBehaviour.stack = stack;
			}
			else if (cBehaviour)
			{
				Object.Destroy(cBehaviour);
			}
		}
	}
}
