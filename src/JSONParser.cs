/*
 * Wraps Newtonsoft.Json with one shared settings object. Every loader goes through LoadJSONString,
 * which returns the type's default for empty text, or logs and returns it on a JsonException. File
 * errors are not caught.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

// Reads and writes the game's JSON data: save files, mod folders and text assets.
public static class JSONParser
{
	/// <summary>
	/// Replace makes loaded collections replace the ones created by field initializers instead of
	/// adding to them. Ignore skips reference loops when writing.
	/// </summary>
	static readonly JsonSerializerSettings settings = new JsonSerializerSettings {
		ObjectCreationHandling = ObjectCreationHandling.Replace,
		ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
		Formatting = Formatting.Indented
	};

	public static T LoadJSONString<T>(string json)
	{
		if(string.IsNullOrEmpty(json))
		{
			return default(T);
		}
		try
		{
			return JsonConvert.DeserializeObject<T>(json, settings);
		}
		catch(JsonException e)
		{
			UnityEngine.Debug.LogError("JSONParser: could not read " + typeof(T).Name + ": " + e.Message);
			return default(T);
		}
	}

	public static T LoadJSONFile<T>(string path)
	{
		if(!File.Exists(path))
		{
			UnityEngine.Debug.LogError("JSONParser: no file " + path);
			return default(T);
		}
		return LoadJSONString<T>(File.ReadAllText(path));
	}

	// every file of the folder, in name order; an absent folder gives an empty list
	public static List<T> LoadJSONFiles<T>(string folder)
	{
		List<T> list = new List<T>();
		if(!Directory.Exists(folder))
		{
			return list;
		}

		string[] files = Directory.GetFiles(folder);
		// Ordinal sorting gives a fixed, culture-independent load order.
		System.Array.Sort(files, System.StringComparer.Ordinal);
		foreach(string file in files)
		{
			if(file.EndsWith(".meta"))
			{
				continue;
			}
			// Files that fail to load give null for reference types and are left out.
			T item = LoadJSONFile<T>(file);
			if(item != null)
			{
				list.Add(item);
			}
		}
		return list;
	}

	public static T LoadJSONTextAsset<T>(TextAsset asset)
	{
		if(asset == null)
		{
			return default(T);
		}
		return LoadJSONString<T>(asset.text);
	}

	public static void SaveJSON(string path, object data)
	{
		File.WriteAllText(path, JsonConvert.SerializeObject(data, settings));
	}
}
