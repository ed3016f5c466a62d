/*
 * Optional setup for a spawned effect: it can parent itself to the character and rotate to the
 * character's animator MoveX/MoveY direction.
 */
using UnityEngine;

public class SpawnedSkillEffect : MonoBehaviour
{
    public bool parentToCharacter;
    public bool matchDirection;

    public void Init(BaseMovementManager bmm)
    {
        if (parentToCharacter)
        {
            transform.parent = bmm.transform;
        }

        if (matchDirection)
        {
            Vector2 direction = new Vector2(bmm.animator.GetFloat("MoveX"), bmm.animator.GetFloat("MoveY"));
            // Vector2.Angle gives an unsigned 0–180 angle from straight down. Negating it for
            // leftward directions gives a signed z rotation, e.g. facing (-1,0) yields -90.
            float angle = Vector2.Angle(-Vector2.up, direction);
            if (direction.x < 0)
            {
                angle *= -1;
            }

            transform.localEulerAngles = new Vector3(0, 0, angle);

        }

    }
}
