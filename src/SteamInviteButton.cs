/*
 * Forwards invite clicks to the Steam manager when one exists, but hides its own GameObject
 * whenever it is enabled.
 */
using UnityEngine;

public class SteamInviteButton : MonoBehaviour {

	void Update () {

	}

    public void OnInviteButtonClicked() {
        if(AchievementManager.SteamManager != null) {
            AchievementManager.SteamManager.OnSteamInviteClicked();
        }
    }

    void OnEnable() {
        gameObject.SetActive(false);
    }
}
