// Follows the mouse for the menus: which player owns the mouse, and whether the pointer is in use (moved or clicked lately).
using UnityEngine;

public class MouseManager : MonoBehaviour
{
	public int mousePlayerNumber;
	public bool cursorVisible;
	// Seconds without mouse movement after which the pointer is hidden.
	public float hideAfter = 3f;

	Vector3 lastPosition;
	float idleTime;

	void Update()
	{
		mousePlayerNumber = PlayerManager.Instance != null ? PlayerManager.MousePlayerNumber : 0;
		Vector3 position = Input.mousePosition;
		bool used = position != lastPosition || Input.GetMouseButton(0) || Input.GetMouseButton(1);
		lastPosition = position;
		idleTime = used ? 0f : idleTime + Time.unscaledDeltaTime;
		cursorVisible = idleTime < hideAfter;
	}
}
