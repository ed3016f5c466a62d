// Stand-in for UNET's attributes and constants (Command, ClientRpc, SyncVar, MsgType, Channels, NetworkCRC), written for this build: see README.
using System;

namespace UnityEngine.Networking
{
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute { public int channel = Channels.DefaultReliable; }

	[AttributeUsage(AttributeTargets.Method)]
	public class ClientRpcAttribute : Attribute { public int channel = Channels.DefaultReliable; }

	[AttributeUsage(AttributeTargets.Field)]
	public class SyncVarAttribute : Attribute { public string hook; }

	public class MsgType
	{
		public const short ObjectDestroy = 1;
		public const short Rpc = 2;
		public const short ObjectSpawn = 3;
		public const short Owner = 4;
		public const short Command = 5;
		public const short LocalPlayerTransform = 6;
		public const short UpdateVars = 8;
		public const short SyncList = 9;
		public const short Ready = 35;
		public const short AddPlayer = 37;
		public const short Scene = 39;
		public const short LobbyReadyToBegin = 43;
	}

	public class Channels
	{
		public const int DefaultReliable = 0;
	}

	public class NetworkCRC
	{
		internal static readonly System.Collections.Generic.Dictionary<string, int> scripts = new System.Collections.Generic.Dictionary<string, int>();
		public static void RegisterBehaviour(string name, int channel) { scripts[name] = channel; }
	}
}
