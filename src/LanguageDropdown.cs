/*
 * Keeps a language dropdown and a scrolling selector in step: Start shows the current language
 * index, UpdateLanguageText forwards the dropdown's value.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LanguageDropdown : MonoBehaviour {

    public Dropdown dropdown;
    public OptionsScrollingSelector selector;

	public void UpdateLanguageText() {
        selector.OnSelectedIndex(dropdown.value);
    }

    void Start () {
        dropdown.value = SettingsManager.GetCurrentLanguageIndex();
	}

    void Update()
    {
        
    }


}
