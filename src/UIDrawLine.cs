// A straight UI line between two points of the world-map canvas: a thin RectTransform stretched and turned from start to end.
using UnityEngine;

public class UIDrawLine : MonoBehaviour
{
	public float thickness = 4f;

	public void SetPoints(Vector2 start, Vector2 end)
	{
		RectTransform rt = GetComponent<RectTransform>();
		Vector2 delta = end - start;
		rt.anchoredPosition = (start + end) * 0.5f;
		rt.sizeDelta = new Vector2(delta.magnitude, thickness);
		rt.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(delta.y, delta.x) * Mathf.Rad2Deg);
	}
}
