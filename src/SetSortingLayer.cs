/*
 * On entering its animator state, sets the object's SpriteRenderer to the chosen sorting layer;
 * that SpriteRenderer must exist.
 */
using UnityEngine;

public class SetSortingLayer : StateMachineBehaviour
{
	public string sortingLayerName;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		animator.gameObject.GetComponent<SpriteRenderer>().sortingLayerName = sortingLayerName;
	}
}
