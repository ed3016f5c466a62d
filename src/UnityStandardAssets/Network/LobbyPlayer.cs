/*
 * A player in the online lobby: the name and class chosen there and the party slot the class
 * select assigns. It enters the lobby player list when its client joins and leaves it when destroyed.
 * Its Ready button, which only the player of this machine can press, tells the server that its player is ready to begin; the
 * class and name chosen in the lobby's class select go to the server's lobby player as a command, and from there to every client.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
    public class LobbyPlayer : NetworkLobbyPlayer
    {
        public string playerName = "";
        public int playerClassIndex;
        public Button readyButton;

        public int CharacterSlot { get; set; }

        private static int kCmdCmdSetChoice;

        static LobbyPlayer()
        {
            kCmdCmdSetChoice = 1870526164;
            NetworkBehaviour.RegisterCommandDelegate(typeof(LobbyPlayer), kCmdCmdSetChoice, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetChoice));
            NetworkCRC.RegisterBehaviour("LobbyPlayer", 0);
        }

        public override void OnClientEnterLobby()
        {
            CharacterSlot = slot;
            if (readyButton != null)
            {
                readyButton.onClick.AddListener(SendReadyToBeginMessage);
                readyButton.interactable = isLocalPlayer;
            }
            if (string.IsNullOrEmpty(playerName))
            {
                playerName = "Player " + (slot + 1);
            }
            if (LobbyPlayerList._instance != null)
            {
                LobbyPlayerList._instance.AddPlayer(this);
            }
        }

        [Command]
        public void CmdSetChoice(int classIndex, string name)
        {
            playerClassIndex = classIndex;
            playerName = name;
            SetDirtyBit(1u);
            ShowChoice();
        }

        // The class select column of this player shows its choice.
        private void ShowChoice()
        {
            foreach (LobbyClassSelector column in FindObjectsOfType<LobbyClassSelector>())
            {
                if (column.lobbyPlayer == this)
                {
                    column.RefreshUI();
                }
            }
        }

        public override bool OnSerialize(NetworkWriter writer, bool forceAll)
        {
            base.OnSerialize(writer, forceAll);
            writer.WritePackedUInt32((uint)playerClassIndex);
            writer.Write(playerName);
            return true;
        }

        public override void OnDeserialize(NetworkReader reader, bool initialState)
        {
            base.OnDeserialize(reader, initialState);
            playerClassIndex = (int)reader.ReadPackedUInt32();
            playerName = reader.ReadString();
            ShowChoice();
        }

        protected static void InvokeCmdCmdSetChoice(NetworkBehaviour obj, NetworkReader reader)
        {
            if (Unity.NetworkCalls.CheckOnServer("Command CmdSetChoice called on client.")) ((LobbyPlayer)obj).CmdSetChoice((int)reader.ReadPackedUInt32(), reader.ReadString());
        }

        public void CallCmdSetChoice(int classIndex, string name)
        {
            if (!Unity.NetworkCalls.CheckOnClient("Command function CmdSetChoice called on server.")) return;
            if (isServer) { CmdSetChoice(classIndex, name); return; }
            NetworkWriter writer = Unity.NetworkCalls.CreateWriter(this, MsgType.Command, kCmdCmdSetChoice);
            writer.WritePackedUInt32((uint)classIndex);
            writer.Write(name);
            SendCommandInternal(writer, 0, "CmdSetChoice");
        }

        private void OnDestroy()
        {
            if (LobbyPlayerList._instance != null)
            {
                LobbyPlayerList._instance.RemovePlayer(this);
            }
        }
    }
}
