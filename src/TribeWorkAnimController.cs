/*
 * Shows the character animation matching a player's class at a building's work spot, and hides it
 * again when tribe management ends.
 */
using UnityEngine;

public class TribeWorkAnimController : MonoBehaviour {

    public GameObject[] characterAnimators;
    private Animator animator = null;
    public SpeechBubble speechBubble;
    public string emotion;


    public void PlayAnim(PlayerClass playerClass, string animName)
    {
        // Only the child whose array index equals the class's enum value is activated and becomes
        // the animator; all others are hidden. Deactivate hides only that last chosen one.
        int playerClassNum = (int)playerClass;
        for (int i = 0; i < characterAnimators.Length; i++)
        {
            if (i == playerClassNum)
            {
                animator = characterAnimators[i].GetComponent<Animator>();
                characterAnimators[i].SetActive(true);
                
            }
            else
            {
                characterAnimators[i].SetActive(false);
            }
        }
        Debug.Log("Attempting to play " + animName);
        animator.Play(animName);
        if (speechBubble)
        {
            speechBubble.ShowSpeechBubble(emotion);
        }
    }

	public void Deactivate()
	{
		if (animator)
			animator.gameObject.SetActive(false);
	}
}
