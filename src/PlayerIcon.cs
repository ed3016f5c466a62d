// A player's figure on the tribe map: animated with the player's UI animator and placed on the plot they stand on.
using UnityEngine;
using UnityEngine.UI;

public class PlayerIcon : MonoBehaviour
{
	public Animator animator;
	public Image numberImage;
	public Text numberText;

	public void Initialize(RuntimeAnimatorController controller)
	{
		if (animator == null)
			animator = GetComponent<Animator>();
		if (animator != null)
			animator.runtimeAnimatorController = controller;
	}

	public void HidePlayerIcon()
	{
		gameObject.SetActive(false);
	}

	public void ShowPlayerIcon(int playerNumber, Transform target, string trigger)
	{
		gameObject.SetActive(true);
		if (target != null)
			transform.position = target.position;
		PlayerData pData = PlayerManager.GetPlayerInSlot(playerNumber - 1);
		if (numberImage != null && pData != null)
			numberImage.color = pData.color;
		if (numberText != null)
			numberText.text = playerNumber.ToString();
		if (animator != null && !string.IsNullOrEmpty(trigger))
			animator.SetTrigger(trigger);
	}
}
