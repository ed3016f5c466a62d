/*
 * A lobby player for a saved game: instead of a new class it picks one of the saved characters.
 */
namespace UnityStandardAssets.Network
{
    public class LobbyPlayerFromSave : LobbyPlayer
    {
        // Index into PlayerManager.Players of the saved character this player takes.
        public int selectedIndex;
    }
}
