/*
 * Moves a wind object in one of two ways. By default it gets a single physics push and is reset to
 * its start every duration seconds. After StartWindWithEndPos, it instead moves between two points
 * and loops.
 */
using UnityEngine;

public class Wind : MonoBehaviour
{
    public float speed = 200;
    public Vector2 direction = new Vector2(1, 0);
    public float duration = 10f;

    Vector2 origin;
    Vector2 endPos;
    float currentDuration;
    public bool setEndPosition = false;

    Rigidbody2D rb2D;
    Transform thisTransform;

    // Use this for initialization
    void Start()
    {
        rb2D = GetComponent<Rigidbody2D>();
        origin = transform.localPosition;
        thisTransform = transform;

        rb2D.AddForce(direction * speed);
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        if (setEndPosition)
        {
            // Here currentDuration is a fraction from 0 to 1. With a duration of 10 and a 0.02 s
            // step, it rises by 0.002 per step, so one pass takes 10 seconds before wrapping back
            // to the start.
            currentDuration += Time.deltaTime / duration;
            thisTransform.position = Vector3.Lerp(origin, endPos, currentDuration);

            if (currentDuration >= 1f)
            {
                currentDuration = 0f;
            }
        }
        else
        {
            currentDuration += Time.deltaTime;

            if (currentDuration >= duration)
            {
                currentDuration = 0f;
                transform.localPosition = origin;
            }
        }

    }

    public void StartWindWithEndPos(Vector3 _startPos, Vector3 _endPos)
    {
        setEndPosition = true;
        origin = _startPos;
        endPos = _endPos;
        rb2D = GetComponent<Rigidbody2D>();
        if (rb2D)
        {
            rb2D.velocity = Vector2.zero;
        }
        currentDuration = 0f;
        // Removing the body stops physics from pulling against the interpolated position.
        Destroy(rb2D);
    }
}
