/*
 * Toggles the IP text between shown and hidden by swapping which UI objects are visible, and saves
 * the choice to PlayerPrefs under "ShowIP" so that Start can restore a hidden state on the next
 * run.
 */
using UnityEngine;
using UnityEngine.UI;

public class ShowTextToggle : MonoBehaviour
{
    public GameObject slashObj;
    public GameObject noIPText;
    public Text withIPText;

    [SerializeField]
    bool showIP = true;

    // Use this for initialization
    void Start()
    {
        // The serialized default is shown, so a single toggle turns a stored 0 back into the
        // hidden state. A missing key leaves the text shown.
        if (PlayerPrefs.HasKey("ShowIP") && PlayerPrefs.GetInt("ShowIP") == 0)
        {
            OnToggleShowIP();
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void OnToggleShowIP()
    {
        showIP = !showIP;
        slashObj.SetActive(!showIP);
        noIPText.SetActive(!showIP);
        withIPText.enabled = showIP;

        // Writes 1 for shown and 0 for hidden, which is the value Start checks.
        PlayerPrefs.SetInt("ShowIP", showIP ? 1 : 0);
    }
}
