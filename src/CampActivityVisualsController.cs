/*
 * Sets up one camp activity scene for a given result and player class. It first turns off every
 * class-specific object, then shows the one poor, average or great group that matches the result.
 * Finally it turns on, in the chosen class's array, the single element whose index equals the
 * result's integer value. Each class array is therefore expected to be ordered the same way as the
 * result values.
 */
using UnityEngine;
using UnityEngine.UI;

public class CampActivityVisualsController : MonoBehaviour
{
    /// <summary>
    /// The three result groups are optional, and each is null-checked before use.
    /// </summary>
    public GameObject poorParent;
    public GameObject averageParent;
    public GameObject greatParent;

    /// <summary>
    /// Per-class arrays indexed by the integer value of CampResult. Every array is walked in
    /// Initialize, so each must be assigned.
    /// </summary>
    public GameObject[] spellbladeParents;
    public GameObject[] witchParents;
    public GameObject[] druidParents;
    public GameObject[] ritualistParents;
    public GameObject[] suncultistParents;
    public GameObject[] songweaverParents;
    public GameObject[] snowdancerParents;

    public void Initialize(string actionName, PlayerClass playerClass, CampResult result)
    {
        // Every class's objects are hidden first, so only the current class's entry can end up
        // visible.
        foreach(GameObject go in spellbladeParents)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in witchParents)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in druidParents)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in ritualistParents)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in suncultistParents)
        {
            go.SetActive(false);
        }

        foreach (GameObject go in songweaverParents)
        {
            go.SetActive(false);
        }

        foreach(GameObject go in snowdancerParents)
        {
            go.SetActive(false);
        }

        Debug.Log("Result is " + result);

        // Only the group matching the result is shown. A result outside these three cases leaves
        // the groups as they were.
        switch (result)
        {
            case CampResult.Poor:
                if(poorParent)
                {
                    poorParent.SetActive(true);
                }
                if (averageParent)
                {
                    averageParent.SetActive(false);
                }
                if (greatParent)
                {
                    greatParent.SetActive(false);
                }
                break;
            case CampResult.Average:
                if (poorParent)
                {
                    poorParent.SetActive(false);
                }
                if (averageParent)
                {
                    averageParent.SetActive(true);
                }
                if (greatParent)
                {
                    greatParent.SetActive(false);
                }
                break;
            case CampResult.Great:
                if (poorParent)
                {
                    poorParent.SetActive(false);
                }
                if (averageParent)
                {
                    averageParent.SetActive(false);
                }
                if (greatParent)
                {
                    greatParent.SetActive(true);
                }
                break;
        }


        // Picks the array for the current class. The loop below reads it without a null check, so
        // the class must be one of these cases.
        GameObject[] controller = null;
        switch(playerClass)
        {
            case PlayerClass.Spellblade:
                controller = spellbladeParents;
                break;
            case PlayerClass.Witch:
                controller = witchParents;
                break;
            case PlayerClass.Druid:
                controller = druidParents;
                break;
            case PlayerClass.Ritualist:
                controller = ritualistParents;
                break;
            case PlayerClass.Songweaver:
                controller = songweaverParents;
                break;
            case PlayerClass.SunCultist:
                controller = suncultistParents;
                break;
            case PlayerClass.Snowdancer:
                controller = snowdancerParents;
                break;
        }

        for(int i = 0; i < controller.Length; i++)
        {
            // For example, if result converts to 1, element 1 is shown and elements 0 and 2 are
            // hidden. An array shorter than the result value shows nothing.
            if(i == (int)result)
            {
                controller[i].SetActive(true);
            }
            else
            {
                controller[i].SetActive(false);
            }
        }
    }
}
