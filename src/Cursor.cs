/*
 * Shows or hides the selection highlight image of a cursor.
 */
using UnityEngine;
using UnityEngine.UI;

public class Cursor : MonoBehaviour
{
    public Image selectedImage;

    public void Select(bool isSelected = true){
        selectedImage.enabled = isSelected;
    }
}
