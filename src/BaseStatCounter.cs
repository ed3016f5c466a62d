/*
 * Draws one player's stat bar. SetAmount sets the Image fill to current divided by max and places
 * tick marks every tickInterval units along the bar, reusing marks it has already created. Init
 * binds the stats of the player in slot playerNumber - 1 and disables the component when that slot
 * is empty.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class BaseStatCounter : MonoBehaviour {
    protected BaseStatData bsd;
    protected Image image;
    public int playerNumber = 1;
    public int tickInterval = 10;

    public RectTransform tickPrefab;
    private List<RectTransform> ticks = new List<RectTransform>();

    protected void SetAmount(int current, int max)
    {
        float percent = (float)current / max;
        if (image != null)
        {
            image.fillAmount = percent;
        }

        // Using max - 1 keeps a tick off the bar's end. With max 50 and interval 10 there are 4
        // ticks at 10, 20, 30 and 40; on a bar 200 wide they sit at -60, -20, 20 and 60.
        int amt = (max - 1) / tickInterval;
        while (ticks.Count < amt) {
            RectTransform rt = Instantiate(tickPrefab);
            rt.SetParent(transform);
            rt.localScale = Vector3.one;
            ticks.Add(rt);
        }

        var delta = image.rectTransform.sizeDelta.x;
        var start = -delta/2;
        for (int i = 0; i < ticks.Count; i++) {
            ticks[i].gameObject.SetActive(i < amt);
            if (i < amt)
                ticks[i].localPosition = new Vector3(start + delta * ((i+1) * tickInterval) / max, 0, 0);
        }
    }

	// Use this for initialization
	void Start () {
        Init();
        image = GetComponent<Image>();
	}

    public void Init()
    {
        PlayerData pData = PlayerManager.GetPlayerInSlot(playerNumber - 1);
        if (pData != null)
            bsd = pData.stats;
        else
            enabled = false;
    }
}
