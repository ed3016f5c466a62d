/*
 * The lobby's top bar (status, host and back button): shows or hides its contents.
 */
using UnityEngine;

namespace UnityStandardAssets.Network
{
    public class LobbyTopPanel : MonoBehaviour
    {
        public void ToggleVisibility(bool visible)
        {
            foreach (Transform child in transform)
            {
                child.gameObject.SetActive(visible);
            }
        }
    }
}
