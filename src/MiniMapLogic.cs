/*
 * Renders the minimap for a level and keeps it panned to the camera target. DrawMapTexture
 * rasterises a level grid into a render texture, copies it into mapTexture, and sets up a separate
 * fog render texture that UpdateFog stamps reveal marks onto around the camera; DrawStaticTexture
 * instead shows a ready-made image with fog off. A single static instance, set in Awake, is what
 * all static entry points act on, and opening or closing is driven through the animator by player
 * input.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MiniMapLogic : MonoBehaviour {
    public static MiniMapLogic instance = null;

    [HideInInspector]
    public Texture2D mapTexture;
    [HideInInspector]
    public Texture2D mapFogTexture;
    public Texture2D fogRevealTexture;
    public Texture2D outlineTexture;
    public Texture2D tileTexture;
    
    public RectTransform mapParent;
    public RawImage mapImage;
    public RawImage fogMapImage;
    public GameObject background, playerIcon;
    public Animator miniMapAnimator;
    private Transform _trackingCamera;
    /// <summary>
    /// Looks up the object tagged CameraTarget only while no transform is cached, so the lookup
    /// repeats on each access until one exists.
    /// </summary>
    private Transform trackingCamera {
        get {
            if (_trackingCamera == null) {
                GameObject cameraTarget = GameObject.FindGameObjectWithTag("CameraTarget");
                if (cameraTarget)
                    _trackingCamera = GameObject.FindGameObjectWithTag("CameraTarget").transform;
            }
            return _trackingCamera;
        }
    }
    [HideInInspector]
    public RenderTexture rt;
    public RenderTexture rtFog;

    [HideInInspector]
    public bool showingMap = true;
    [HideInInspector]
    private MapGenData mapGenData;

    private int[,] map;
    private bool[,] exploredMap;
    /// <summary>
    /// Map size in pixels and pixels per grid cell; DrawMapTexture replaces width and height with
    /// the grid size times tileSize.
    /// </summary>
    private int width = 512, height = 512, tileSize = 4;
    [SerializeField]
    private Vector2 centerPoint;

    public bool menuDisabled;

    /// <summary>
    /// Multiplies the pan offset: 1 for generated maps, 2 for static images.
    /// </summary>
    private float panSpeed = 1;

    /// <summary>
    /// The eight offsets around a cell, filled in Start; DrawMapTexture uses them to find outline
    /// cells, so an empty list draws no outlines.
    /// </summary>
    public List<MapCoordinate> neighbours = new List<MapCoordinate>();

    /// <summary>
    /// Static and cleared each Update, so only one player's press toggles the map per frame and two
    /// presses cannot cancel out.
    /// </summary>
    private static bool toggledThisFrame = false;

    private float elapsedTime = 0f;

    void Awake() {
        instance = this;
    }

    // Use this for initialization
    void Start () {
        mapGenData = null;
        neighbours.Clear();
        neighbours.Add(new MapCoordinate(-1, -1));
        neighbours.Add(new MapCoordinate(-1, 0));
        neighbours.Add(new MapCoordinate(-1, 1));
        neighbours.Add(new MapCoordinate(0, -1));
        neighbours.Add(new MapCoordinate(0, 1));
        neighbours.Add(new MapCoordinate(1, -1));
        neighbours.Add(new MapCoordinate(1, 0));
        neighbours.Add(new MapCoordinate(1, 1));
    }

    public static void UpdateInput(int playerNumber, Rewired.Player player) {
        if (instance == null || instance.menuDisabled)
            return;
        if (!toggledThisFrame && GameManager.playerInput[playerNumber - 1].MiniMapPressed && !instance.menuDisabled) {
            toggledThisFrame = true;
            ShowMiniMap(!instance.showingMap);
        }
    }

    public static void ShowMiniMap(bool show) {
        // Requests during an animator transition are ignored, and both triggers are reset first so
        // a leftover trigger cannot fire a second transition.
        if (instance == null || instance.miniMapAnimator.IsInTransition(0))
            return;
        instance._trackingCamera = GameObject.FindGameObjectWithTag("CameraTarget").transform;
        instance.showingMap = show;
        instance.miniMapAnimator.ResetTrigger("Open");
        instance.miniMapAnimator.ResetTrigger("Close");
        if (instance.showingMap) {
            instance.miniMapAnimator.SetTrigger("Open");
            UIManager.PlayMapOpenSound();
        } else {
            instance.miniMapAnimator.SetTrigger("Close");
            UIManager.PlayMapClosedSound();
        }
    }

    public static void HideMiniMap() {
        if (instance)
            instance.miniMapAnimator.Play("Minimap Closed");
    }
	
	// Update is called once per frame
	void Update () {
        toggledThisFrame = false;
        if (trackingCamera == null || instance.menuDisabled)
            return;
        if (trackingCamera) {
            // World position becomes map pixels at tileSize / 1.25 per unit: with tileSize 4,
            // panSpeed 1 and the camera at x = 10, the map shifts 32 pixels left of centerPoint.x;
            // y gets a further 2 pixel offset.
            mapParent.anchoredPosition = new Vector2(centerPoint.x - (trackingCamera.position.x * tileSize / 1.25f * panSpeed), centerPoint.y - (trackingCamera.position.y * tileSize / 1.25f * panSpeed) - 2);
        }
        UpdateFog();
    }

    void UpdateFog() {
        elapsedTime += Time.deltaTime;

        // Fog is redrawn at most every 0.2 s; the timer resets even when the fog image is off.
        if (elapsedTime < 0.2f)
            return;

        elapsedTime = 0;
        if (!fogMapImage.enabled) {
            return;
        }
        // The reveal texture is drawn onto rtFog, which is not cleared here, so revealed areas
        // accumulate. It is stamped at three times its size and placed from the camera position
        // with the same tileSize / 1.25 scale as the pan, in a pixel matrix with y running
        // downward.
        RenderTexture.active = instance.rtFog;
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, instance.width, instance.height, 0); // setup the flipped (vertical) coordinate system in-between the DrawTexture() calls
        Graphics.DrawTexture(new Rect(
            instance.width / 2 - instance.centerPoint.x - instance.fogRevealTexture.width/2 + (trackingCamera.position.x * instance.tileSize / 1.25f) - (instance.fogRevealTexture.width * 3f / 2f), // screen X
            (instance.height / 2 + instance.centerPoint.y - (trackingCamera.position.y * instance.tileSize / 1.25f) - (instance.fogRevealTexture.height * 3f / 2f)), // screen Y
            instance.fogRevealTexture.width * 3, // screen width
            instance.fogRevealTexture.height * 3 // screen height
            ),
            instance.fogRevealTexture); // alpha-transparent overlay texture
        GL.PopMatrix();

        RenderTexture.active = null; // reset back to default
    }

    public static void DrawStaticTexture(Texture2D texture, Vector2 mapCenterPoint) {
        if (instance == null) {
            Debug.Log("Instance is still null D:");
            return;
        }

        // Used for a prebuilt map image: it takes the given centre, sizes the image to the
        // texture, doubles pan speed and turns the fog image and its mask off.
        instance.background.SetActive(true);
        instance.centerPoint = mapCenterPoint;
        instance.mapImage.texture = texture;
        instance.mapImage.SetNativeSize();
        instance.panSpeed = 2f;
        instance.menuDisabled = false;
        instance.fogMapImage.GetComponent<Mask>().enabled = false;
        Debug.Log("Static texture finished");
        instance.fogMapImage.enabled = false;
    }

    public static void DrawMapTexture(int[,] mapInfo, int _width, int _height, MapGenData _mapGenData, List<MiniMapIconInfo> miniMapIcons) {
        if (instance == null)
            return;
        instance.mapGenData = _mapGenData;
        instance.background.SetActive(true);
        // A 100 by 80 grid with tileSize 4 gives 400 by 320 pixel textures.
        instance.width = _width * instance.tileSize;
        instance.height = _height * instance.tileSize;
        if (instance.rt != null)
            instance.rt.Release();
        if (instance.rtFog != null)
            instance.rtFog.Release();
        if (instance.mapTexture != null)
            Destroy(instance.mapTexture);
        if (instance.mapFogTexture != null)
            Destroy(instance.mapFogTexture);
        instance.rt = new RenderTexture(instance.width, instance.height, 32, RenderTextureFormat.ARGB32);
        instance.rt.Create();
        instance.rtFog = new RenderTexture(instance.width, instance.height, 32, RenderTextureFormat.ARGB32);
        instance.rtFog.Create();

        instance.mapTexture = new Texture2D(instance.width, instance.height, TextureFormat.ARGB32, false);
        instance.mapTexture.filterMode = FilterMode.Point;

        instance.mapFogTexture = new Texture2D(instance.width, instance.height, TextureFormat.ARGB32, false);
        instance.mapFogTexture.filterMode = FilterMode.Point;
        // Fills both textures with transparent pixels, then uploads them and blits them into the
        // render textures so they start empty.
        for (int i = 0; i < instance.width; i++) {
            for (int j = 0; j < instance.height; j++) {
                instance.mapTexture.SetPixel(i, j, Color.clear);
                instance.mapFogTexture.SetPixel(i, j, Color.clear);
            }
        }

        instance.mapTexture.Apply();
        instance.mapFogTexture.Apply();

        instance.mapImage.texture = instance.mapTexture;
        instance.fogMapImage.texture = instance.rtFog;
        instance.fogMapImage.texture.filterMode = FilterMode.Point;

        Graphics.Blit(instance.mapTexture, instance.rt);
        Graphics.Blit(instance.mapFogTexture, instance.rtFog);

        // Midpoint of the level's lowest and highest positions, scaled to map pixels by tileSize /
        // 1.25, the same scale the pan uses.
        instance.centerPoint = (instance.mapGenData.lowestPos + instance.mapGenData.highestPos) / 2 * instance.tileSize / 1.25f;

        RenderTexture.active = instance.rt;
        GL.PushMatrix();
        GL.LoadPixelMatrix(0, instance.width, instance.height, 0); // setup the flipped (vertical) coordinate system in-between the DrawTexture() calls
        for (int i = 0; i < _width; i++) {
            for (int j = 0; j < _height; j++) {
                // Cells with value 0 are drawn with tileTexture; y is flipped so higher grid rows
                // land nearer the top of the texture.
                if (mapInfo[i, j] == 0) {
                    Graphics.DrawTexture(new Rect(
                        (i) * instance.tileSize, // screen X
                        ((_height - 1 - j) * instance.tileSize), // screen Y
                        instance.tileSize, // screen width
                        instance.tileSize), // screen height
                        instance.tileTexture); // alpha-transparent overlay texture
                } else {
                    int newX, newY;
                    bool isOutline = false;
                    // A non-zero cell gets the outline texture when any of its eight neighbours
                    // inside the grid is 0; positions off the grid edge are not counted.
                    for (int k = 0; k < instance.neighbours.Count; k++) {
                        newX = i + instance.neighbours[k].x;
                        newY = j + instance.neighbours[k].y;
                        if (newX >= 0 && newX < _width && newY >= 0 && newY < _height && mapInfo[newX, newY] == 0) {
                            isOutline = true;
                            break;
                        }
                    }

                    if (isOutline) {
                        Graphics.DrawTexture(new Rect(
                        (i) * instance.tileSize, // screen X
                        ((_height - 1 - j) * instance.tileSize), // screen Y
                        instance.tileSize, // screen width
                        instance.tileSize), // screen height
                        instance.outlineTexture); // alpha-transparent overlay texture
                    }
                }
            }
        }
        // Icons are placed with the same centre and scale as the fog stamps and are baked into the
        // texture, so they cannot move afterwards.
        for (int i = 0; i < miniMapIcons.Count; i++) {
            Graphics.DrawTexture(new Rect(
                        instance.width / 2 - instance.centerPoint.x - miniMapIcons[i].icon.texture.width / 2 + (miniMapIcons[i].coords.x * instance.tileSize / 1.25f), // screen X
                        (instance.height / 2 + instance.centerPoint.y - (miniMapIcons[i].coords.y * instance.tileSize / 1.25f)), // screen Y
                        miniMapIcons[i].icon.texture.width, // screen width
                        miniMapIcons[i].icon.texture.height), // screen height
                        miniMapIcons[i].icon.texture);
        }



        GL.PopMatrix();
        
        // Reads the finished render texture into mapTexture while rt is still active, so this must
        // come before RenderTexture.active is cleared.
        instance.mapTexture.ReadPixels(new Rect(0, 0, instance.rt.width, instance.rt.height), 0, 0);
        instance.mapTexture.Apply();

        RenderTexture.active = null; // reset back to default
        instance.mapImage.SetNativeSize();
        instance.fogMapImage.SetNativeSize();

        // Random flickering of the fog of war to force the fog to refresh
        instance.fogMapImage.enabled = true;
        instance.UpdateFog();
        instance.fogMapImage.enabled = false;
        instance.fogMapImage.enabled = true;

        instance.fogMapImage.GetComponent<Mask>().enabled = false;
        instance.fogMapImage.GetComponent<Mask>().enabled = true;

        
        // Re-enables map input and restores pan speed 1 in case a static map set it to 2.
        instance.menuDisabled = false;
        instance.panSpeed = 1f;

        Debug.Log("Dynamic minimap finished");
    }

    public void createTotemIcon(PlayerControls player) {
        // Clones the player icon template, tints it to the player's colour, attaches a
        // MinimapTotemIcon that tracks the player, and parents it under the fog image at the
        // template's position and scale.
        GameObject icon = (GameObject)(Instantiate(playerIcon));
        icon.GetComponent<Image>().color = player.pData.color;
        icon.AddComponent<MinimapTotemIcon>();
        icon.GetComponent<MinimapTotemIcon>().player = player;
        icon.transform.position = playerIcon.transform.position;
        icon.transform.SetParent(fogMapImage.transform);
        icon.transform.localScale = playerIcon.transform.localScale;
    }
}
