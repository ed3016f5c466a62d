// An options row that steps left and right through a list of texts; when tied to a Dropdown it keeps the Dropdown's
// value in step, so the Dropdown's listeners apply the choice.
using System.Collections.Generic;
using UnityEngine.UI;

public class OptionsScrollingSelector : AnimatedButton
{
	public Text optionText;
	public Dropdown dropdown;
	public List<string> options = new List<string>();
	public int selectedIndex;

	public void OnSelectedIndex(int index)
	{
		if (options.Count == 0)
		{
			selectedIndex = 0;
			return;
		}
		selectedIndex = UnityEngine.Mathf.Clamp(index, 0, options.Count - 1);
		if (optionText != null)
			optionText.text = options[selectedIndex];
	}

	public void UpdateOptions(List<string> newOptions, int index)
	{
		options = new List<string>(newOptions);
		OnSelectedIndex(index);
	}

	// Steps by direction (+1 right, -1 left), wrapping around the ends.
	public void OnScroll(int direction)
	{
		if (options.Count == 0)
			return;
		OnSelectedIndex(((selectedIndex + direction) % options.Count + options.Count) % options.Count);
		UIManager.PlayScrollSound();
		if (dropdown != null)
			dropdown.value = selectedIndex;
	}
}
