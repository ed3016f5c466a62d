// The options menu: volume, resolution, vertical sync, full screen, difficulty and language rows, a key-binding button
// and a back button, driven by the system menu input. Changes apply at once; leaving saves them. The hub locks the players
// to menus before it opens its options, so leaving them there gives the players their input back.
using System.Collections.Generic;
using UnityEngine;

public class OptionsPanel : BasePanel
{
	public KeyBindingPanel keybindingPanel;
	public OptionsScrollingSelector masterVolume, musicVolume, sfxVolume;
	public OptionsScrollingSelector resolution, verticalSync, fullScreen, difficulty, language;
	public AnimatedButton keybindingButton;
	public AnimatedButton backButton;

	const int VolumeSteps = 10;
	int openedFrame;

	public override void ShowWindow()
	{
		gameObject.SetActive(true);
		openedFrame = Time.frameCount;
		// Builds 11 labels for steps 0 to 10: step 3 gives 3 * 100 / 10 = 30, so "30%"; the
		// integer division is exact because VolumeSteps divides 100.
		List<string> steps = new List<string>();
		for (int i = 0; i <= VolumeSteps; i++)
			steps.Add((i * 100 / VolumeSteps) + "%");
		List<string> offOn = new List<string> { "Off", "On" };
		// Volume, resolution and language rows need the SettingsManager instance; vertical sync,
		// full screen and difficulty are filled from static state or QualitySettings even without
		// it.
		if (SettingsManager.instance != null)
		{
			Fill(masterVolume, steps, VolumeStep("MasterVolume"));
			Fill(musicVolume, steps, VolumeStep("MusicVolume"));
			Fill(sfxVolume, steps, VolumeStep("SFXVolume"));
			Fill(resolution, SettingsManager.GetValidResolutions(), SettingsManager.resolutionIndex);
			Fill(language, SettingsManager.instance.languages, SettingsManager.languageIndex);
		}
		Fill(verticalSync, offOn, QualitySettings.vSyncCount != 0 ? 1 : 0);
		Fill(fullScreen, offOn, SettingsManager.WantsFullScreen ? 1 : 0);
		Fill(difficulty, new List<string> { "Easy", "Normal", "Hard" }, SettingsManager.DifficultyIndex);

		foreach (AnimatedButton ab in animatedButtons)
			ab.OnReset();
		// Every opening starts on the first row, whatever was highlighted the last time.
		systemPlayerIndex = 0;
		if (animatedButtons.Count > 0)
			animatedButtons[0].OnHighlight(0, true);
	}

	static void Fill(OptionsScrollingSelector selector, List<string> options, int index)
	{
		if (selector != null)
			selector.UpdateOptions(options, index);
	}

	// The mixer holds volume * 48 - 48 dB (see SettingsManager).
	static int VolumeStep(string parameter)
	{
		float db;
		if (SettingsManager.instance.masterMixer == null || !SettingsManager.instance.masterMixer.GetFloat(parameter, out db))
			return VolumeSteps;
		// Turns the stored dB back into a step: (db + scale) / scale is the 0..1 volume, times 10,
		// rounded. At db = -scale / 2 that gives 0.5 and step 5. A missing mixer or parameter
		// reads as step 10, full volume, and the clamp keeps any other reading within 0..10.
		return Mathf.Clamp(Mathf.RoundToInt((db + SettingsManager.MASTER_VOLUME_SCALE) / SettingsManager.MASTER_VOLUME_SCALE * VolumeSteps), 0, VolumeSteps);
	}

	protected override void Update()
	{
		// The key-binding panel takes the input while it is open; the press that opened this panel is not reused.
		if (Time.frameCount == openedFrame || (keybindingPanel != null && keybindingPanel.gameObject.activeSelf))
			return;
		UpdateSystemInput();
	}

	public override void UpdateSystemInput()
	{
		MenuInput input = GameManager.GetSystemMenuInput();
		if (animatedButtons.Count == 0)
			return;
		// selector is null on a plain button row such as key binding or back, so Left and Right
		// there fall through to the base navigation.
		OptionsScrollingSelector selector = animatedButtons[systemPlayerIndex] as OptionsScrollingSelector;
		if (input.Cancel)
		{
			UIManager.PlayCancelSound();
			CloseWindowApplyChanges();
		}
		else if (selector != null && (input.Left || input.Right))
		{
			// Right steps +1 and Left -1; when both are pressed, Right wins.
			selector.OnScroll(input.Right ? 1 : -1);
			Apply(selector);
		}
		else
		{
			base.UpdateSystemInput();
		}
	}

	public override void OnSelectionMade(int playerNumber, int buttonNumber)
	{
		AnimatedButton button = animatedButtons[buttonNumber];
		UIManager.PlayConfirmSound();
		if (button == keybindingButton && keybindingPanel != null)
		{
			gameObject.SetActive(false);
			keybindingPanel.ShowWindow();
		}
		else if (button == backButton)
		{
			CloseWindowApplyChanges();
		}
		else if (button is OptionsScrollingSelector)
		{
			((OptionsScrollingSelector)button).OnScroll(1);
			// Confirming a setting row steps it one to the right with wrap-around and then applies
			// it, so repeated presses cycle the choices.
			Apply((OptionsScrollingSelector)button);
		}
	}

	void Apply(OptionsScrollingSelector s)
	{
		// Worked out for every row but used only by the three volume rows: step 7 gives 0.7.
		float volume = s.selectedIndex / (float)VolumeSteps;
		if (s == masterVolume)
			SettingsManager.SetMasterVolume(volume);
		else if (s == musicVolume)
			SettingsManager.SetMusicVolume(volume);
		else if (s == sfxVolume)
			SettingsManager.SetSFXVolume(volume);
		else if (s == resolution)
			SettingsManager.SetScreenResolution(s.selectedIndex);
		else if (s == verticalSync)
			SettingsManager.SetVerticalSync(s.selectedIndex == 1);
		else if (s == fullScreen)
		{
			SettingsManager.WantsFullScreen = s.selectedIndex == 1;
			SettingsManager.SetScreenResolution(SettingsManager.resolutionIndex);
		}
		else if (s == difficulty)
			SettingsManager.DifficultyIndex = s.selectedIndex;
		else if (s == language)
			SettingsManager.SetLanguageIndex(s.selectedIndex);
	}

	public void CloseWindowApplyChanges()
	{
		if (SettingsManager.instance != null)
			SettingsManager.Save();
		// Without a GraveyardManager the input access is left as it is.
		if (GraveyardManager.Instance != null)
			PlayerManager.SetGlobalInputAccess(InputAccess.AllowAll);
		CloseWindow();
	}
}
