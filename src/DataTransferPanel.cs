/*
 * Shows network traffic rates in a debug overlay. Outside debug builds the object destroys itself;
 * otherwise a coroutine refreshes three labels once per second. Each tick sums the byte counts
 * from every client in NetworkClient.allClients and shows the change since the previous tick,
 * divided by 1024.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class DataTransferPanel : MonoBehaviour
{
    public Text inText;
    public Text outText;
    public Text totalText;

    private void Start()
    {
        if (!Debug.isDebugBuild)
        {
            Destroy(gameObject);
            return;
        }
        StartCoroutine(UpdateTexts());
    }

    // Update is called once per frame
    void Update()
    {

    }

    IEnumerator UpdateTexts()
    {
        inText.text = "In: " + 0 + " kb/s";
        outText.text = "Out: " + 0 + " kb/s";
        totalText.text = "Total: " + 0 + " kb/s";
        // Receives the message counts from the stats calls, and those values are never read.
        int msgs = 0;
        int bytesIn = 0;
        int bytesOut = 0;
        int lastBytesIn = 0;
        int lastBytesOut = 0;
        while (true)
        {
            yield return new WaitForSeconds(1);
            if (NetworkClient.active)
            {
                // Keeps the previous tick's sums so the difference below covers the last second;
                // for example, incoming sums of 10240 and then 20480 show "In: 10 kb/s".
                lastBytesIn = bytesIn;
                lastBytesOut = bytesOut;
                bytesIn = 0;
                bytesOut = 0;
                foreach (NetworkClient client in NetworkClient.allClients)
                {
                    if (client == null) { continue; }
                    int tempBytesIn = 0;
                    int tempBytesOut = 0;
                    client.GetStatsIn(out msgs, out tempBytesIn);
                    client.GetStatsOut(out msgs, out msgs, out tempBytesOut, out msgs);
                    bytesIn += tempBytesIn;
                    bytesOut += tempBytesOut;
                }
                inText.text = "In: " + (bytesIn - lastBytesIn) / 1024f + " kb/s";
                outText.text = "Out: " + (bytesOut - lastBytesOut) / 1024f + " kb/s";
                totalText.text = "Total: " + ((bytesIn - lastBytesIn) / 1024f + (bytesOut - lastBytesOut) / 1024f) + " kb/s";
            }
            else
            {
                // With no active client the labels read zero, while the stored sums keep their
                // last values for the next active tick.
                inText.text = "In: " + 0 + " kb/s";
                outText.text = "Out: " + 0 + " kb/s";
                totalText.text = "Total: " + 0 + " kb/s";
            }
        }
    }

}
