// Stand-in for Steamworks.NET (Steamworks namespace), written for this build: see README.
// It plays a running Steam client with one signed-in local user. Achievements, stats and lobbies are kept in memory;
// an achievement newly stored prints one line, as the client's pop-up shows it;
// results (lobby creation and entry) are queued and delivered by SteamAPI.RunCallbacks (the next one; a lobby's entry a second
// later, the round trip to Steam's servers). Nothing is sent, so another game on this machine sees none of these lobbies.
using System;
using System.Collections.Generic;
using System.Text;

namespace Steamworks
{
	public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum EChatRoomEnterResponse { k_EChatRoomEnterResponseSuccess = 1, k_EChatRoomEnterResponseDoesntExist = 2 }
	public enum ELobbyType { k_ELobbyTypePrivate = 0, k_ELobbyTypeFriendsOnly = 1 }
	[Flags] public enum EFriendFlags { }

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static readonly AppId_t Invalid = new AppId_t(0);
		public static bool operator ==(AppId_t a, AppId_t b) { return a.m_AppId == b.m_AppId; }
		public static bool operator !=(AppId_t a, AppId_t b) { return a.m_AppId != b.m_AppId; }
		public override bool Equals(object o) { return o is AppId_t a && a == this; }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
	}

	public struct CSteamID
	{
		public ulong m_SteamID;
		public CSteamID(ulong id) { m_SteamID = id; }
		public static readonly CSteamID Nil = new CSteamID(0);
		public static bool operator ==(CSteamID a, CSteamID b) { return a.m_SteamID == b.m_SteamID; }
		public static bool operator !=(CSteamID a, CSteamID b) { return a.m_SteamID != b.m_SteamID; }
		public override bool Equals(object o) { return o is CSteamID c && c == this; }
		public override int GetHashCode() { return m_SteamID.GetHashCode(); }
		public override string ToString() { return m_SteamID.ToString(); }
	}

	public struct SteamAPICall_t { public ulong m_SteamAPICall; public SteamAPICall_t(ulong v) { m_SteamAPICall = v; } }

	public struct LobbyCreated_t { public EResult m_eResult; public ulong m_ulSteamIDLobby; }
	public struct LobbyEnter_t { public ulong m_ulSteamIDLobby; public uint m_EChatRoomEnterResponse; }
	public struct GameLobbyJoinRequested_t { public CSteamID m_steamIDLobby; public CSteamID m_steamIDFriend; }
	public struct FriendGameInfo_t { public ulong m_gameID; }

	public static class Packsize { public static bool Test() { return true; } }
	public static class DllCheck { public static bool Test() { return true; } }

	public static class SteamAPI
	{
		internal static bool initialized;
		internal static readonly List<Action> queue = new List<Action>();

		// A restart through Steam is needed only for a real app id when the game was not started by the client.
		public static bool RestartAppIfNecessary(AppId_t unOwnAppID) { return unOwnAppID != AppId_t.Invalid && !initialized; }
		// Callbacks registered before a shutdown went with that session.
		internal static int session;
		public static bool Init() { initialized = true; return true; }
		public static void Shutdown() { initialized = false; queue.Clear(); session++; }

		public static void RunCallbacks()
		{
			List<Action> due = new List<Action>(queue);
			queue.Clear();
			foreach (Action a in due) a();
		}

		internal static void Check() { if (!initialized) throw new InvalidOperationException("Steamworks is not initialized."); }
		// A result that waits on Steam's servers (a lobby entered or refused) comes a second (60 frames) later.
		internal static void Post<T>(T data, SteamAPICall_t call, int frames = 0)
		{
			Action dispatch = () => { Callback<T>.Dispatch(data); CallResult<T>.Dispatch(data, call); };
			int due = UnityEngine.Time.frameCount + frames;
			Action item = null;
			item = () => { if (UnityEngine.Time.frameCount < due) queue.Add(item); else dispatch(); };
			queue.Add(item);
		}
	}

	public static class SteamClient
	{
		internal static SteamAPIWarningMessageHook_t hook;
		public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t function) { SteamAPI.Check(); hook = function; }
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);
		static readonly List<Callback<T>> live = new List<Callback<T>>();
		readonly DispatchDelegate func;
		readonly int session = SteamAPI.session;
		Callback(DispatchDelegate f) { func = f; }
		public static Callback<T> Create(DispatchDelegate func) { Callback<T> c = new Callback<T>(func); live.Add(c); return c; }
		internal static void Dispatch(T data)
		{
			live.RemoveAll(c => c.session != SteamAPI.session);
			foreach (Callback<T> c in live.ToArray()) c.func(data);
		}
	}

	public class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);
		static readonly List<CallResult<T>> live = new List<CallResult<T>>();
		readonly APIDispatchDelegate func;
		ulong handle;
		CallResult(APIDispatchDelegate f) { func = f; }
		public static CallResult<T> Create(APIDispatchDelegate func = null) { CallResult<T> c = new CallResult<T>(func); live.Add(c); return c; }
		public void Set(SteamAPICall_t hAPICall) { handle = hAPICall.m_SteamAPICall; }
		internal static void Dispatch(T data, SteamAPICall_t call)
		{
			foreach (CallResult<T> c in live.ToArray())
				if (c.handle != 0 && c.handle == call.m_SteamAPICall) { c.handle = 0; if (c.func != null) c.func(data, false); }
		}
	}

	public static class SteamUser
	{
		internal static readonly CSteamID local = new CSteamID(76561197960265729UL);
		public static CSteamID GetSteamID() { SteamAPI.Check(); return local; }
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlay(string pchDialog) { SteamAPI.Check(); }
		public static void ActivateGameOverlayInviteDialog(CSteamID steamIDLobby) { SteamAPI.Check(); }
		public static string GetFriendPersonaName(CSteamID steamIDFriend) { SteamAPI.Check(); return steamIDFriend == SteamUser.local ? Environment.UserName : string.Empty; }
		public static int GetFriendCount(EFriendFlags iFriendFlags) { SteamAPI.Check(); return 0; }
		public static CSteamID GetFriendByIndex(int iFriend, EFriendFlags iFriendFlags) { SteamAPI.Check(); return CSteamID.Nil; }
		public static bool GetFriendGamePlayed(CSteamID steamIDFriend, out FriendGameInfo_t pFriendGameInfo) { SteamAPI.Check(); pFriendGameInfo = default(FriendGameInfo_t); return false; }
	}

	public static class SteamMatchmaking
	{
		static readonly Dictionary<ulong, Dictionary<string, string>> lobbies = new Dictionary<ulong, Dictionary<string, string>>();
		static ulong nextLobby = 109775240917254144UL, nextCall = 1;

		public static SteamAPICall_t CreateLobby(ELobbyType eLobbyType, int cMaxMembers)
		{
			SteamAPI.Check();
			ulong id = nextLobby++;
			lobbies[id] = new Dictionary<string, string>();
			SteamAPICall_t call = new SteamAPICall_t(nextCall++);
			SteamAPI.Post(new LobbyCreated_t { m_eResult = EResult.k_EResultOK, m_ulSteamIDLobby = id }, call);
			SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = id, m_EChatRoomEnterResponse = (uint)EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess }, call);
			return call;
		}

		public static SteamAPICall_t JoinLobby(CSteamID steamIDLobby)
		{
			SteamAPI.Check();
			SteamAPICall_t call = new SteamAPICall_t(nextCall++);
			EChatRoomEnterResponse r = lobbies.ContainsKey(steamIDLobby.m_SteamID) ? EChatRoomEnterResponse.k_EChatRoomEnterResponseSuccess : EChatRoomEnterResponse.k_EChatRoomEnterResponseDoesntExist;
			SteamAPI.Post(new LobbyEnter_t { m_ulSteamIDLobby = steamIDLobby.m_SteamID, m_EChatRoomEnterResponse = (uint)r }, call, 60);
			return call;
		}

		public static void LeaveLobby(CSteamID steamIDLobby) { SteamAPI.Check(); lobbies.Remove(steamIDLobby.m_SteamID); }

		public static bool SetLobbyData(CSteamID steamIDLobby, string pchKey, string pchValue)
		{
			SteamAPI.Check();
			Dictionary<string, string> data;
			if (!lobbies.TryGetValue(steamIDLobby.m_SteamID, out data)) return false;
			data[pchKey] = pchValue;
			return true;
		}

		public static string GetLobbyData(CSteamID steamIDLobby, string pchKey)
		{
			SteamAPI.Check();
			Dictionary<string, string> data;
			string v;
			return lobbies.TryGetValue(steamIDLobby.m_SteamID, out data) && data.TryGetValue(pchKey, out v) ? v : string.Empty;
		}
	}

	public static class SteamUserStats
	{
		static readonly HashSet<string> achieved = new HashSet<string>(), stored = new HashSet<string>();
		public static bool GetAchievement(string pchName, out bool pbAchieved) { SteamAPI.Check(); pbAchieved = achieved.Contains(pchName); return true; }
		public static bool SetAchievement(string pchName) { SteamAPI.Check(); achieved.Add(pchName); return true; }
		// Storing sends the achievements set since the last store; the client's pop-up shows each one newly unlocked, once.
		public static bool StoreStats()
		{
			SteamAPI.Check();
			foreach (string name in achieved)
				if (stored.Add(name)) Console.Out.WriteLine("[Steam] Achievement unlocked: " + name);
			return true;
		}
	}
}
