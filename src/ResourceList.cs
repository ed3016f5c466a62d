/*
 * Asset that stores a list of resource IDs and a list of resource paths, both serialized by Unity.
 */
using UnityEngine;
using System.Collections.Generic;

public class ResourceList : ScriptableObject
{
	[SerializeField]
	public List<string> resourceIDs = new List<string>();
	[SerializeField]
	public List<string> resourcePaths = new List<string>();
}
