/*
 * Each time the panel is enabled, it counts the active constellations across the static and
 * dynamic lists and how many of them have their meta flag above zero, then shows the found count
 * and "/total". Inactive entries are left out of both numbers. With three active entries, two of
 * them flagged, the texts read "2" and "/3".
 */
using UnityEngine;
using UnityEngine.UI;

// Panel that displays total number of constellations discovered
public class ConstellationCounterPanel : MonoBehaviour {
    public Text counterText;
    public Text totalText;
    public MetaUnlockData metaUnlockData;

    // Use this for initialization
    private void OnEnable() {
        // GET NUMBER OF CONSTELLATIONS DISCOVERED & Total
        int totalState = 0;
        int count = 0;

        // Static Constellations
        foreach (ConstellationData cn in metaUnlockData.staticConstellations) {
            // Note: This is how we check if well toggle the constellation off!
            if (!cn.isActive) { continue; }

            totalState += 1;
            if (EventFlagManager.GetMetaFlag(cn.flag.ToString()) > 0) {
                count += 1;
            }
        }

        // Dynamic Constellations
        foreach (ConstellationData cn in metaUnlockData.constellations) {
            // Note: This is how we check if well toggle the constellation off!
            if (!cn.isActive) { continue; }

            totalState += 1;
            if (EventFlagManager.GetMetaFlag(cn.flag.ToString()) > 0) {
                count += 1;
            }
        }

        counterText.text = "" + count;
        totalText.text = "/" + totalState;
    }
}
