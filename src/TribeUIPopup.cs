/*
 * Positions a popup over a scene object found by campActionName and fills its three labels.
 * ShowPopup takes the object's world position one unit higher, turns it into screen pixels
 * measured from the screen centre and scales them to a 1920 by 1080 layout; y is also scaled by
 * UIManager.YScale.
 */
using UnityEngine;
using UnityEngine.UI;



public class TribeUIPopup : MonoBehaviour
{
	public Text actionText;
	public Text structureText;
	public Text bonusText;

	[SerializeField]
	private string campActionName;
	[SerializeField]
	private Vector2 worldPos;

	private Transform target;
	private RectTransform rect;

	public void ShowPopup()
	{
		gameObject.SetActive(true);

		target = GameObject.Find(campActionName).transform;
		rect = GetComponent<RectTransform>();

		Vector3 worldToScreenPoint = target.position;

        // For example, on a 960-pixel-wide camera xScale is 2, so a point 100 pixels right of
        // centre ends at x = 200.
        float xScale = 1920f / Camera.main.pixelWidth;
        float yScale = 1080f / Camera.main.pixelHeight;

		Vector2 converted = (Vector2)(Camera.main.WorldToScreenPoint(worldToScreenPoint - new Vector3(0, -1)) - new Vector3(Camera.main.pixelWidth, Camera.main.pixelHeight) / 2f);

        converted.x *= xScale;
        converted.y *= yScale * UIManager.YScale;

		Debug.Log(rect.anchoredPosition + " => " + converted);
		rect.anchoredPosition = converted;
	}

	public void UpdateText(string action, string structure, string bonus)
	{
		actionText.text = action;
		structureText.text = structure;
		bonusText.text = bonus;
	}
}
