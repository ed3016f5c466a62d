/*
 * Drives one hex tile's visuals and mouse clicks on the world-map canvas. UpdateTile reads a
 * WorldMapHexInfo and the shared WorldMapManager state (cursor coordinates, selected hexes,
 * confirmations, sprite tables). From these it picks the base and terrain sprites and shows the
 * nameplate, selection circle, modifier icons and confirmation marks. It then moves the layer-2
 * and circle objects into shared containers. SetWaterBorders and DetachWaterEdges handle coast
 * edges. OnTileClicked moves the mouse player's cursor and forwards the choice, through GameSync
 * when it exists. WorldMapManager.instance must exist before any of these run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WorldMapTileInfo : MonoBehaviour
{
	public MapCoordinate coord = new MapCoordinate();

	/// <summary>
	/// One edge object per direction; SetWaterBorders indexes this list by position in its flag
	/// list, so it needs at least as many entries.
	/// </summary>
	public List<GameObject> waterEdges;

	[HideInInspector]
	public WorldTileType tileType;

	public Text locationNameText;

	public Transform nameplateTransform;

	public GameObject AButtonObject;

	/// <summary>
	/// Indexed by player slot, in step with WorldMapManager.selectedHex and confirmedLocation.
	/// </summary>
	public List<Image> confirmationIcons;

	/// <summary>
	/// UpdateTile always touches indexes 0 to 2 while the circle is shown, so three entries are
	/// needed.
	/// </summary>
	public List<Image> modIcons;

	public GameObject modDescritionPlate;

	public Text modDescriptionsText;

	public GameObject waterObject;

	public ButtonSpriteSwapper bss;

	public List<WaterEdgeRandomizer> waterEdgeVariations;

	public GameObject layer2SpriteObject;

	public GameObject selectionCircleSpriteObject;

	/// <summary>
	/// Base layer drawn through the override sprite of the tile's own Image, which is displayed in
	/// place of its assigned sprite.
	/// </summary>
	public Sprite tileSpriteLayer1
	{
		get
		{
			return GetComponent<Image>().overrideSprite;
		}
		set
		{
			GetComponent<Image>().overrideSprite = value;
		}
	}

	/// <summary>
	/// Terrain or location layer, kept on a separate object that UpdateTile moves into a shared
	/// container.
	/// </summary>
	public Sprite tileSpriteLayer2
	{
		get
		{
			return layer2SpriteObject.GetComponent<Image>().overrideSprite;
		}
		set
		{
			layer2SpriteObject.GetComponent<Image>().overrideSprite = value;
		}
	}

	/// <summary>
	/// Works without a circle object: get returns null and set does nothing.
	/// </summary>
	public Sprite spriteSelectionCircle
	{
		get
		{
			if (selectionCircleSpriteObject)
			{
				return selectionCircleSpriteObject.GetComponent<Image>().overrideSprite;
			}
			return null;
		}
		set
		{
			if (selectionCircleSpriteObject)
			{
				selectionCircleSpriteObject.GetComponent<Image>().overrideSprite = value;
			}
		}
	}

	/// <summary>
	/// Rebuilds all visuals from the hex on every call and hides earlier state first, so it can be
	/// called again whenever cursors or confirmations change; playerSlot only picks the nameplate's
	/// button sprites.
	/// </summary>
	public void UpdateTile(WorldMapHexInfo _hex, int playerSlot = 0)
	{
		tileType = _hex.tileType;
		// Water is tested before ground, so a hex with both flags gets the water base; with
		// neither flag the previous base sprite stays.
		if (FlagsHelper.IsSet(tileType, WorldTileType.water))
		{
			tileSpriteLayer1 = WorldMapManager.instance.tileSprites[1];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.ground))
		{
			tileSpriteLayer1 = WorldMapManager.instance.tileSprites[0];
		}
		bool cursorOnLocation = false;
		// A cursor counts only when its hex has this hex's stored coordinate, holds a location and
		// is accessible.
		for (int i = 0; i < WorldMapManager.instance.currentCursorCoordinate.Count; i++)
		{
			if (WorldMapManager.instance.worldMap[WorldMapManager.instance.currentCursorCoordinate[i].x, WorldMapManager.instance.currentCursorCoordinate[i].y].coordinate.x == _hex.coordinate.x && WorldMapManager.instance.worldMap[WorldMapManager.instance.currentCursorCoordinate[i].x, WorldMapManager.instance.currentCursorCoordinate[i].y].coordinate.y == _hex.coordinate.y && WorldMapManager.instance.worldMap[WorldMapManager.instance.currentCursorCoordinate[i].x, WorldMapManager.instance.currentCursorCoordinate[i].y].locationInfo && WorldMapManager.instance.worldMap[WorldMapManager.instance.currentCursorCoordinate[i].x, WorldMapManager.instance.currentCursorCoordinate[i].y].accessable)
			{
				cursorOnLocation = true;
				break;
			}
		}
		if (cursorOnLocation)
		{
			if (nameplateTransform)
			{
				// As the last child of the cursors container, the nameplate draws after the
				// cursors already in it.
				nameplateTransform.SetParent(WorldMapManager.instance.cursorsParent.transform);
				nameplateTransform.SetAsLastSibling();
				nameplateTransform.gameObject.SetActive(true);
				bss.playerSlot = playerSlot;
				bss.SpriteSwap();
			}
		}
		else if (nameplateTransform)
		{
			nameplateTransform.gameObject.SetActive(false);
		}
		// The circle is cleared and hidden up front; only the location branch below can show it
		// again.
		spriteSelectionCircle = null;
		if (selectionCircleSpriteObject)
		{
			selectionCircleSpriteObject.SetActive(false);
		}
		if (_hex.locationInfo)
		{
			tileSpriteLayer2 = _hex.locationInfo.locationSprite;
			// The placeholder names "Random" and "???" show the name generated into the hex; other
			// locations are looked up by asset name under WorldMap/World_Map_Location_Name_.
			if (_hex.locationInfo.locationName == "Random" || _hex.locationInfo.locationName == "???")
			{
				if (locationNameText)
				{
					locationNameText.text = _hex.locationName;
				}
			}
			else
			{
				string locationKey = "WorldMap/World_Map_Location_Name_" + _hex.locationInfo.name;
				if (locationNameText)
				{
					locationNameText.text = I2.Loc.ScriptLocalization.Get(locationKey, false);
				}
			}
			if (selectionCircleSpriteObject)
			{
				// Index 1 for an accessible, unfinished location under a cursor, 0 for one that is
				// only accessible and unfinished, 2 for an accessible completed one; inaccessible
				// locations get no circle.
				if (cursorOnLocation && _hex.accessable && !_hex.completed)
				{
					spriteSelectionCircle = WorldMapManager.instance.selectionCircles[1];
					selectionCircleSpriteObject.SetActive(value: true);
				}
				else if (_hex.accessable && !_hex.completed)
				{
					spriteSelectionCircle = WorldMapManager.instance.selectionCircles[0];
					selectionCircleSpriteObject.SetActive(value: true);
				}
				else if (_hex.accessable && _hex.completed)
				{
					spriteSelectionCircle = WorldMapManager.instance.selectionCircles[2];
					selectionCircleSpriteObject.SetActive(value: true);
				}
				else
				{
					selectionCircleSpriteObject.SetActive(value: false);
				}
			}
			// Modifier icons and text are refreshed only while the circle is visible, so only for
			// accessible locations.
			if (selectionCircleSpriteObject && selectionCircleSpriteObject.activeSelf)
			{
				bool hasMods = false;
				string modDescriptions = string.Empty;
				char separator = '\n';
				// At most three modifiers are shown. Icons hide once the hex is completed, but the
				// text is still built; two mods give "-first\n-second".
				for (int j = 0; j < 3; j++)
				{
					modIcons[j].gameObject.SetActive(j < _hex.mapMods.Count && !_hex.completed);
					if (j < _hex.mapMods.Count)
					{
						modIcons[j].sprite = _hex.mapMods[j].icon;
						if (j > 0)
						{
							modDescriptions += separator;
						}
						string modKey = "WorldMap/Mod_" + _hex.mapMods[j].biomeType.ToString() + "_" + _hex.mapMods[j].description;
						Debug.Log("Key: " + modKey);
						modDescriptions = modDescriptions + "-" + I2.Loc.ScriptLocalization.Get(modKey, false);
						// The WorldMapIconRefresh component is added only once per icon; later
						// calls find it and skip.
						if (!modIcons[j].GetComponent<WorldMapIconRefresh>())
						{
							modIcons[j].gameObject.AddComponent<WorldMapIconRefresh>();
						}
						hasMods = true;
					}
				}
				// The description plate appears only for unfinished adventure locations with at
				// least one modifier.
				if (hasMods && _hex.locationInfo.locationType == WorldMapLocationType.adventure && !_hex.completed)
				{
					modDescritionPlate.SetActive(value: true);
				}
				else
				{
					modDescritionPlate.SetActive(value: false);
				}
				modDescriptionsText.text = modDescriptions;
			}
			int cursorCount = 0;
			int confirmedCount = 0;
			// Counts players whose confirmed selection is exactly this hex and shows their icon in
			// that player's color; every other player's icon is hidden.
			for (int k = 0; k < WorldMapManager.instance.selectedHex.Count; k++)
			{
				if (WorldMapManager.instance.confirmedLocation[k] && WorldMapManager.instance.selectedHex[k].x == _hex.coordinate.x && WorldMapManager.instance.selectedHex[k].y == _hex.coordinate.y)
				{
					confirmedCount++;
					if (confirmationIcons[k])
					{
						confirmationIcons[k].color = PlayerManager.GetPlayerInSlot(k).color;
						confirmationIcons[k].gameObject.SetActive(value: true);
					}
					else
					{
						Debug.LogError("Confirmation icon for " + _hex.coordinate.x + "," + _hex.coordinate.y + " was deleted but shouldn't have.");
					}
				}
				else if (confirmationIcons[k])
				{
					confirmationIcons[k].gameObject.SetActive(value: false);
				}
			}
			// Counts every cursor on this hex, whether or not that player has confirmed.
			for (int l = 0; l < WorldMapManager.instance.currentCursorCoordinate.Count; l++)
			{
				if (WorldMapManager.instance.currentCursorCoordinate[l].x == _hex.coordinate.x && WorldMapManager.instance.currentCursorCoordinate[l].y == _hex.coordinate.y)
				{
					cursorCount++;
				}
			}
			// When every cursor here has confirmed (two cursors, two confirmations), the A prompt
			// hides; otherwise it shows for unfinished locations and hides for completed ones.
			if (cursorOnLocation && confirmedCount >= cursorCount)
			{
				if (AButtonObject)
				{
					AButtonObject.SetActive(value: false);
				}
			}
			else if (!_hex.completed)
			{
				if (AButtonObject)
				{
					AButtonObject.SetActive(value: true);
				}
			}
			else if (AButtonObject)
			{
				AButtonObject.SetActive(value: false);
			}
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.snow))
		{
			// Hexes without a location get a terrain sprite. Flags are tested in a fixed order
			// (snow, swamp, plains, sand, jungle, mountain, desert, border), so with several flags
			// the first match wins.
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[10];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.swamp))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[4];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.plains))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[6];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.sand))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[7];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.jungle))
		{
			// Jungle uses its alternate sprite once a calendar exists and its current date index
			// is 4 or more.
			if (CalendarLogic.instance && CalendarLogic.GetCurrentDateIndex() >= 4)
			{
				tileSpriteLayer2 = WorldMapManager.instance.tileSprites[9];
			}
			else
			{
				tileSpriteLayer2 = WorldMapManager.instance.tileSprites[3];
			}
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.mountain))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[5];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.desert))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[2];
		}
		else if (FlagsHelper.IsSet(tileType, WorldTileType.border))
		{
			tileSpriteLayer2 = WorldMapManager.instance.tileSprites[8];
		}
		else if (layer2SpriteObject)
		{
			// With no location and no known terrain flag, the second layer is hidden rather than
			// given a sprite.
			layer2SpriteObject.SetActive(value: false);
		}
		// Each reparented layer gets this tile's anchored position, its native size and unit
		// scale, so it lines up with this tile inside its shared container.
		Vector2 anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
		if (layer2SpriteObject)
		{
			layer2SpriteObject.transform.SetParent(WorldMapManager.instance.tileChild2.transform);
			layer2SpriteObject.GetComponent<Image>().SetNativeSize();
			layer2SpriteObject.GetComponent<RectTransform>().localScale = Vector2.one;
			layer2SpriteObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
		}
		if (selectionCircleSpriteObject)
		{
			selectionCircleSpriteObject.transform.SetParent(WorldMapManager.instance.selectionCirclesParent.transform);
			selectionCircleSpriteObject.GetComponent<Image>().SetNativeSize();
			selectionCircleSpriteObject.GetComponent<RectTransform>().localScale = Vector2.one;
			selectionCircleSpriteObject.GetComponent<RectTransform>().anchoredPosition = anchoredPosition;
		}
	}

	/// <summary>
	/// Moves the water object from the tile to the tile's parent, at this tile's anchored position
	/// and unit scale, so it becomes a sibling of the tile.
	/// </summary>
	public void DetachWaterEdges()
	{
		waterObject.transform.SetParent(base.transform.parent);
		waterObject.GetComponent<RectTransform>().localScale = Vector2.one;
		waterObject.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition;
	}

	/// <summary>
	/// Each flag switches one edge on or off and also gives it a weighted random sprite, even when
	/// hidden; the length of the flag list sets how many edges are touched.
	/// </summary>
	public void SetWaterBorders(List<bool> _dirs)
	{
		for (int i = 0; i < _dirs.Count; i++)
		{
			waterEdges[i].SetActive(_dirs[i]);
			waterEdges[i].GetComponent<Image>().sprite = WaterEdgeRandomizer.GetRandomSprite(waterEdgeVariations);
		}
	}

	/// <summary>
	/// Mouse players are numbered from 1, and 0 means none. The click is ignored after that player
	/// confirms, or when the hex is inaccessible or completed.
	/// </summary>
	public void OnTileClicked()
	{
		int playerNumber = PlayerManager.MousePlayerNumber;
		if (playerNumber != 0 && !WorldMapManager.instance.confirmedLocation[playerNumber - 1] && coord != null && WorldMapManager.instance.worldMap[coord.x, coord.y].accessable && !WorldMapManager.instance.worldMap[coord.x, coord.y].completed)
		{
			int playerIndex = playerNumber - 1;
			// The cursor coordinate is updated in place and the cursor is moved onto the target
			// tile before the selection is sent.
			WorldMapManager.instance.currentCursorCoordinate[playerIndex].x = coord.x;
			WorldMapManager.instance.currentCursorCoordinate[playerIndex].y = coord.y;
			WorldMapManager.instance.cursors[playerIndex].GetComponent<RectTransform>().anchoredPosition = WorldMapManager.instance.worldMap[coord.x, coord.y].tileObject.GetComponent<RectTransform>().anchoredPosition;
			// With GameSync the selection goes out as the local player's network command;
			// otherwise WorldMapManager applies it directly. Both calls pass revertPrevious as
			// false.
			if (GameSync.instance)
			{
				GameSync.instance.localPlayerObj.CallCmdWorldMapSelectSpot(playerNumber, coord, revertPrevious: false);
			}
			else
			{
				WorldMapManager.instance.SelectSpot(playerNumber, coord, revertPrevious: false);
			}
		}
	}
}
