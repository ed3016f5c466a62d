/*
 * Runs a conversation box in which one player or the whole party votes on a reply. Either
 * ShowWindow overload fills the title, portraits, body text and response list, then an animator
 * trigger opens the box or swaps the portrait, and the animator callbacks start ShowTextSlowly,
 * which wraps and types out the text and finally calls ShowButtonsAndCursors. Selections go
 * through OnSelectionMade, which applies them directly offline or sends them as remote calls that
 * come back through static handlers checked against the current dialogue and node ids.
 * OnSelectionMadeInternal records each vote in playerSelectedActions and, once every voter has
 * chosen, picks the winner and advances or closes the dialogue. Shared flags such as init,
 * settingUp, AnimatingText, startUpTimer and blockAllInput gate input between these steps.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using Rewired;

public class DialoguePanel : BasePanel {

	/// <summary>
	/// Width in characters at which ShowTextSlowly breaks a line; tags counted in a word are
	/// allowed on top of it.
	/// </summary>
	private const int LINE_CHAR_MAX = 80;
	/// <summary>
	/// Narrower line width used when the current language code is "ru".
	/// </summary>
	private const int LINE_CHAR_MAX_RUSSIAN = 60;

	public Text titleText;
	public Text descText;
	public Image portrait;
	public Image newPortrait;
	public Image playerPortrait;
	public Image playerNewPortrait;
	public Image centerPortrait;
	public Image centerIngredientBackground;
	public Image centerIngredientImage;
	public Animator dialogueAnimator;
	List<Sprite> portraits;
	public Image choiceBackground;
	public List<GameObject> buttons = new List<GameObject>();
	public List<Text> buttonTexts = new List<Text> ();
	public GameObject buttonPrefab;
	public GameObject nextButton;
	public GameObject endButton;
	public Sprite blankSprite;
	/// <summary>
	/// Character that every "&lt;br&gt;" in dialogue text becomes in ReplacePlaceholders.
	/// </summary>
	private char lineReturn = '\n';

	/// <summary>
	/// One icon per player slot, indexed by player number minus one; each team voter's icon starts
	/// faint and turns to the player's full color once that player votes.
	/// </summary>
	public Image[] playerConfirmIcons = new Image[4];

	private Color32 normalTextColor = new Color32 (78, 61, 45, 255);
	private Color32 goddessTextColor = Color.white;

	/// <summary>
	/// True before a window is set up and again after CloseWindow; IsInTransition reports it, so
	/// input waits until ShowWindow finishes.
	/// </summary>
	private bool settingUp = true;
	/// <summary>
	/// Seconds ShowTextSlowly waits before each visible character; tag characters are skipped
	/// without a wait.
	/// </summary>
	public float timePerLetter = 0.025f;
	/// <summary>
	/// Responses in button order: a vote for button n counts toward responseList[n - 1], so only
	/// button numbers 1 to Count can be tallied.
	/// </summary>
	List<NewDialogueResponse> responseList = new List<NewDialogueResponse>();
	/// <summary>
	/// Body text after localization and placeholder replacement, handed to ShowTextSlowly; for a
	/// legacy dialogue it also serves as the node id sent with network votes.
	/// </summary>
	string descString;
	/// <summary>
	/// Set only by the legacy ShowWindow and cleared by the graph one; when present it changes the
	/// dialogue and node ids and the way a finished vote leaves the node.
	/// </summary>
	DialogueManager dManager;
	DialogueNode node;

	public GameObject dialogueBG;
	public GameObject narrationBG;
	public GameObject goddessBG;

	/// <summary>
	/// Seconds after the window is shown before UpdateInput or the mouse handlers accept anything.
	/// </summary>
	private const float MIN_STARTUP_DELAY = 0.5f;

	/// <summary>
	/// Mood of the last legacy line; a different mood on the next line plays the portrait change
	/// animation.
	/// </summary>
	string mood;
	bool isTeamChoice = false;
	/// <summary>
	/// False until the open animation has been triggered once, and again after CloseWindow; while
	/// true, a new NPC portrait goes to newPortrait for a transition instead of straight into
	/// portrait.
	/// </summary>
	bool init;
	string path;
	/// <summary>
	/// True while ShowTextSlowly is typing; clearing it from a confirm press or a click ends the
	/// typing and shows the full text.
	/// </summary>
	bool AnimatingText = false;
	/// <summary>
	/// Grows in UpdateInput and is compared with startUpDelay there and in CheckMouseInputValid;
	/// both ShowWindow overloads and CloseWindow reset it.
	/// </summary>
	float startUpTimer = 0.0f;
	float startUpDelay = MIN_STARTUP_DELAY;
	/// <summary>
	/// Button index last sent for the local player, so a cursor update goes out only when the index
	/// changes.
	/// </summary>
	int lastSyncedLocalButtonIndex = -1;


	/// <summary>
	/// Registers the three network handlers; they are static and reach the panel through UIManager,
	/// so a message goes to whichever dialogue panel UIManager holds.
	/// </summary>
	void Start () {
		RemoteCall.RegisterHandler<string, string, int, int>(RemoteCall.Key.DialoguePanelSelectionMade, SelectionMadeFromNetwork);
		RemoteCall.RegisterHandler<string, string, int>(RemoteCall.Key.DialoguePanelSelectionCleared, SelectionClearedFromNetwork);
		RemoteCall.RegisterHandler<string, string, int, int>(RemoteCall.Key.DialoguePanelCursorChanged, CursorChangedFromNetwork);
		suppressInputPropagation = true;
	}

	/// <summary>
	/// Team choices fall back to every player when no one is alive; otherwise the single voter is
	/// the player in slot dominantPlayer - 1, so dominantPlayer is a 1-based number. The list is
	/// rebuilt on each read.
	/// </summary>
	List<PlayerData> VotingPlayers {
		get {
			if (isTeamChoice) {
				// The team gets together and collectively decides.
				List<PlayerData> players = PlayerManager.LivePlayers;
				if (players.Count == 0) {
					players = PlayerManager.Players;
				}
				return players;
			} else {
				// The dominant player gets to decide for their self and per-player questions don't happen when there are more than one player.
				return new List<PlayerData>() { PlayerManager.GetPlayerInSlot(dominantPlayer - 1) };
			}

		}
	}

	/// <summary>
	/// Shows a dialogue-graph node: fills title, text, portraits and response labels, resets votes
	/// and cursors, then either opens the box or plays or skips the portrait change, each of which
	/// leads to ShowTextSlowly.
	/// </summary>
	public void ShowWindow(NewDialogueNode node, NewDialogueGraphInfo graph) {
		dManager = null;
		isTeamChoice = NewDialogueManager.instance.graphInfo.isTeamChoice;

		// Lets the box take mouse clicks again; OnDialogueCloseFinished turns this off.
		GetComponent<CanvasGroup> ().blocksRaycasts = true;

		// Clears the block left by the previous node's finished vote, so the new node takes
		// selections.
		this.blockAllInput = false;
		startUpTimer = 0.0f;

		this.dominantPlayer = NewDialogueManager.instance.pData.playerNumber;

		// VotingPlayers is read here, after isTeamChoice and dominantPlayer are set above; each
		// voter's icon starts at 40 percent alpha of the player color.
		for (var j = 0; j < playerConfirmIcons.Length; j++) {
			var pd = PlayerManager.GetPlayerInSlot (j);
			if (isTeamChoice && VotingPlayers.Contains (pd)) {
				Color c = pd.color;
				c.a = 0.4f;

				playerConfirmIcons [j].color = c;
				playerConfirmIcons [j].enabled = true;
			} else {
				playerConfirmIcons [j].enabled = false;
			}
		}

		// Response buttons stay hidden until ShowButtonsAndCursors runs at the end of the text
		// reveal.
		foreach (GameObject obj in buttons) {
			obj.SetActive (false);
		}

		endButton.SetActive(false);
		endButton.GetComponent<Image>().color = Color.white;

		// A goddess node uses the goddess background even when it is also marked as narration;
		// narration nodes hide the title.
		goddessBG.SetActive (node.isGoddess);
		narrationBG.SetActive (!node.isGoddess && node.isNarration);
		dialogueBG.SetActive (!node.isGoddess && !node.isNarration);
		titleText.gameObject.SetActive (!node.isNarration);

		descText.color = node.isGoddess ? goddessTextColor : normalTextColor;

		// Cursors stay hidden until ShowButtonsAndCursors places them.
		InitializeCursors ();
		foreach (var cursor in playerCursors) {
			cursor.enabled = false;
		}

		// With more than one player, several players may mark the same button at once.
		if (PlayerManager.PlayerCount > 1) {
			foreach (var ab in animatedButtons) {
				ab.allowMultipleSelection = true;
                ab.OnReset();
			}
		} else {
			foreach (var ab in animatedButtons) {
				ab.allowMultipleSelection = false;
                ab.OnReset();
			}
		}

		// Stops a reveal still running from the previous node, so its text stops typing into
		// descText.
		StopCoroutine ("ShowTextSlowly");
		// One entry per player slot; -1 means no vote yet, otherwise the chosen button number.
		playerSelectedActions = new List<int>() { -1, -1, -1, -1 };

		NewDialogueNode displayNode = node;

		// A node flagged useRootTitle takes its title key and fallback text from the graph's root
		// node instead of its own.
		if (node.newDialogueInfo.useRootTitle) {
			displayNode = graph.nodes.Find (n => n.isRoot);
		}
		if (NewDialogueManager.CurrentSelector && NewDialogueManager.CurrentSelector.OverrideNPCTitle) {
			titleText.text = NewDialogueManager.CurrentSelector.NPCTitleOverride;
		} else {
			// The key joins graph name and node id, e.g. graph "Inn" and node "5" give
			// "DialogueNodes/DialogueGraph_Inn_5_title"; an empty lookup falls back to the
			// authored title.
			titleText.text = ScriptLocalization.Get ("DialogueNodes/DialogueGraph_" + graph.name + "_" + displayNode.newDialogueInfo.ID + "_title");
			if (string.IsNullOrEmpty (titleText.text)) {
				titleText.text = displayNode.newDialogueInfo.title;
			}
		}
		// Runs after the title text is set, so %npcname in the title resolves to the raw title; a
		// failing lookup is logged and leaves the text as it was.
		try {
			titleText.text = ReplacePlaceholders (displayNode, titleText.text);
		} catch (System.Exception e) {
			Debug.LogException (e);
		}

		// Same key scheme ending in "_dialogue"; placeholders are replaced after the title is
		// final, so %npcname here becomes the finished title.
		descString = ScriptLocalization.Get ("DialogueNodes/DialogueGraph_" + graph.name + "_" + node.newDialogueInfo.ID + "_dialogue");
		if (string.IsNullOrEmpty (descString)) {
			descString = node.newDialogueInfo.dialogueText;
		}
		try {
			descString = ReplacePlaceholders (node, descString);
		} catch (System.Exception e) {
			Debug.LogException (e);
		}
		
		// Hidden until ShowTextSlowly starts typing, so the previous node's text does not stay on
		// screen.
		descText.enabled = false;

		// When the box is already open (init), a new sprite goes into newPortrait at zero alpha
		// for the ChangePortrait animation and OnPortraitTransitionFinished moves it into
		// portrait; on first open it goes into portrait directly.
		switch (node.newDialogueInfo.npcPortraitOptions) {
		case NewDialogueInfo.NPCPortraitOptions.None:
			portrait.enabled = false;
			portrait.sprite = blankSprite;
			newPortrait.enabled = false;
			newPortrait.sprite = blankSprite;
			break;
		case NewDialogueInfo.NPCPortraitOptions.CustomImage:
			portrait.enabled = true;
			newPortrait.enabled = true;
			if (init) {
				newPortrait.color = new Color (1, 1, 1, 0);
				newPortrait.sprite = node.newDialogueInfo.NPCImage;
			} else {
				portrait.sprite = node.newDialogueInfo.NPCImage;
			}
			break;
		// Copies the shown sprite into newPortrait, so the sprite comparison further down finds no
		// change and no portrait animation plays.
		case NewDialogueInfo.NPCPortraitOptions.SameAsPreviousNode:
			newPortrait.enabled = false;
			newPortrait.sprite = portrait.sprite;
			break;
		case NewDialogueInfo.NPCPortraitOptions.LeaderPlayer:
			portrait.enabled = true;
			newPortrait.enabled = true;
			if (init) {
				newPortrait.color = new Color (1, 1, 1, 0);
				newPortrait.sprite = PlayerManager.GetLeader ().portrait;
			} else {
				portrait.sprite = PlayerManager.GetLeader ().portrait;
			}
			break;
		case NewDialogueInfo.NPCPortraitOptions.MainOnly:
			portrait.enabled = true;
			newPortrait.enabled = true;
			if (init) {
				newPortrait.color = new Color (1, 1, 1, 0);
				newPortrait.sprite = NewDialogueManager.instance.pData.portrait;
			} else {
				portrait.sprite = NewDialogueManager.instance.pData.portrait;
			}
			break;
		// Sets both images to the same sprite, so no portrait change animation is triggered.
		case NewDialogueInfo.NPCPortraitOptions.Familiar:
			portrait.sprite = FamiliarManager.Instance.newFamiliar.portrait;
			newPortrait.sprite = portrait.sprite;
			portrait.enabled = true;
			break;
		}

		switch (node.newDialogueInfo.playerPortraitOptions) {
		case NewDialogueInfo.PlayerPortraitOptions.None:
			playerPortrait.enabled = false;
			break;
		case NewDialogueInfo.PlayerPortraitOptions.CustomImage:
			playerPortrait.sprite = node.newDialogueInfo.customPlayerImage;
			playerPortrait.enabled = true;
			break;
		case NewDialogueInfo.PlayerPortraitOptions.MainOnly:
			playerPortrait.sprite = NewDialogueManager.instance.pData.portrait;
			playerPortrait.enabled = true;
			break;
		case NewDialogueInfo.PlayerPortraitOptions.Leader:
			playerPortrait.sprite = PlayerManager.GetLeader().portrait;
			playerPortrait.enabled = true;
			break;
		// Uses the node's custom player image, the same as CustomImage.
		case NewDialogueInfo.PlayerPortraitOptions.EntireParty:
			playerPortrait.sprite = node.newDialogueInfo.customPlayerImage;
			playerPortrait.enabled = true;
			break;
		case NewDialogueInfo.PlayerPortraitOptions.Familiar:
			playerPortrait.sprite = FamiliarManager.Instance.newFamiliar.portrait;
			playerPortrait.enabled = true;
			break;
		}

		switch (node.newDialogueInfo.centerPortraitOptions) {
		// Blanks both center images and makes them fully transparent.
		case NewDialogueInfo.CenterPortraitOptions.None:
			centerIngredientBackground.enabled = false;
			centerPortrait.enabled = false;
			centerIngredientImage.enabled = false;
			centerPortrait.sprite = centerIngredientImage.sprite = blankSprite;
			centerIngredientImage.color = centerPortrait.color = new Color (1, 1, 1, 0);
			break;
		case NewDialogueInfo.CenterPortraitOptions.CustomImage:
			centerIngredientImage.enabled = centerIngredientBackground.enabled = false;
			centerPortrait.enabled = true;
			centerPortrait.sprite = node.newDialogueInfo.customCenterImage;
			centerPortrait.color = new Color (1, 1, 1, 1);
			break;
		// Shows the ingredient on its background in place of the center portrait.
		case NewDialogueInfo.CenterPortraitOptions.UnlockedIngredient:
			centerIngredientImage.enabled = centerIngredientBackground.enabled = true;
			centerPortrait.enabled = false;
			centerIngredientImage.sprite = CookingManager.Instance.currentUnlockedIngredient;
			centerIngredientImage.color = new Color (1, 1, 1, 1);
			break;
		}

		// Reset potentially dynamic width & height
		portrait.SetNativeSize();
		newPortrait.SetNativeSize();
		playerPortrait.SetNativeSize();
		centerPortrait.SetNativeSize();
		centerIngredientImage.SetNativeSize();

		// The response list depends on the main player's data, the graph and the node; with none,
		// the method returns before any open or portrait trigger, so no text or buttons appear.
		responseList = node.newDialogueInfo.GetCurrentResponseList (NewDialogueManager.instance.pData, graph, node );
		if( responseList.Count == 0 )
		{
			Debug.LogError("There are no legal responses for this node");
			return;
		}
		for (int i = 0; i < responseList.Count; i++) {
			var response = responseList [i];
			// Responses that replace another are keyed by their responseID and all others by list
			// position, e.g. the second plain response ends in "_response_1"; an empty lookup
			// falls back to the response verb.
			string responseKey = "DialogueNodes/DialogueGraph_" + graph.name + "_" + node.newDialogueInfo.ID + "_response_";
			if (response.replacesOtherResponse) {
				responseKey += response.responseID;
			} else {
				responseKey += i.ToString ();
			}
			Debug.Log ("Choice key: " + responseKey);
			var localized = ScriptLocalization.Get (responseKey);
			if (localized == string.Empty) {
				localized = responseList [i].verb;
			}
			buttonTexts [i].text = localized;
		}

		// With the box already open, a changed portrait plays ChangePortrait while the text starts
		// at once, and an unchanged one runs both transition callbacks directly. On first open
		// only ShowDialogue is triggered and the text waits for OnDialogueOpenFinished.
		if (init) {
			if (newPortrait.sprite != portrait.sprite)
            {
                dialogueAnimator.SetTrigger("ChangePortrait");
                OnPortraitTransitionStarted();
            }
			else
            {
                OnPortraitTransitionStarted();
                OnPortraitTransitionFinished();
            }
		} else {
			init = true;
			dialogueAnimator.SetTrigger ("ShowDialogue");
		}
		// From here IsInTransition is false when init is set, so UpdateInput starts passing input
		// once the startup delay has passed.
		settingUp = false;
		UIManager.PlayDialogueWhooshSound ();

		LogCurrentVotes ();
    }

    /// <summary>
    /// Fills %-placeholders in a title or body from the dialogue manager, players, save, cooking
    /// and node data, then turns "&lt;br&gt;" into a newline and swaps the whole string for an
    /// error line if any tag other than b or i remains. Replacements behind a null check are
    /// skipped when their source is missing, which leaves those placeholders in the text.
    /// </summary>
    string ReplacePlaceholders(NewDialogueNode node, string str) {
		str = str.Replace ("%npcname", titleText.text);
		str = str.Replace ("%mainplayername", NewDialogueManager.instance.pData.playerName);
		str = str.Replace ("%mainplayerclass", ScriptLocalization.Get ("PlayerInfo/Player_Class_" + NewDialogueManager.instance.pData.playerClassData.name));
		str = str.Replace ("%leaderplayername", PlayerManager.GetLeader().playerName);
		str = str.Replace ("%leaderplayerclass", ScriptLocalization.Get ("PlayerInfo/Player_Class_" + PlayerManager.GetLeader ().playerClassData.name));

		if (SaveManager.Instance != null && SaveManager.Instance.msd != null) {
			// The shown high score is the larger of the saved best wave and the current arena
			// wave, so a run in progress that beats the record already counts.
			int highScore = SaveManager.Instance.msd.highestArenaWaveScore;
			if (GraveyardManager.Instance != null && GraveyardManager.Instance.CurrentArenaWave > highScore) {
				highScore = GraveyardManager.Instance.CurrentArenaWave;
			}
			str = str.Replace ("%waveshighscore", "" + highScore);
			// Each region's memorial is optional; a missing one leaves its two placeholders
			// unreplaced.
			MetaSaveData.ConstellationData hero;
			hero = SaveManager.Instance.msd.desertHeroMemorialData;
			if (hero != null) {
				str = str.Replace ("%desertheroname", hero.playerName);
				str = str.Replace ("%desertheroconstellation", hero.constellationName);
			}
			hero = SaveManager.Instance.msd.forestHeroMemorialData;
			if (hero != null) {
				str = str.Replace ("%forestheroname", hero.playerName);
				str = str.Replace ("%forestheroconstellation", hero.constellationName);
			}
			hero = SaveManager.Instance.msd.mountainHeroMemorialData;
			if (hero != null) {
				str = str.Replace ("%mountheroname", hero.playerName);
				str = str.Replace ("%mountheroconstellation", hero.constellationName);
			}
			hero = SaveManager.Instance.msd.riverHeroMemorialData;
			if (hero != null) {
				str = str.Replace ("%riverheroname", hero.playerName);
				str = str.Replace ("%riverheroconstellation", hero.constellationName);
			}
			hero = SaveManager.Instance.msd.snowHeroMemorialData;
			if (hero != null) {
				str = str.Replace ("%snowheroname", hero.playerName);
				str = str.Replace ("%snowheroconstellation", hero.constellationName);
			}

		}

		// The double negation applies the object's bool conversion, so this only checks that the
		// cooking manager exists before reading the recipe.
		if (!!CookingManager.Instance && CookingManager.Instance.currentRecipe != null && CookingManager.Instance.currentRecipe.resultDish != null) {
			str = str.Replace ("%dishname", ScriptLocalization.Get ("Cooking/Recipe_Name_" + CookingManager.Instance.currentRecipe.resultDish.name));

			var buffString = CookingManager.Instance.currentRecipe.getBuffString ();
			// Stat and buff strings are joined with a Japanese connector for "ja"; other languages
			// get " & " wrapped in closing and reopening bold tags, so each part keeps its own
			// bold run. An empty buff string leaves only the stat string.
			if (LocalizationManager.CurrentLanguageCode == "ja") {
				str = str.Replace ("%buffstring",
					CookingManager.Instance.currentRecipe.getStatString () +
					(buffString == string.Empty ? string.Empty : "と" + buffString)
				);
			} else {
				str = str.Replace ("%buffstring",
					CookingManager.Instance.currentRecipe.getStatString () +
					(buffString == string.Empty ? string.Empty : "</b> & <b>" + buffString)
				);
			}
		}
		
		if (!!CookingManager.Instance) {
			str = str.Replace("%unlockedingredient", CookingManager.Instance.getLastUnlockedIngredientName());
		}

		// Every player adds a tag from their class, e.g. a class whose ToString is "Mage" gives
		// "%magename", which becomes that player's name.
		foreach (var player in PlayerManager.Players) {
			var tag = "%" + player.playerClass.ToString ().ToLower () + "name";
			str = str.Replace (tag, player.playerName);
		}

		// Builds the %statchange text from the node's ChangeStat end actions, e.g. Strength +2 and
		// Intellect -1 give "(+2 STR, -1 INT)"; Money changes and other action types add nothing,
		// and with no match the placeholder becomes empty.
		string endActions = string.Empty;
		if (node.newDialogueInfo.endActionsList.Count > 0) {
			int replacements = 0;
			for (int i = 0; i < node.newDialogueInfo.endActionsList.Count; i++) {
				string endAction = string.Empty;
				if (node.newDialogueInfo.endActionsList [i].actionType == ActionTypes.ChangeStat) {
					switch (node.newDialogueInfo.endActionsList [i].statToChange) {
					case StatNames.Agility:
						endAction = "AGI";
						break;
					case StatNames.Charisma:
						endAction = "CHA";
						break;
					case StatNames.Endurance:
						endAction = "END";
						break;
					case StatNames.Faith:
						endAction = "FAI";
						break;
					case StatNames.Intellect:
						endAction = "INT";
						break;
					case StatNames.MaxHealth:
						endAction = "MAX HP";
						break;
					case StatNames.Spirit:
						endAction = "SPI";
						break;
					case StatNames.Strength:
						endAction = "STR";
						break;
					case StatNames.Money:
						endAction = string.Empty;
						break;
					}
				}

				if (endAction != string.Empty) {
					int amount = node.newDialogueInfo.endActionsList [i].amountToChange;
					if (replacements > 0) {
						endActions += ", ";
					}
					// Non-negative amounts get an explicit plus sign; negative ones already carry
					// their minus from ToString.
					endAction = (amount >= 0 ? "+" + amount : amount.ToString()) + " " + endAction;
					endActions += endAction;
					replacements++;

					// Don't put a space before a question mark
					endActions = endActions.Replace (" ?", "?");
				}
			}
			if (replacements > 0) {
				endActions = endActions.Insert (0, "(");
				endActions += ")";
			}
		}
		str = str.Replace ("%statchange", endActions);

		// Runs before the tag check, so a "<br>" is never taken for an unknown tag.
		str = str.Replace("<br>", lineReturn.ToString());

		// Check stuck <
		if (str.Contains ("<")) {
			var chunks = str.Split (new char[] { '<' });
			var i = 0;
			foreach (var ch in chunks) {
				i++;
				if (i == 1) {
					continue;
				}
				bool fallthrough = false;
				if (ch.StartsWith ("b>")) {
					fallthrough = true;
				}
				if (ch.StartsWith("/b>")) {
					fallthrough = true;
				}
				if (ch.StartsWith ("i>")) {
					fallthrough = true;
				}
				if (ch.StartsWith ("/i>")) {
					fallthrough = true;
				}
				if (!fallthrough) {
					Debug.LogError ("Dialogue contains invalid string: <" + ch);
					str = "<b> ERROR </b> Please press B in your keyboard and report a bug.";
				}
			}
		}

		return str;
	}
	/*
	 * Shows buttons after text finishes animating
	 */
	public void ShowButtonsAndCursors() {
		bool singleChoice = false;

		if (responseList.Count == 1) {
			foreach (GameObject obj in buttons) {
				obj.SetActive (false);
			}
			nextButton.SetActive (false);
			endButton.SetActive (true);
			foreach (PlayerData p in VotingPlayers) {
				animatedButtons [4].OnHighlight (p.playerNumber, true);
				playerButtonIndex [p.playerNumber - 1] = 1;
			}
			singleChoice = true;
		} else {
			endButton.SetActive (false);
			// Default to middle response
			foreach (PlayerData p in VotingPlayers) {
				playerButtonIndex [p.playerNumber - 1] = 1;
			}

			for (int i = 0; i < buttons.Count; i++) {
				if (i < responseList.Count) {
					buttons [i].SetActive (true);
					buttons [i].GetComponent<Animator>().SetTrigger ("ChoiceAppears");
				} else {
					buttons [i].SetActive (false);
				}
			}


			// Each button's list of network confirmations is copied before OnReset and put back
			// afterwards, so votes already confirmed over the network stay marked.
			foreach (var ab in animatedButtons) {
				List<int> confirmedPlayers = new List<int> ();
				if (ab.playerNetConfirmation.Count > 0) {
					for (int j = 0; j < ab.playerNetConfirmation.Count; j++) {
						confirmedPlayers.Add (ab.playerNetConfirmation [j]);
					}
				}
				ab.OnReset ();
				ab.playerNetConfirmation = confirmedPlayers;
			}
		}

		// Matches the starting index of 1, so UpdateInput sends no cursor update until the local
		// player moves.
		lastSyncedLocalButtonIndex = 1;

		float pixelScaleFactor = 1920 / Camera.main.pixelWidth; // fix for display scaling
		// position cursors above second button
		foreach (PlayerData p in VotingPlayers) {
			int i = p.playerNumber - 1;
			if (!isTeamChoice) {
				foreach (var ab in animatedButtons) {
					ab.allowMultipleSelection = false;
				}
				if (i+1 == this.dominantPlayer) {
					playerCursors [i].enabled = true;
					UpdateCursor(i + 1, playerButtonIndex[i]);
					animatedButtons [1].OnHighlight (i + 1, true);
				} else {
					playerCursors [i].enabled = false;
				}
			} else {
				foreach (var ab in animatedButtons) {
					ab.allowMultipleSelection = true;
				}
				animatedButtons [1].OnHighlight (i + 1, true);
				playerCursors [i].enabled = true;
				UpdateCursor(i + 1, playerButtonIndex[i]);
			}
		}
		// With a single response there is nothing to point at, so every cursor is hidden.
		if (singleChoice) {
			// hide all cursors
			foreach (var cursor in playerCursors) {
				cursor.enabled = false;
			}
		}
	}

	/// <summary>
	/// Shows one line of a legacy dialogue from plain strings: speaker name, portrait by sprite
	/// name, up to two choice labels and a mood. Unlike the graph overload it leaves the
	/// backgrounds, confirm icons and raycast blocking as they are.
	/// </summary>
	public void ShowWindow(string text, string npcName, string portraitSpriteName, string mood, string choice1Name, string choice2Name, bool isTeamChoice = false, int dominantPlayer = 0) {
		Debug.LogError ("ShowWindow 8");
		startUpTimer = 0.0f;
		if (PlayerManager.PlayerCount > 1) {
			foreach (var ab in animatedButtons) {
				ab.allowMultipleSelection = true;
                ab.OnReset();
			}
		} else {
			foreach (var ab in animatedButtons) {
				ab.allowMultipleSelection = false;
                ab.OnReset();
			}
		}
		this.dominantPlayer = dominantPlayer;
		this.isTeamChoice = isTeamChoice;
		StopCoroutine("ShowTextSlowly");
		playerSelectedActions = new List<int>() { -1, -1, -1, -1 };

		// A legacy dialogue's choices are its answers, voted on as a graph's are; a node without choices ends it.
		dManager = DialogueManager.Instance;
		blockAllInput = false;
		// The first response exits when choice1Name is empty and otherwise links onward; a second
		// response is added only when both names are given, so the vote count in
		// OnSelectionMadeInternal works as for a graph.
		responseList = new List<NewDialogueResponse> { new NewDialogueResponse { nodeLinkType = choice1Name == string.Empty ? NodeLinkType.ExitDialogue : NodeLinkType.Internal } };
		if (choice1Name != string.Empty && choice2Name != string.Empty) {
			responseList.Add (new NewDialogueResponse ());
		}
		Debug.Log("Sprite name: " + portraitSpriteName);
		var spriteName = portraitSpriteName;
		// The NPC name "heroName" marks a player as speaker: the first player's portrait is taken,
		// then, if the dominant slot holds a player, that player's name and portrait, and the
		// player portrait on the other side is left out.
		if (npcName == "heroName") {
			spriteName = PlayerManager.Players[0].portrait.name;
		}

		bool skipPlayerPortrait = false;

		var dPlayer = PlayerManager.GetPlayerInSlot (dominantPlayer - 1);
		if (npcName == "heroName" && dPlayer != null) {
			npcName = dPlayer.playerName;
			spriteName = dPlayer.portrait.name;
			skipPlayerPortrait = true;
		}

		titleText.text = npcName;
		descString = text;

		descText.enabled = false;

		// An empty name or "Empty" hides all three portraits.
		if (string.IsNullOrEmpty (spriteName) || spriteName == "Empty") {
			portrait.enabled = false;
			newPortrait.enabled = false;
			playerPortrait.enabled = false;
		} else {
			portrait.enabled = true;
			newPortrait.enabled = true;
			if (init) {
				newPortrait.color = new Color(1, 1, 1, 0);
				// Sprites are looked up by name in the loaded portrait list; a name with no match
				// gives a null sprite.
				newPortrait.sprite = ResourceLoader.Instance.portraits.Find (p => p.name == spriteName);
			} else {
				portrait.sprite = ResourceLoader.Instance.portraits.Find (p => p.name == spriteName);
			}

			newPortrait.SetNativeSize ();
			portrait.SetNativeSize ();

			if (dPlayer != null && !skipPlayerPortrait) {
				playerPortrait.enabled = true;
				playerPortrait.sprite = dPlayer.portrait;
				playerPortrait.SetNativeSize ();
			} else {
				playerPortrait.enabled = false;
			}
		}

		// Two labels show buttons 0 and 1 with cursors starting at index 1; one label shows the
		// next button with index 0; none shows the end button with index 4.
		if (choice1Name != string.Empty) {
			if (choice2Name != string.Empty) {
				choiceBackground.enabled = true;
				buttons [0].SetActive (true);
				buttons [0].GetComponentInChildren<Text> ().text = choice1Name;
				buttons [1].SetActive (true);
				buttons [1].GetComponentInChildren<Text> ().text = choice2Name;
				nextButton.SetActive (false);
				endButton.SetActive (false);
				foreach (var ab in animatedButtons) {
					ab.OnReset ();
				}



				foreach (PlayerData p in VotingPlayers) {
					int i = p.playerNumber - 1;
					playerButtonIndex [i] = 1;
					if (!isTeamChoice) {
						foreach (var ab in animatedButtons) {
							ab.allowMultipleSelection = false;
						}
						if (i+1 == dominantPlayer) {
							Debug.Log ("Dominant player is " + (i + 1));
							playerCursors [i].enabled = true;
							animatedButtons [1].OnHighlight (i + 1, true);
						} else {
							playerCursors [i].enabled = false;
						}
					} else {
						foreach (var ab in animatedButtons) {
							ab.allowMultipleSelection = true;
						}
						animatedButtons [1].OnHighlight (i + 1, true);
						playerCursors [i].enabled = true;
					}
				}
			} else {
				choiceBackground.enabled = false;
				foreach (GameObject obj in buttons) {
					obj.SetActive (false);
				}
				nextButton.SetActive (true);
				endButton.SetActive (false);
				foreach (PlayerData p in VotingPlayers) {
					int i = p.playerNumber - 1;
					animatedButtons [0].OnHighlight (i + 1, true);
					playerButtonIndex [i] = 0;
				}
			}
		} else {
			choiceBackground.enabled = false;
			foreach (GameObject obj in buttons) {
				obj.SetActive (false);
			}
			nextButton.SetActive (false);
			endButton.SetActive (true);
			foreach (PlayerData p in VotingPlayers) {
				int i = p.playerNumber - 1;
				animatedButtons [4].OnHighlight (i + 1, true);
				playerButtonIndex [i] = 4;
			}
		}

		// Here the portrait change animation is chosen by a change of mood rather than by
		// comparing sprites.
		if (init) {
			if (this.mood != mood) {
				dialogueAnimator.SetTrigger ("ChangePortrait");
				OnPortraitTransitionStarted ();
			} else {
                OnPortraitTransitionStarted();
				OnPortraitTransitionFinished ();
			}
		} else {
			init = true;
			dialogueAnimator.SetTrigger ("ShowDialogue");
		}
		this.mood = mood;
		settingUp = false;
		UIManager.PlayDialogueWhooshSound ();
	}

	protected override void InitializeCursors ()
	{
		base.InitializeCursors ();
	}

	/// <summary>
	/// Starts the text reveal once the open animation reports it has finished, and resets the input
	/// delay to its minimum.
	/// </summary>
	public void OnDialogueOpenFinished()
	{
		startUpDelay = MIN_STARTUP_DELAY;
        StartCoroutine("ShowTextSlowly", descString);
    }

	/// <summary>
	/// Starts the text reveal as soon as a portrait change begins, with newPortrait made
	/// transparent at the start.
	/// </summary>
	public void OnPortraitTransitionStarted()
	{
		newPortrait.color = new Color (1, 1, 1, 0);
		startUpDelay = MIN_STARTUP_DELAY;
        StartCoroutine("ShowTextSlowly", descString);
    }

	/// <summary>
	/// Makes the new sprite the shown portrait at full opacity and resizes it; it is also called
	/// directly when the portrait did not change.
	/// </summary>
	public void OnPortraitTransitionFinished()
	{
		portrait.sprite = newPortrait.sprite;
		portrait.color = Color.white;
		newPortrait.enabled = true;

		endButton.GetComponent<Image> ().color = Color.white;

		portrait.SetNativeSize ();
	}

	/// <summary>
	/// Waits while a cutscene movie plays, inserts line breaks so lines keep to the width, then
	/// types the text one visible character at a time and finally shows the buttons. Clearing
	/// AnimatingText cuts the typing short; the full text is set either way.
	/// </summary>
	IEnumerator ShowTextSlowly(string aniMessage)
	{
		int lineCharMax = LINE_CHAR_MAX;
		if (LocalizationManager.CurrentLanguageCode == "ru") {
			lineCharMax = LINE_CHAR_MAX_RUSSIAN;
		}

		while (CutscenePlayer.Instance.moviePlaying) {
			yield return null;
		}

		AnimatingText = true;
		int lettersInText = aniMessage.Length;

		// Check to add line breaks
		int lineCharCount = 0;
		int totalCharCount = 0;
		bool boldTagFound = false;
		bool italicsTagFound = false;
		string displayText = aniMessage;
		string[] words = aniMessage.Split(' ');
		string temp = string.Empty;
		// Each word is counted with its trailing space. When adding it would reach the width plus
		// any tag allowance, a newline is inserted where the word starts; totalCharCount tracks
		// that position in displayText, counting newlines already inserted. E.g. at width 80 with
		// 76 characters on the line, "hello " (6) gives 82, so "\n" goes before "hello" and the
		// new line starts at 6.
		for (int i = 0; i < words.Length; i++) {
			int formatTagCharCount = 0; // Prevent formatting from affecting our character limit
			string nextWord = words [i]+" ";
			// Each tag kind found in the word widens its limit by the tag's length, 3 for an
			// opening tag and 4 for a closing one; a kind counts once even if repeated.
			if (nextWord.Contains ("<i>")) {
				formatTagCharCount = formatTagCharCount + 3;
			}
			if (nextWord.Contains ("<b>")) {
				formatTagCharCount = formatTagCharCount + 3;
			}
			if (nextWord.Contains ("</i>")) {
				formatTagCharCount = formatTagCharCount + 4;
			}
			if (nextWord.Contains ("</b>")) {
				formatTagCharCount = formatTagCharCount + 4;
			}

			int addedLength = nextWord.Length;
			// The first word never breaks, so an overlong first word stays on the first line.
			if (lineCharCount + addedLength >= lineCharMax + formatTagCharCount && i != 0) {
				//Insert a line break after the current character
				totalCharCount += lineCharCount;
				temp = "\n";
				displayText = displayText.Insert (totalCharCount, "\n");
				totalCharCount++;
				lineCharCount = addedLength;
			} else {
				lineCharCount += addedLength;
			}
			temp = temp + nextWord;
		}

		descText.enabled = true;
		int letterIndex = 0;

		// The visible prefix stops before the current index and any open bold or italic run is
		// closed, so half-typed rich text still renders; e.g. with "i" of "<b>Hi" next, the shown
		// text is "<b>H</b>".
		while (letterIndex < lettersInText && AnimatingText) {
			string tempText = displayText.Substring (0, letterIndex);
			if (boldTagFound) {
				tempText += "</b>";
			}
			if (italicsTagFound) {
				tempText += "</i>";
			}
			descText.text = tempText;
			// A '<' jumps over a whole tag with no wait: three characters for "<b>" or "<i>", four
			// when the first three are "</b" or "</i"; any other '<' is passed one character at a
			// time.
			if (displayText [letterIndex] == '<') {
				string formatTag = letterIndex + 3 <= displayText.Length ? displayText.Substring (letterIndex, 3) : string.Empty;
				if (formatTag == "<b>") {
					boldTagFound = true;
					letterIndex += 3;
				} else if (formatTag == "<i>") {
					italicsTagFound = true;
					letterIndex += 3;
				} else if (formatTag == "</b") {
					boldTagFound = false;
					letterIndex += 4;
				} else if (formatTag == "</i") {
					italicsTagFound = false;
					letterIndex += 4;
				} else {
					letterIndex++;
				}
			}
			else {
				yield return new WaitForSeconds(timePerLetter);

				// The typing sound plays on every other character.
				if (letterIndex % 2 == 0) {
					UIManager.PlayTextLoopSound ();
				}
				lineCharCount++;
				letterIndex++;
			}
		}

		// Sets the full wrapped text, whether typing finished or was cut short.
		descText.text = displayText;
		AnimatingText = false;

		ShowButtonsAndCursors ();
	}

	/// <summary>
	/// Handles one player's menu input. A confirm while typing only skips the typing, and counts
	/// for any player; after that, non-voters, the startup delay and transitions stop here. Only
	/// the dominant player, or every voter in a team choice, reaches the base navigation.
	/// </summary>
	public override void UpdateInput (int playerNumber, Player player)
	{
		// The timer grows by the frame time on each call.
		startUpTimer += Time.deltaTime;
		
		var pd = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		var mInput = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);

		if (AnimatingText && mInput.Confirm) {
			AnimatingText = false;
			return;
		}

		if (!VotingPlayers.Contains(pd))
        {
			return;
        }
        
		if (startUpTimer < startUpDelay) {
			return;
		}
		if (IsInTransition ()) {
			return;
		}
		if (dominantPlayer == playerNumber || isTeamChoice) {
			base.UpdateInput (playerNumber, player);
		}

		// In a networked game, the player flagged IsLocalBmm sends its cursor index to others
		// whenever it differs from the last one sent.
		if (GameSync.instance != null && pd.controls != null && pd.controls.IsLocalBmm) {
			if (lastSyncedLocalButtonIndex != playerButtonIndex [pd.playerNumber - 1]) {
				lastSyncedLocalButtonIndex = playerButtonIndex [pd.playerNumber - 1];
				RemoteCall.Send<string, string, int, int>(CursorChangedFromNetwork, CurrentDialogueID, CurrentNodeID, playerNumber, lastSyncedLocalButtonIndex);
			}
		}
	}

	/// <summary>
	/// Offline the selection is applied here; online it is sent as a remote call tagged with the
	/// current dialogue and node ids instead and handled in SelectionMadeFromNetwork. Players
	/// outside VotingPlayers are ignored.
	/// </summary>
	public override void OnSelectionMade(int playerNumber, int buttonNumber) {
		if (blockAllInput) {
			return;
		}
        
		Debug.Log("local OnSelectionMade, Player " + playerNumber + " selected button " + buttonNumber);
		var player = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if (VotingPlayers.Contains(player)) {
			if (GameSync.instance == null) {
				OnSelectionMadeInternal(playerNumber, buttonNumber);
			} else {
				RemoteCall.Send<string, string, int, int>(SelectionMadeFromNetwork, CurrentDialogueID, CurrentNodeID, playerNumber, buttonNumber);
			}
		}
	}

	/// <summary>
	/// Same routing as OnSelectionMade, for taking back a vote.
	/// </summary>
	public override void OnSelectionCleared(int playerNumber) {
		if (blockAllInput) {
			return;
		}

		Debug.Log("local OnSelectionCleared, Player " + playerNumber);
		var player = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if (VotingPlayers.Contains(player)) {
			if (GameSync.instance == null) {
				OnSelectionClearedInternal(playerNumber);
			} else  {
				RemoteCall.Send<string, string, int>(SelectionClearedFromNetwork, CurrentDialogueID, CurrentNodeID, playerNumber);
			}
		}
	}

	// The dialogue and node on show, as every game names them: a graph's ids, or a legacy dialogue's NPC and text.
	string CurrentDialogueID {
		get {
			if (dManager != null) {
				return dManager.npcData.npcName;
			}
			var dialogue = NewDialogueManager.CurrentDialogueGraph;
			return dialogue != null ? dialogue.dialogueGraphId : null;
		}
	}

	/// <summary>
	/// For a legacy line the id is its text, so receivers compare the full line.
	/// </summary>
	string CurrentNodeID {
		get {
			if (dManager != null) {
				return descString;
			}
			var node = NewDialogueManager.CurrentDialogueNode;
			return node != null ? node.newDialogueInfo.ID : null;
		}
	}

	/// <summary>
	/// True only when UIManager has a dialogue panel and both ids equal what it shows now, so
	/// messages meant for an earlier node are dropped.
	/// </summary>
	static bool IsCurrentDialogueNode(string dialogueID, string nodeID) {
		var panel = UIManager.Instance ? UIManager.Instance.dialoguePanel : null;

		return panel
			&& dialogueID == panel.CurrentDialogueID
			&& nodeID == panel.CurrentNodeID;
	}

	private static void SelectionMadeFromNetwork(string dialogueID, string nodeID, int playerNumber, int buttonNumber) {
		Debug.Log("SelectionMadeFromNetwork dialogue: " + dialogueID + " node: " + nodeID + " player: " + playerNumber + " button: " + buttonNumber);

		if (IsCurrentDialogueNode(dialogueID, nodeID)) {
			UIManager.Instance.dialoguePanel.OnSelectionMadeInternal(playerNumber, buttonNumber);
		} else {
			Debug.Log("Ignoring SelectionMadeFromNetwork");
		}
	}

	private static void SelectionClearedFromNetwork(string dialogueID, string nodeID, int playerNumber) {
		Debug.Log("SelectionClearedFromNetwork dialogue: " + dialogueID + " node: " + nodeID + " player: " + playerNumber);

		if (IsCurrentDialogueNode(dialogueID, nodeID)) {
			UIManager.Instance.dialoguePanel.OnSelectionClearedInternal(playerNumber);
		} else {
			Debug.Log("Ignoring SelectionClearedFromNetwork");
		}
	}

	private static void CursorChangedFromNetwork(string dialogueID, string nodeID, int playerNumber, int buttonNumber) {
		// Updates about a player flagged IsLocalBmm, or about a slot with no player or controls,
		// are dropped before the id check.
		var pData = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		// The sender contacted us directly to let us know which button was selected
		if(pData == null || pData.controls == null || pData.controls.IsLocalBmm) {
			return;
		}

		Debug.Log("CursorChangedFromNetwork dialogue: " + dialogueID + " node: " + nodeID + " player: " + playerNumber + " button: " + buttonNumber);
		if (IsCurrentDialogueNode(dialogueID, nodeID)) {
			UIManager.Instance.dialoguePanel.OnCursorChangedInternal(playerNumber, buttonNumber);
		} else {
			Debug.Log("Ignoring CursorChangedFromNetwork");
		}
	}

	/// <summary>
	/// Writes each voter's button number, -1 for none, as a warning.
	/// </summary>
	void LogCurrentVotes() {
		var msg = "DialoguePanel: current votes:\n";
		foreach (PlayerData pData in VotingPlayers) {
			var p = pData.playerNumber;
			msg = msg + "Player " + p + ": " + playerSelectedActions[p - 1] + "\n";
		}
		Debug.LogWarning(msg);
	}

	/// <summary>
	/// Applies one vote, from local input offline or from a network message. After validation it
	/// presses the button, remembers remote voters on it, records the vote and, when every voter
	/// has one, counts them and acts on the winner.
	/// </summary>
	private void OnSelectionMadeInternal(int playerNumber, int buttonNumber) {
		Debug.Log("OnSelectionMadeInternal: Player " + playerNumber + " selected button " + buttonNumber);
		if (blockAllInput) {
			Debug.Log("OnSelectionMadeInternal: input blocked");
			return;
		}
		var player = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if (!IsValidPlayerNumber(playerNumber) || player == null || !VotingPlayers.Contains(player)) {
			Debug.LogError("OnSelectionMadeInternal: received player number " + playerNumber + " is invalid. ");
			return;
		}
		if (!IsValidButtonNumber(buttonNumber)) {
			Debug.LogError("OnSelectionMadeInternal: received button number " + buttonNumber + " is invalid. ");
			return;
		}
		UIManager.PlayConfirmSound();
		var btn = animatedButtons [buttonNumber];
		btn.OnPress (playerNumber, !btn.allowMultipleSelection);
		// Remote players' presses are kept in the button's playerNetConfirmation list, which
		// ShowButtonsAndCursors carries across its reset.
		if (GameSync.instance && playerNumber - 1 != GameSync.instance.localPlayerSlot) {
			if(!animatedButtons [buttonNumber].playerNetConfirmation.Contains(playerNumber)) {
				animatedButtons [buttonNumber].playerNetConfirmation.Add (playerNumber);
			}
		}

		// Check valid buttonNumber
		if (buttonNumber < 1 || buttonNumber > responseList.Count || buttonNumber > animatedButtons.Count) {
			Debug.LogError("OnSelectionMadeInternal: received button number " + buttonNumber + " is invalid. ");
		} else {
			// Update this player's cursor to show that they are no longer selecting, 
			// and flash the player's color to show that they are confirming this selection
			UpdateCursor(playerNumber, buttonNumber);

			playerSelectedActions [playerNumber - 1] = buttonNumber;
			playerConfirmIcons [playerNumber - 1].color = player.color;
			LogCurrentVotes ();

			// Check for all players making a choice
			if (!VotingPlayers.All(playerData => playerSelectedActions[playerData.playerNumber - 1] >= 0)) {
				Debug.Log ("OnSelectionMadeInternal: not all players have voted");
				return;
			}

			// Set before counting, so a message arriving now cannot start another tally;
			// ShowWindow clears it for the next node.
			blockAllInput = true;

			// Calculate voting/majority
			var voteCounts = new List<int> ();
			foreach (var response in responseList) {
				voteCounts.Add(0);
			}
			foreach (PlayerData pData in VotingPlayers) {
				voteCounts [playerSelectedActions [pData.playerNumber - 1] - 1] += 1;
			}

			var maxVote = voteCounts.Max ();

			var maxResponses = new List<NewDialogueResponse> ();
			for (var i = 0; i < voteCounts.Count; i++) {
				if (voteCounts [i] == maxVote) {
					maxResponses.Add(responseList [i]);
				}
			}

			NewDialogueResponse majorityResponse = null;

			// Choose the leader's response, if that response won
			var leader = PlayerManager.GetLeader ();
			// A tie goes to the leader's choice when the leader voted for one of the tied
			// responses, e.g. votes 1 and 2 with the leader on 1 pick the first response.
			if (VotingPlayers.Contains (leader)) {
				var leaderResponse = responseList [playerSelectedActions [leader.playerNumber - 1] - 1];
				if (maxResponses.Contains (leaderResponse)) {
					majorityResponse = leaderResponse;
				}
			}

			// Otherwise pick one of the winners
			if (majorityResponse == null) {
				majorityResponse = maxResponses [Random.Range (0, maxResponses.Count)];
			}

			// Count up the number of votes not in the majority for each party member
			foreach (PlayerData pData in VotingPlayers) {
				var playerResponse = responseList [playerSelectedActions [pData.playerNumber - 1] - 1];
				if (playerResponse != majorityResponse) {
					pData.trackingInfo.votesAgainstMajority += 1;
				}

				// Every voter's own response trait change is queued, whether or not that response
				// won.
				if (playerResponse.adjustTrait != null) {
					pData.traitQueue.Add(new TraitQueueInfo (playerResponse.adjustTrait, playerResponse.adjustTraitAmount));
				}
			}

			// A legacy dialogue moves to the winner's list position or closes. A graph dialogue
			// plays the selection animation, with no wait for a single response and half a second
			// otherwise, then shows the linked node; a graph exit closes over the network when a
			// session exists, or locally.
			if (dManager != null && majorityResponse.nodeLinkType == NodeLinkType.Internal) {
				DialogueManager.ShowNextNode (responseList.IndexOf (majorityResponse));
			} else if (dManager != null) {
				// Every game has the answer: each closes its own box.
				DialogueManager.CloseDialogueInternal ();
			} else if (majorityResponse.nodeLinkType == NodeLinkType.Internal) {
				if (responseList.Count == 1) {
					StartCoroutine (ShowButtonSelectionThenNextNode (majorityResponse.localLinkedNodeID, 0.0f));
				} else {
					StartCoroutine (ShowButtonSelectionThenNextNode (majorityResponse.localLinkedNodeID, 0.5f));
				}
			} else {
				if (GameSync.instance) {
					NetCloseCurrentDialogue ();
				} else {
					NewDialogueManager.CloseDialogue ();
				}
			}

		}
	}

	/// <summary>
	/// Takes back a player's vote: a press on buttons 1 to 3 is cancelled and the cursor put back
	/// on it, then the vote returns to -1 and the base class is told.
	/// </summary>
	private void OnSelectionClearedInternal(int playerNumber) {
		var player = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if (!IsValidPlayerNumber(playerNumber) || player == null || !VotingPlayers.Contains(player)) {
			Debug.LogError("OnSelectionClearedInternal: received player number " + playerNumber + " is invalid. ");
			return;
		}
		var button = playerSelectedActions [playerNumber - 1];
		if (button >= 1 && button <= 3) { // 0 is for 1 button dialogs, 4 is for 1 button dialogs in party
			var btn = animatedButtons [button];
			btn.OnCancel (playerNumber);
			UpdateCursor (playerNumber, button);
		}
		playerSelectedActions[playerNumber - 1] = -1;
		base.OnSelectionCleared (playerNumber);
	}

	private void OnCursorChangedInternal(int playerNumber, int buttonNumber) {
		if (!IsValidPlayerNumber(playerNumber) || !IsValidButtonNumber(buttonNumber)) {
			Debug.LogError("OnCursorChangedInternal: received player " + playerNumber + " or button " + buttonNumber + " is invalid. ");
			return;
		}
		UpdateCursor (playerNumber, buttonNumber);
	}

	/// <summary>
	/// Player numbers are 1-based and must fit both the vote list and the confirm icons, so at most
	/// 4 with the four-entry vote list set by ShowWindow.
	/// </summary>
	private bool IsValidPlayerNumber(int playerNumber) {
		return playerSelectedActions != null
			&& playerNumber >= 1
			&& playerNumber <= playerSelectedActions.Count
			&& playerNumber <= playerConfirmIcons.Length;
	}

	/// <summary>
	/// Button numbers here are 0-based indexes into animatedButtons, a wider range than the 1-based
	/// one that can be tallied.
	/// </summary>
	private bool IsValidButtonNumber(int buttonNumber) {
		return buttonNumber >= 0 && buttonNumber < animatedButtons.Count;
	}

	/// <summary>
	/// Plays Selected on every response button linking to the chosen node and NotSelected on the
	/// rest, waits the delay, then shows the node. Input stays blocked until the next ShowWindow.
	/// </summary>
	IEnumerator ShowButtonSelectionThenNextNode(string _id, float delay) {
		Debug.Log("ShowButtonselectionThenNextNode: node " + _id + " after " + delay + "s");

		blockAllInput = true;

		for (int i = 0; i < responseList.Count; i++) {
			if (responseList[i].localLinkedNodeID == _id) {
				buttons[i].GetComponent<Animator>().SetTrigger("Selected");
			} else {
				buttons[i].GetComponent<Animator>().SetTrigger("NotSelected");
			}
		}

		yield return new WaitForSeconds(delay);

		NewDialogueManager.ShowNextNode(_id);
	}

	/// <summary>
	/// Only the server sends the close call, by graph id; on a client this does nothing.
	/// </summary>
	public static void NetCloseCurrentDialogue() {
		if (GameSync.IsServer()) {
			var dialogue = NewDialogueManager.CurrentDialogueGraph;
			if (dialogue != null) {
				GameSync.instance.localPlayerObj.CallRpcCloseDialogue (dialogue.dialogueGraphId);
			} else {
				Debug.LogError ("Could not retrieve dialogueID to call CloseDialogue");
			}
		}
	}

	/*
	 * Used to check if the panel is active
	 */
	public bool IsInTransition()
	{
		return (!init) || settingUp;
	}

	/// <summary>
	/// Clearing init makes the next ShowWindow play the full open animation, and settingUp blocks
	/// input until then.
	/// </summary>
	public void CloseWindow()
	{
		init = false;
		dialogueAnimator.SetTrigger("CloseDialogue");
		settingUp = true;
		foreach (var ab in animatedButtons) {
			ab.OnReset ();
		}
		startUpTimer = 0.0f;
	}

	/// <summary>
	/// Tells the UI and event managers the dialogue is over and lets clicks pass through the box
	/// again.
	/// </summary>
	public void OnDialogueCloseFinished()
	{
		Debug.Log("On dialogue close finished");
		UIManager.OnDialogueCloseAnimationFinished ();
		EventManager.Instance.OnDialogueFinished ();
		GetComponent<CanvasGroup> ().blocksRaycasts = false;
	}

	/// <summary>
	/// Mouse click on a response button, applied for the mouse player when CheckMouseInputValid
	/// allows it.
	/// </summary>
	public void OnChoiceButtonClick(int buttonNumber)
	{
		if ( CheckMouseInputValid() )
		{
			int mousePlayerNumber = PlayerManager.MousePlayerNumber;

			if( AnimatingText == true )
				return;

			MouseUpdateSelection( mousePlayerNumber, buttonNumber );
		}
	}

	/// <summary>
	/// Moves the mouse player's vote: the button under their cursor is cancelled and the vote
	/// cleared, then the clicked button is pressed and a vote sent only if OnPress reports success.
	/// </summary>
	void MouseUpdateSelection(int playerNumber, int buttonNumber )
	{
		if( playerNumber == PlayerManager.MousePlayerNumber )
		{
			if( playerButtonIndex[playerNumber-1] >= 0 )
			{
				AnimatedButton btn = animatedButtons[playerButtonIndex[playerNumber-1]];
				btn.OnCancel(playerNumber);
				OnSelectionCleared(playerNumber);
			}
			AnimatedButton newBtn = animatedButtons[buttonNumber];
			if( newBtn.OnPress(playerNumber, newBtn.allowMultipleSelection) ) 
			{
				OnSelectionMade(playerNumber, buttonNumber);
			}
		}
	}

	/// <summary>
	/// Hovering moves the mouse player's cursor, which UpdateCursor ignores once that player has
	/// voted.
	/// </summary>
	public void OnChoiceButtonHover(int buttonNumber)
	{
		if ( CheckMouseInputValid() )
		{
			if( AnimatingText == true )
				return;
			
			int mousePlayerNumber = PlayerManager.MousePlayerNumber;
			UpdateCursor(mousePlayerNumber, buttonNumber);
		}
	}

	/// <summary>
	/// Highlights the button, stores it as the player's cursor index and moves the cursor there;
	/// does nothing after the player has voted, until the vote is cleared.
	/// </summary>
	private void UpdateCursor (int playerNumber, int buttonNumber)
	{
		Debug.Log ("UpdateCursor checking " + playerNumber + " " + buttonNumber + " " + playerSelectedActions[playerNumber-1]);
		// Don't update a player's cursor after they make a selection.
		if (playerSelectedActions [playerNumber - 1] >= 0) {
			return;
		}
		Debug.Log ("UpdateCursor doing " + playerNumber + " " + buttonNumber);
		animatedButtons [buttonNumber].OnHighlight (playerNumber, false);
		playerButtonIndex[playerNumber-1] = buttonNumber;
		UpdateCursors (playerNumber, null, animatedButtons [buttonNumber]);
	}

	/// <summary>
	/// The first click while typing only skips to the full text, without the mouse checks. Later
	/// clicks confirm a one-response line by voting button 1 for the mouse player.
	/// </summary>
	public void OnDialogueBoxClicked()
	{
		if( AnimatingText == true ) {
			AnimatingText = false;
			return;
		}
		Debug.Log("DialogueBox clicked");

		if( !CheckMouseInputValid() )
			return;

		if( AnimatingText == false && responseList.Count == 1 ) {
			int mousePlayerNumber = PlayerManager.MousePlayerNumber;
			OnSelectionMade(mousePlayerNumber, 1);
		}
	}

	// Verify the mouse is the right player, that we have an active selection panel, and that the cursors are actually controlled by the mouse.
	private bool CheckMouseInputValid() {
		if( PlayerManager.MousePlayer == null )
			// If we don't have a mouse player, we don't want to make any selection. The mouse player will always be the local one.
			return false;

		// In a single-player choice the mouse counts only when it belongs to the dominant player;
		// the checks after that wait for typing, the startup delay, a finished vote and
		// transitions on animator layer 0.
		if( !isTeamChoice && dominantPlayer != PlayerManager.MousePlayerNumber ) {
			Debug.Log("Not the mouse player");
			return false;
		}

		if ( AnimatingText == true ) {
			Debug.Log("Text still animating");
			return false;
		}

		if (startUpTimer < startUpDelay) {
			Debug.Log("Start up anim still playing");
			return false;
		}

		if (blockAllInput) {
			Debug.Log("All inputs blocked");
			return false;
		}

		if (dialogueAnimator.IsInTransition (0)) {
			Debug.Log("Animator in transition");
			return false;
		}

		return true;
	}
}
