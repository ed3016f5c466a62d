/*
 * Shows the room code players use to join this host; the code is also shared through the Steam lobby data.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
    public class LobbyWaitingText : MonoBehaviour
    {
        public static string roomCode = string.Empty;

        public Text codeText;

        private void Update()
        {
            if (codeText != null)
            {
                codeText.text = roomCode;
            }
        }
    }
}
