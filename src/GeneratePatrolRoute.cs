/*
 * Generates random patrol waypoints around this object as children of a new holder object. Each
 * candidate lies on a ring between minRange and maxRange from the centre and is rejected if any
 * collider is within 0.3 units. After the first point, a candidate is also rejected unless it is
 * farther than minRange from every accepted point. A point that fails twenty attempts is dropped,
 * so fewer than count points may be added.
 */
using UnityEngine;
using System.Collections.Generic;

public class GeneratePatrolRoute : MonoBehaviour {

    public List<Transform> patrolPoints;
    public float minRange = 1.5f;
    public float maxRange = 3f;
    // Use this for initialization
    void Start () {
    
    }
    
    /// <summary>
    /// Generate a series of numbered waypoints around this object.
    /// </summary>
    public void GeneratePatrolPoints(int count, float minDistBetweenObjects, float maxDistFromCenter)
    {
        Transform tempParent = new GameObject(gameObject.name + " Patrol Points").transform;
        tempParent.position = transform.position;

        foreach(Transform tempTransform in patrolPoints)
        {
            // The previous points' objects and their holder are destroyed before the list is emptied.
            if (tempTransform.parent != null && tempTransform.parent.name == gameObject.name + " Patrol Points")
            {
                Object.Destroy(tempTransform.parent.gameObject);
            }
            Object.Destroy(tempTransform.gameObject);
        }

        patrolPoints.Clear();

        for (int i = 0; i < count; i++)
        {
            Transform tempTransform = new GameObject().transform;
            tempTransform.parent = tempParent;
            tempTransform.name = "Point " + i;
            float tempDist = 0;
            Collider2D[] hitColliders;
            bool reassignPoint = false;
            int attempts = 0;

            do
            {
                // A random direction from the square is normalized, then scaled to a distance
                // between minRange and maxRange. For example, (0.3, 0.4) becomes (0.6, 0.8), and
                // at distance 2 the offset is (1.2, 1.6).
                Vector3 point = transform.position + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0f).normalized * Random.Range(minRange, maxRange);
                hitColliders = Physics2D.OverlapCircleAll (point, 0.3f);
                if (hitColliders.Length == 0)
                {
                    // The transform moves only when the spot is free. The spacing check below uses
                    // its current position, which may still be an earlier candidate or the world
                    // origin where it was created.
                    tempTransform.position = point;
                }

                if (i == 0)
                {
                    reassignPoint = true;
                }
                else
                {
                    // reassignPoint ends true only if every accepted point is farther than
                    // minRange. The first point that is too close sets it false and stops the
                    // check.
                    for (int k=0; k<patrolPoints.Count; k++)
                    {
                        tempDist = Vector3.Distance(tempTransform.transform.position, patrolPoints[k].transform.position);
                        if (tempDist > minRange)
                        {
                            reassignPoint = true;
                        }
                        else
                        {
                            reassignPoint = false;
                            break;
                        }
                    }
                }
                attempts++;
                if (attempts >= 20)
                {
                    break;
                }
            } while (tempDist > maxRange || hitColliders.Length > 0 || !reassignPoint);

            // The point is kept if its last attempt succeeded; otherwise its object is destroyed.
            if (!(tempDist > maxRange || hitColliders.Length > 0 || !reassignPoint))
            {
                patrolPoints.Add(tempTransform);
            }
            else
            {
                Object.Destroy(tempTransform.gameObject);
            }
        }

    }
}
