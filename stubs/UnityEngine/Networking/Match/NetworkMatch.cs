// Stand-in for UNET's matchmaker client (UnityEngine.Networking.Match), written for this build: see README. No matchmaking server can be reached: every request answers its callback with failure.
namespace UnityEngine.Networking.Match
{
	public class MatchInfo
	{
	}

	public class NetworkMatch : MonoBehaviour
	{
		public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

		public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
		{
			if (callback != null) callback(false, "No matchmaking server can be reached.", null);
		}
	}
}
