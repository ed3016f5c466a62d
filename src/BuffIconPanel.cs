/*
 * Builds the buff icon row for one player. Init clears the old icons, subscribes AddBuffIcon to
 * the player's buff events and creates icons for the long-term buffs the player already has.
 * AddBuffIcon instantiates the prefab, initialises it for a long-term or short-term buff and
 * connects the buff's update and deactivate events to the new icon.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuffIconPanel : MonoBehaviour {

    [SerializeField]
    GameObject prefab;

    public void SetupLongTermBuff(PlayerData pData)
    {
    }

    public void Init(PlayerControls pc)
    {
        // Clears the old icons; Destroy takes effect at the end of the frame.
        foreach(Transform child in transform)
        {
            GameObject.Destroy(child.gameObject);
        }

        if (pc)
        {
            // Removing the listener first keeps repeated Init calls from subscribing it twice.
            pc.pData.longTermBuffAdded.RemoveListener(AddBuffIcon);
            pc.pData.longTermBuffAdded.AddListener(AddBuffIcon);
            pc.activeEffectAdded.RemoveListener(AddBuffIcon);
            pc.activeEffectAdded.AddListener(AddBuffIcon);
            foreach (LongTermBuffEffect buff in pc.pData.longTermBuffs)
            {
                AddBuffIcon(buff);
            }
        }
        else
        {
            Debug.LogError("Player controls is missing!");
        }
        
    }

    public void AddBuffIcon(ActiveEffect buff)
    {
        GameObject newIcon = GameObject.Instantiate(prefab);
        RectTransform rt = newIcon.GetComponent<RectTransform>();
        rt.SetParent(transform);
        rt.transform.localScale = Vector3.one;
        BuffIcon buffIcon = newIcon.GetComponent<BuffIcon>();
        // Only an object whose runtime type is exactly LongTermBuffEffect takes the long-term
        // path; every other effect is cast to BuffEffect.
        if (buff.GetType() == typeof(LongTermBuffEffect))
        {
            Debug.Log("Adding a long term buff icon!");
            buffIcon.InitLongTerm(buff as LongTermBuffEffect);
        }
        else
        {
            buffIcon.InitShortTerm(buff as BuffEffect);
        }
        // The icon refreshes its text on each update and destroys itself when the buff
        // deactivates.
        buff.updateEvent.AddListener(buffIcon.OnBuffUpdate);
        buff.deactivateEvent.AddListener(buffIcon.OnBuffRemoved);
    }

}
