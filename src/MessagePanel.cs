/*
 * Shows queued messages one at a time as a panel with either a single OK button or two choice
 * buttons, and reports the result to the sender by SendMessage. AddToQueue stores the message and
 * posts a Message event that waits for a finish signal, plus a camera tracking event; ShowWindow
 * later dequeues one entry and sets up the buttons and per-player cursors. Player selections
 * arrive through OnSelectionMade, which for team choices waits for every player before acting.
 * Closing runs the callback, clears isDisplaying and tells EventManager the message finished, so
 * the next entry can be shown through CheckQueue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class MessagePanel : BasePanel{
	public Text title;
	public Text description;
	public Image choiceBg;
	private RectTransform rect;

    /// <summary>
    /// isDisplaying keeps ShowWindow from replacing a message that is still open; isTeamChoice
    /// holds the current message's hasChoices flag.
    /// </summary>
    private bool isDisplaying, isTeamChoice;

    private GameObject listener;
    public string callBackFunction;

    public Queue<MessageData> messageQueue = new Queue<MessageData>();

    /// <summary>
    /// Input is ignored until startUpTimer, which only grows in UpdateInput and is never reset,
    /// reaches 3 seconds.
    /// </summary>
    private float startUpDelay = 3f;
    private float startUpTimer;

    public void Initialize(Transform parent) {
        rect = GetComponent<RectTransform>();

        // Moves this object under the given transform while keeping local layout; the panel is
        // then centred horizontally.
        transform.SetParent(parent, false);
        rect.anchoredPosition = new Vector2(0, rect.anchoredPosition.y);

		InitializeCursors ();
    }

    public class MessageData {
        public GameObject sender;
        /// <summary>
        /// Set only by the second constructor, which leaves sender null, so messages built that way
        /// trigger no callbacks.
        /// </summary>
        public NetworkViewID senderViewID;

        public bool hasChoices;
        public int dominantPlayer;

        public string titleText;
        public string descText;

        public string choice1Name;
        public string choice2Name;

        public string callBackFunction;

        public MessageData(GameObject sender, string titleText, string descText, string _callBackFunction, bool isTeamChoice, int dominantPlayer, string choice1Name, string choice2Name) {
            this.sender = sender;

            this.titleText = titleText;
            this.descText = descText;
            this.dominantPlayer = dominantPlayer;
            hasChoices = isTeamChoice;

            this.choice1Name = choice1Name;
            this.choice2Name = choice2Name;

            this.callBackFunction = _callBackFunction;
        }

        public MessageData(NetworkViewID viewID, string titleText, string descText, string _callBackFunction, bool isTeamChoice, int dominantPlayer, string choice1Name, string choice2Name) {
            this.senderViewID = viewID;

            this.titleText = titleText;
            this.descText = descText;
            this.dominantPlayer = dominantPlayer;
            hasChoices = isTeamChoice;

            this.choice1Name = choice1Name;
            this.choice2Name = choice2Name;

            this.callBackFunction = _callBackFunction;
        }
    }

    public void AddToQueue(GameObject sender, string titleText, string descText, string callBackFunction = "", bool isTeamChoice = false, int dominantPlayer = 0, string choice1Name = "Yes", string choice2Name = "No") {
        EventData eventData = new EventData(EventDataType.Message, EventEndTrigger.WaitForFinishEvent);
        // The refID joins the sender's text form and the title, e.g. "Message - Door
        // (UnityEngine.GameObject) - Locked".
        eventData.refID = "Message - " + sender + " - " + titleText;
        eventData.eventDataType = EventDataType.Message;
        
        messageQueue.Enqueue(new MessageData(sender, titleText, descText, callBackFunction, isTeamChoice, dominantPlayer, choice1Name, choice2Name));
        EventManager.AddEvent(eventData, -1);

        EventManager.AddEvent(new EventData(EventDataType.Camera, CameraMode.Tracking), -1);
    }

    public override void ShowWindow() {
        // One entry per player slot, where -1 means that player has not chosen yet; it is reset on
        // every call, even when no message gets shown.
        playerSelectedActions = new List<int>() { -1, -1, -1, -1 };
        foreach (AnimatedButton button in animatedButtons)
            button.OnReset();

        if (!isDisplaying && messageQueue.Count > 0) {
            // Limits all players to menu input while the message is up.
            PlayerManager.SetGlobalInputAccess(InputAccess.OnlyMenu);

            isDisplaying = true;
            MessageData mData = messageQueue.Dequeue();

            title.text = mData.titleText;
            description.text = mData.descText;
            listener = mData.sender;
            isTeamChoice = mData.hasChoices;
            callBackFunction = mData.callBackFunction;

            // Choice screen
            if (mData.hasChoices) {
                // A non-zero dominantPlayer enables multi-select here; with dominantPlayer 0 the
                // else branch below runs.
                enableMultiSelect = mData.dominantPlayer != 0;

                // Button 0 is the OK button and buttons 1 and 2 are the two choices; the first
                // choice starts highlighted.
                animatedButtons[0].gameObject.SetActive(false);

                animatedButtons[1].gameObject.SetActive(true);
                animatedButtons[2].gameObject.SetActive(true);

                animatedButtons[1].OnHighlight(1, true);
                choiceBg.enabled = true;

                if (enableMultiSelect) {
                    Debug.Log("Multi");
                    for (int i = 0; i < playerButtonIndex.Length; i++) {
                        playerButtonIndex[i] = 1;
                    }

                    // Set the cursors to the second button's position
                    foreach (PlayerData player in PlayerManager.Players) {
                        // playerNumber is 1-based, so player 1 uses cursor and selection index 0.
                        int playerIndex = player.playerNumber - 1;

                        playerCursors[playerIndex].gameObject.SetActive(true);
                        playerCursors[playerIndex].rectTransform.position = new Vector2(playerCursors[playerIndex].rectTransform.position.x, animatedButtons[1].transform.position.y);
                    }
                } else {
                    Debug.Log("Not multi");
                    // Only dominant player cursor shows up
                    for (int i = 0; i < playerButtonIndex.Length; i++) {
                        if (i + 1 == mData.dominantPlayer || mData.dominantPlayer == 0) {
                            playerButtonIndex[i] = 1;
                            playerCursors[i].gameObject.SetActive(true);
                            playerCursors[i].rectTransform.position = new Vector2(playerCursors[i].rectTransform.position.x, animatedButtons[1].transform.position.y);
                        } else {
                            playerButtonIndex[i] = -1;
                            playerCursors[i].gameObject.SetActive(false);
                        }
                    }
                }
            } 
            // OK screen
            else {
                enableMultiSelect = mData.dominantPlayer != 0;

                animatedButtons[0].gameObject.SetActive(true);

                animatedButtons[1].gameObject.SetActive(false);
                animatedButtons[2].gameObject.SetActive(false);

                choiceBg.enabled = false;

                // Picks who may press OK: with dominantPlayer 2 only index 1 gets button 0 and the
                // rest get -1, while with 0 every index gets button 0. Cursors stay hidden on this
                // screen.
                for (int i = 0; i < playerButtonIndex.Length; i++) {
                    playerCursors[i].gameObject.SetActive(false);
                    if (i + 1 == mData.dominantPlayer || mData.dominantPlayer == 0) {
                        playerButtonIndex[i] = 0;
                        playerCursors[i].rectTransform.position = new Vector2(playerCursors[i].rectTransform.position.x, animatedButtons[1].transform.position.y);
                    } else {
                        playerButtonIndex[i] = -1;
                    }
                }
            }

            panelObject.SetActive(true);

            // Labels are set after the panel is activated; an empty name leaves the button's
            // existing label.
            if (!string.IsNullOrEmpty(mData.choice1Name) && animatedButtons[1].IsActive()) 
                animatedButtons[1].GetComponentInChildren<Text>().text = mData.choice1Name;
            if (!string.IsNullOrEmpty(mData.choice2Name) && animatedButtons[2].IsActive()) 
                animatedButtons[2].GetComponentInChildren<Text>().text = mData.choice2Name;
        }
    }

    public void CloseWindow() {
        panelObject.SetActive(false);
    }

    public void CloseButtonClicked() {
        // A blank callback name sends nothing; Trim makes a name of only spaces count as blank.
        if(callBackFunction.Trim() != string.Empty)
            CallbackToListener(callBackFunction);

        isDisplaying = false;
        EventManager.OnMessageFinished();
        UIManager.CloseMessagePanel();
    }

    public void YesButtonClicked() {
        // Sends the message's callback name if set, otherwise a plain "YesButtonClicked" message;
        // CloseButtonClicked then runs the close steps.
        if (callBackFunction.Trim() != string.Empty)
            CallbackToListener(callBackFunction);
        else
            CallbackToListener("YesButtonClicked");
        callBackFunction = string.Empty;
        CloseButtonClicked();
    }

    public void NoButtonClicked() {
        CallbackToListener("NoButtonClicked");
        callBackFunction = string.Empty;
        CloseButtonClicked();
    }

    void CallbackToListener(string functionName) {
        // Skipped when there is no sender or it was destroyed; DontRequireReceiver lets the sender
        // lack the method without an error.
        if(listener)
            listener.SendMessage(functionName, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Returns true when a message was waiting; ShowWindow still does nothing if one is already
    /// displayed.
    /// </summary>
    public bool CheckQueue() {
        if (messageQueue.Count > 0) {
            ShowWindow();
            return true;
        } else {
            return false;
        }
    }

    public override void UpdateInput(int playerNumber, Rewired.Player player) {
        startUpTimer += Time.deltaTime;

        if (startUpTimer < startUpDelay)
            return;

        base.UpdateInput(playerNumber, player);
    }

	public override void OnSelectionMade(int playerNumber, int buttonNumber){
        Debug.Log("Selection made");
		UIManager.PlayConfirmSound ();

        playerSelectedActions[playerNumber - 1] = buttonNumber;

        // If its a team selection, require all players of the game to finish the selection
        if (isTeamChoice) {
            foreach (PlayerData player in PlayerManager.Players) {
                if (playerSelectedActions[player.playerNumber - 1] < 0)
                    return;
            }
        }

        switch (buttonNumber) {
        case 0:
            CloseButtonClicked();
            break;
        case 1:
            YesButtonClicked();
            break;
        case 2:
            NoButtonClicked();
            break;
        default:
            break;
        }
    }
}
