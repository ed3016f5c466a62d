// A themed branch off the main route: its conditions, how many empty nodes it has and the chunks along it.
using System;
using System.Collections.Generic;

[Serializable]
public class ThemedSideRoute
{
	public List<MHCondition> conditions = new List<MHCondition>();
	public int minEmptyNodes;
	public int maxEmptyNodes;
	public List<MapElementInfo> pathChunks = new List<MapElementInfo>();
}
