/*
 * Creates a matchmaking game named from the match-name field; the matchmaker answers through LobbyManager.OnMatchCreate.
 */
namespace UnityStandardAssets.Network
{
    public partial class LobbyMainMenu
    {
        public void OnClickCreateMatchmakingGame()
        {
            lobbyManager.StartMatchMaker();
            lobbyManager.isMatchmaking = true;
            lobbyManager.backDelegate = lobbyManager.StopHostClbk;
            lobbyManager.ChangeTo(null);
            lobbyManager.matchMaker.CreateMatch(matchNameInput.text, (uint)lobbyManager.maxPlayers, true, "", "", "", 0, 0, lobbyManager.OnMatchCreate);
        }
    }
}
