// Which chunks to place: a tag search (after the map's theme tag), conditions, a count range and an optional fixed point on the path.
using System;
using System.Collections.Generic;

[Serializable]
public class MapElementInfo
{
	public string tagsSearch = "";
	public List<MHCondition> conditions = new List<MHCondition>();
	public int min = 1;
	public int max = 1;
	public bool specifyPositionOnPath;
	// 0 = start of the path, 1 = end, else the fraction along it.
	public float pointOnPath;
}
