/*
 * The online lobby's load panel: the save slots of the online runs. A used slot loads its run for the
 * host and opens the lobby, which then hosts; an empty slot loads nothing. Cancel goes back to the
 * lobby's main menu.
 */
using UnityStandardAssets.Network;

public class OnlineLoadGamePanel : LoadGamePanel {
    protected override string GameSaveDataName {
        get { return SaveManager.onlineGameSaveDataName; }
    }

    public override void OnLoadClick(int slotIndex) {
        if (slots[slotIndex].isUsed) {
            SaveManager.LoadOnlineGameData(slotIndex + 1);
            LobbyManager.s_Singleton.ChangeTo(LobbyManager.s_Singleton.lobbyPanel);
        }
    }

    public override void OnCancel() {
        LobbyManager.s_Singleton.ChangeTo(LobbyManager.s_Singleton.mainMenuPanel);
    }
}
