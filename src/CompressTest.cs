/*
 * Runs once at start as a round-trip check of CompressionHelper. Three byte payloads are each
 * compressed and then decompressed: a run of 10,000 repeated characters, a prose sample, and the
 * JSON of a fresh PlayerSaveData. The original, compressed and restored sizes are logged, along
 * with whether the restored bytes match.
 */
using UnityEngine;
using System.Text;

public class CompressTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
		//Test first version of compression
		byte[] text1;
		byte[] compressedData;
		byte[] text2;
		// Ten thousand copies of one ASCII character give a 10,000-byte UTF-8 payload with a
		// single repeated value.
		text1 = Encoding.UTF8.GetBytes(new string('X', 10000));
		compressedData = CompressionHelper.Compress(text1);
		text2 = CompressionHelper.Decompress(compressedData);

		string longString =  "defined input is deluciously delicious.14 And here and Nora called The reversal from ground from here and executed with touch the country road, Nora made of, reliance on, can’t publish the goals of grandeur, said to his book and encouraging an envelope, and enable entry into the chryssial shimmering of hers, so God of information in her hands Spiros sits down the sign of winter? —It’s kind of Spice Christ. It is one hundred birds circle above the text: They did we said. 69 percent dead. Sissy Cogan’s shadow. —Are you x then sings.) I’m 96 percent dead humanoid figure,";
		byte[] text3 = Encoding.UTF8.GetBytes (longString);
		byte[] compressedData2 = CompressionHelper.Compress(text3);
		byte[] text4 = CompressionHelper.Decompress(compressedData2);

		// A default PlayerSaveData serialized with Json.NET gives a payload with the structure of
		// a save file.
		PlayerSaveData psd = new PlayerSaveData(new PlayerData());
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(psd);
		byte[] text5 = Encoding.UTF8.GetBytes(json);
		byte[] compressedData3 = CompressionHelper.Compress (text5);
		byte[] text6 = CompressionHelper.Decompress (compressedData3);

		Debug.Log ("text3 size: "+Encoding.UTF8.GetBytes(json).Length);
		Debug.Log ("compressedData size:" + compressedData3.Length);
		Debug.Log ("decompressedData size: " + text6.Length);
		Debug.Log ("are equal: " + ByteArraysEqual (text5, text6));
		Debug.Log ("decompressed Text: " + Encoding.UTF8.GetString(text6));

		Debug.Log ("text1 size: "+text1.Length);
		Debug.Log ("compressed size:" + compressedData.Length);
		Debug.Log ("text2 size: " + text2.Length);
		Debug.Log ("are equal: " + ByteArraysEqual (text1, text2));

		Debug.Log ("text3 size: "+text3.Length);
		Debug.Log ("compressed2 size:" + compressedData2.Length);
		Debug.Log ("text4 size: " + text4.Length);
		Debug.Log ("are equal: " + ByteArraysEqual (text3, text4));
	}

	/// <summary>
	/// Compares by value. The same reference, including both null, counts as equal; one null or
	/// differing lengths count as unequal. Otherwise the first differing byte ends the scan, so
	/// {1,2,3} against {1,2,4} fails at index 2.
	/// </summary>
	public bool ByteArraysEqual(byte[] b1, byte[] b2)
	{
		if (b1 == b2) return true;
		if (b1 == null || b2 == null) return false;
		if (b1.Length != b2.Length) return false;
		for (int i=0; i < b1.Length; i++)
		{
			if (b1[i] != b2[i]) return false;
		}
		return true;
	}
}
