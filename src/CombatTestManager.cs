/*
 * Drives a combat test scene. Escape toggles the encounter selection menu, ShowEncounter spawns
 * the chosen encounter prefab at the origin under the scene parent and hides the menu, and Reset
 * reloads the "CombatTest" level.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class CombatTestManager : MonoBehaviour
{
    public List<GameObject> encounters;

    public GameObject encounterSelectionMenu;
    public GameObject resetButton;
    public bool combatTestStarted = false;

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
		    encounterSelectionMenu.SetActive(!encounterSelectionMenu.activeSelf);
		}
    }

    public void ShowEncounter(int index)
    {
        if(index >= encounters.Count)
        {
            Debug.LogError("Encounters: Index is too high!");
            return;
        }

        Debug.Log("Activating encounter " + index);
        GameObject newEncounter = Instantiate(encounters[index]);
        newEncounter.transform.position = Vector3.zero;
        // Assigning transform.parent keeps the world position, so the encounter stays at the world
        // origin under the scene parent.
        newEncounter.transform.parent = SceneParent.InstanceTransform;

        encounterSelectionMenu.SetActive(false);
    }

    public void Reset()
    {
        GameManager.LoadLevel("CombatTest", string.Empty);
    }
}
