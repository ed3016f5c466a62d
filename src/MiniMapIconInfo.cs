// An icon to draw on the minimap at a map position.
using UnityEngine;

public class MiniMapIconInfo
{
	public Vector2 coords;
	public Sprite icon;

	public MiniMapIconInfo(Vector2 coords, Sprite icon)
	{
		this.coords = coords;
		this.icon = icon;
	}
}
