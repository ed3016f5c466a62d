/*
 * Holds the pointer objects for every player slot behind a static instance set in Awake. All
 * pointers are hidden on Start and on enable, and UpdatePointers shows a pointer only for players
 * whose stats mark them dead, tinted with that player's colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DeathTotemPointerManager : MonoBehaviour
{
    public static DeathTotemPointerManager instance;

    public List<GameObject> pointers = new List<GameObject>();

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        Init();
    }

    void Enabled()
    {
        Init();
    }

    private void OnEnable()
    {
        Enabled();
    }

    void Init()
    {
        for (int i = 0; i < pointers.Count; i++)
        {
            pointers[i].SetActive(false);
        }
    }

    public static void UpdatePointers()
    {
        foreach (PlayerData player in PlayerManager.Players)
        {
            // playerNumber is 1-based, so player 3 uses pointers[2]; the list needs an entry for
            // each slot in use.
            int slot = player.playerNumber - 1;
            instance.pointers[slot].SetActive(player.stats.dead);
            instance.pointers[slot].GetComponent<Image>().color = player.color;
        }
    }

    public static void SetPointersActive(bool active)
    {
        for (int i = 0; i < instance.pointers.Count; i++)
        {
            instance.pointers[i].SetActive(active);
        }
    }
}
