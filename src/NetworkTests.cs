/*
 * Polls Unity's legacy Network.TestConnection each frame until it is determined, then prints the
 * result once.
 */
using UnityEngine;
using System.Collections;

public class NetworkTests : MonoBehaviour
{
	// Use this for initialization
	IEnumerator Start ()
	{
		while (Network.TestConnection () == ConnectionTesterStatus.Undetermined) {
			yield return null;
		}
		ConnectionTesterStatus c = Network.TestConnection ();
		print ("Connection status: " + c);
	}

	// Update is called once per frame
	void Update ()
	{

	}
}
