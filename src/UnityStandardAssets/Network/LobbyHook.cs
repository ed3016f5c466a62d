/*
 * An abstract base component whose one overridable method takes a network manager and two player
 * objects and does nothing by default.
 */
using UnityEngine;

using UnityEngine.Networking;




namespace UnityStandardAssets.Network

{
    public abstract class LobbyHook : MonoBehaviour

    {

        public virtual void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer)

        {
        }

    }
}
