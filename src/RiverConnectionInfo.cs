/*
 * Pairs a mountain hex coordinate with a water hex coordinate and stores only those two
 * references.
 */
using System;

[Serializable]
public class RiverConnectionInfo
{
	public MapCoordinate mountainCoord;

	public MapCoordinate waterCoord;

	public RiverConnectionInfo(MapCoordinate _mountainCoord, MapCoordinate _waterCoord)
	{
		mountainCoord = _mountainCoord;
		waterCoord = _waterCoord;
	}
}
