// Lets one player scroll a panel's content with up and down.
using UnityEngine;

public class ScrollBarInputReader : MonoBehaviour
{
	public int playerNumber;
	public RectTransform content;
	public float minY;
	public float maxY = 1000f;

	/// <summary>
	/// target is the clamped height the content eases toward, and velocity is the smoothing state
	/// that BasePanel.SmoothScroll carries between frames through ref.
	/// </summary>
	float target, velocity;

	/// <summary>
	/// Starting target at the content's current height keeps it from jumping when the component is
	/// enabled.
	/// </summary>
	void OnEnable()
	{
		if (content != null)
			target = content.anchoredPosition.y;
	}

	void Update()
	{
		// playerNumber is 1-based, so 1 reads slot 0, and any value outside 1 to
		// playerInput.Length reads nothing.
		if (content == null || playerNumber < 1 || playerNumber > GameManager.playerInput.Length)
			return;
		MenuInput input = GameManager.GetPlayerSlotMenuInput(playerNumber - 1);
		if (input.Up)
			target -= BasePanel.ScrollSpeed;
		if (input.Down)
			target += BasePanel.ScrollSpeed;
		target = Mathf.Clamp(target, minY, maxY);
		Vector2 pos = content.anchoredPosition;
		pos.y = BasePanel.SmoothScroll(pos.y, target, ref velocity);
		content.anchoredPosition = pos;
	}
}
