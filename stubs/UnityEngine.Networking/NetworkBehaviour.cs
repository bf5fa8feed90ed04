// Stand-in for the Unity engine's networking layer (UNET), not the engine itself: NetworkBehaviour and the
// attributes that mark synced fields and remote calls. A behaviour's network state (isClient, netId, ...) is
// that of the NetworkIdentity on its GameObject, which the host or a test sets (no client scene spawns here).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);

		class Invoker
		{
			public Type invokeClass;
			public CmdDelegate invokeFunction;
		}

		static Dictionary<int, Invoker> s_CmdHandlerDelegates = new Dictionary<int, Invoker>();

		uint m_SyncVarDirtyBits;

		NetworkIdentity identity { get { return GetComponent<NetworkIdentity>(); } }

		public bool isClient { get { NetworkIdentity id = identity; return id != null && id.isClient; } }
		public bool isLocalPlayer { get { NetworkIdentity id = identity; return id != null && id.isLocalPlayer; } }
		public bool hasAuthority { get { NetworkIdentity id = identity; return id != null && id.hasAuthority; } }
		public NetworkInstanceId netId { get { NetworkIdentity id = identity; return id == null ? NetworkInstanceId.Zero : id.netId; } }
		public NetworkConnection connectionToServer { get { NetworkIdentity id = identity; return id == null ? null : id.connectionToServer; } }

		protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }

		public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }

		public void ClearAllDirtyBits() { m_SyncVarDirtyBits = 0; }

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (!EqualityComparer<T>.Default.Equals(value, fieldValue))
			{
				SetDirtyBit(dirtyBit);
				fieldValue = value;
			}
		}

		// No server runs here, so a call for the clients goes nowhere (the generated callers only get here on a server).
		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
		}

		// A command goes to the server over this object's connection: NetworkClient.sent records it as a MsgType.Command
		// message whose bytes are what the writer holds after the message's header (its size and type, 4 bytes).
		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			NetworkConnection connection = connectionToServer;
			if (connection == null || !connection.isConnected)
			{
				Debug.LogError("Send command attempted with no client running [client=" + connection + "].");
				return;
			}
			NetworkClient.sent.Add(new NetworkClient.SentMessage(MsgType.Command, writer.ToArray()[4..]));
		}

		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			s_CmdHandlerDelegates[cmdHash] = new Invoker { invokeClass = invokeClass, invokeFunction = func };
		}

		protected static void RegisterSyncListDelegate(Type invokeClass, int cmdHash, CmdDelegate func)
		{
			s_CmdHandlerDelegates[cmdHash] = new Invoker { invokeClass = invokeClass, invokeFunction = func };
		}

		// A behaviour with no synced fields writes an empty dirty mask on updates.
		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState)
				writer.WritePackedUInt32(0);
			return false;
		}

		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState)
				reader.ReadPackedUInt32();
		}

		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnNetworkDestroy() { }

		// What the engine's client scene does with an object message that the client received: see NetworkClient.
		internal static bool HandleObjectMessage(short msgType, NetworkReader reader)
		{
			int cmdHash = 0;
			if (msgType == MsgType.Rpc)
				cmdHash = (int)reader.ReadPackedUInt32();
			NetworkInstanceId netId = reader.ReadNetworkId();
			if (msgType == MsgType.SyncList)
				cmdHash = (int)reader.ReadPackedUInt32();

			NetworkIdentity target = null;
			foreach (NetworkIdentity id in FindObjectsOfType<NetworkIdentity>())
				if (id.netId == netId)
					target = id;
			if (target == null)
			{
				Debug.LogWarning("Did not find target for message " + msgType + " for netId " + netId);
				return false;
			}

			NetworkBehaviour[] behaviours = target.GetComponents<NetworkBehaviour>();
			if (msgType == MsgType.UpdateVars)
			{
				foreach (NetworkBehaviour behaviour in behaviours)
					behaviour.OnDeserialize(reader, false);
				return true;
			}

			Invoker invoker;
			if (!s_CmdHandlerDelegates.TryGetValue(cmdHash, out invoker))
			{
				Debug.LogError("Found no receiver for incoming message " + msgType + " hash " + cmdHash);
				return false;
			}
			foreach (NetworkBehaviour behaviour in behaviours)
			{
				if (invoker.invokeClass.IsInstanceOfType(behaviour))
				{
					invoker.invokeFunction(behaviour, reader);
					return true;
				}
			}
			Debug.LogError("Found no behaviour for incoming message " + msgType + " hash " + cmdHash + " on " + target.name);
			return false;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute
	{
		public int channel;
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute
	{
		public int channel;
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class NetworkSettingsAttribute : Attribute
	{
		public int channel;
		public float sendInterval = 0.1f;
	}
}
