/*
 * Shows a message panel with either one button or two, rebinding the button listeners on every
 * call so callbacks from earlier messages never pile up. Each Display overload sets the texts,
 * clears old listeners, adds the caller's callback, then adds a listener that hides the panel,
 * turns on the matching buttons and raises the panel's canvas sort order by one. The one-button
 * form can also add cancelConnection, which resets the shared lobby manager singleton and sends it
 * back to its main menu panel.
 */
using UnityEngine;

using UnityEngine.UI;

using UnityEngine.Events;




namespace UnityStandardAssets.Network

{
    public class LobbyInfoPanel : MonoBehaviour

    {

        public Text infoText;

        public Text buttonText;

        public Button singleButton;

        public Button doubleButton1;

        public Button doubleButton2;

        public LobbyManager lobbyManager;



        public void Display(string info, string buttonInfo, UnityAction buttonClbk, bool showMainMenu=true)
        {
            Debug.Log("Showing message: " + info);
            infoText.text = info;

            buttonText.text = buttonInfo;

            // The same button serves every message, so without this clear, callbacks from earlier
            // messages would fire again on the next click.
            singleButton.onClick.RemoveAllListeners();

            if (buttonClbk != null)
            {
                singleButton.onClick.AddListener(buttonClbk);
            }

            //This function includes objects not connected to the server, so we need to separately include this line.
            singleButton.onClick.AddListener(() => { this.gameObject.SetActive(false); });

            //All info panels should have a cancel button to the main menu except the race complete panels.
            //This includes on Error cases so every error panel can exit, in case the localization text is missing, loading fails, etc.
            if (showMainMenu)
            {
                // UnityEvent listeners run in the order they were added, so this runs after the
                // caller's callback and after the panel is hidden.
                singleButton.onClick.AddListener(cancelConnection);
            }

            singleButton.gameObject.SetActive(true);

            doubleButton1.gameObject.SetActive(false);

            doubleButton2.gameObject.SetActive(false);



            this.gameObject.SetActive(true);

            //As a precatuion, always show this panel over all other UI
            this.GetComponent<Canvas>().overrideSorting = true;
            // This adds to the previous value rather than setting it, so the order grows by one on
            // every call and is not reset here.
            this.GetComponent<Canvas>().sortingOrder++;
            UIManager.HideLoadingPanel();
        }
        

        public void Display(string info, string button1Info, string button2Info, UnityAction button1Clbk, UnityAction button2Clbk)
        {
            infoText.text = info;

            // Each label is read from the button's child Text, and a button without one keeps
            // whatever label it had.
            Text tempText = doubleButton1.GetComponentInChildren<Text>();

            if (tempText)

            {

                tempText.text = button1Info;

            }

            tempText = doubleButton2.GetComponentInChildren<Text>();

            if (tempText)

            {

                tempText.text = button2Info;

            }

            // Both buttons are cleared before either gets a callback, so a null callback leaves
            // that button with only the hide listener.
            doubleButton1.onClick.RemoveAllListeners();

            doubleButton2.onClick.RemoveAllListeners();



            if (button1Clbk != null)

            {

                doubleButton1.onClick.AddListener(button1Clbk);

            }

            if (button2Clbk != null)
            {
                doubleButton2.onClick.AddListener(button2Clbk);
            }
            //These apply no matter what to close the info panel
            doubleButton1.onClick.AddListener(() => { this.gameObject.SetActive(false); });
            doubleButton2.onClick.AddListener(() => { this.gameObject.SetActive(false); });



            singleButton.gameObject.SetActive(false);

            doubleButton1.gameObject.SetActive(true);

            doubleButton2.gameObject.SetActive(true);



            this.gameObject.SetActive(true);

            //As a precatuion, always show this panel over all other UI
            this.GetComponent<Canvas>().overrideSorting = true;
            this.GetComponent<Canvas>().sortingOrder++;
        }


        //Make sure to stop configuring
        public void cancelConnection()
        {
            LobbyManager.s_Singleton.ResetLobbyManager();
            LobbyManager.s_Singleton.ChangeTo(LobbyManager.s_Singleton.mainMenuPanel);

            //We clicked cancel so as soon as the lobby is exited, go out to the lobby hub.
            if (AchievementManager.SteamManager)
            {
                AchievementManager.SteamManager.OnExitMHLobby();
            }

            //End the current match if we cancel.
            if (LobbyManager.s_Singleton.isMatchmaking && LobbyManager.s_Singleton.matchInfo != null)
            {
                LobbyManager.s_Singleton.StopMatchMaker();
            }
        }

    }
}
