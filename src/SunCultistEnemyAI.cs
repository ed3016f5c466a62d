/*
 * Every frame, any player's cheer press fires the CheerStun animator trigger before the base enemy
 * update runs.
 */
using UnityEngine;
using UnityEngine.Networking;

public class SunCultistEnemyAI : BasicEnemyAI
{
    protected override void Update()
    {
        for (int i = 0; i < GameManager.playerInput.Length; i++)
        {
            if (GameManager.playerInput[i].CheerPressed)
            {
                animator.SetTrigger("CheerStun");
            }
        }

        base.Update();
    }
}
