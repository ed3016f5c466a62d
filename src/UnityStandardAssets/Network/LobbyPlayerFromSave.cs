/*
 * A lobby player for a saved game: instead of a new class it picks one of the saved characters.
 */
namespace UnityStandardAssets.Network
{
    public class LobbyPlayerFromSave : LobbyPlayer
    {
        // Index into PlayerManager.Players of the saved character this player takes.
        public int selectedIndex;

        // Each lobby player takes the saved character of its lobby slot; after the loading screen the game loads the proxy
        // scene, where the host hands its save on.
        public override void OnClientEnterLobby()
        {
            base.OnClientEnterLobby();
            selectedIndex = slot;
            GameManager.levelToLoad = "OnlineLoadProxy";
        }
    }
}
