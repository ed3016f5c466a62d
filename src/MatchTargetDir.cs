/*
 * Turns this object about its local X axis every frame to the signed angle of the movement input,
 * measured from the right.
 */
using UnityEngine;

public class MatchTargetDir : MonoBehaviour
{
    public BaseMovementManager bmm;
	
	// Update is called once per frame
	void Update () {
        if (bmm)
        {
            Vector2 dir = bmm.MovementInput;
            float angle = Vector2.Angle(Vector2.right, dir.normalized);
            if (dir.y < 0)
                angle = -angle;
            this.transform.localEulerAngles = new Vector3(angle, this.transform.localEulerAngles.y, 0);
        }
	}
}
