/*
 * Holds a structure's action and name labels, which UpdateText overwrites while logging the new
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

public class TribeUIStructure : MonoBehaviour
{
    public Text actionText;
    public Text structureText;

    public void UpdateText(string action, string structure)
    {
        Debug.Log(name + ": Updating popup (" + action + ", " + structure);

        actionText.text = action;
        structureText.text = structure;
    }
}
