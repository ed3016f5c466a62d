/*
 * Holds the four arena quadrants for the Storm God fight. Quadrants 1 and 4 are adjacent to 2 and
 * 3, so each teleport moves the boss between these two groups.
 */
using UnityEngine;

public class StormGodQuadrants : MonoBehaviour
{

    public GameObject quadrant1;
    public GameObject quadrant2;
    public GameObject quadrant3;
    public GameObject quadrant4;

    [HideInInspector]
    public GameObject currentQuadrant;



    public GameObject[] getAdjacentQuadrants()
    {
        GameObject[] retVal = new GameObject[2];

        if (currentQuadrant == quadrant1 || currentQuadrant == quadrant4)
        {
            retVal[0] = quadrant2;
            retVal[1] = quadrant3;
        }
        else if (currentQuadrant == quadrant2 || currentQuadrant == quadrant3)
        {
            retVal[0] = quadrant1;
            retVal[1] = quadrant4;
        }

        // If currentQuadrant is unset or matches none of the four, both entries stay null.
        return retVal;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
