/*
 * Runs the sky view of constellations. Awake registers the panel with UIManager, hides both views
 * and fixes the cursor bounds. When the end-game sequence has begun, Start disconnects everyone
 * and moves the main camera and its tracking target under this panel; then MoveCameraUp fades the
 * sky in and raises the camera target. UpdateSystemInput, called from outside, moves the cursor
 * and camera target together and opens or closes constellations, which swaps views and zooms the
 * camera. The static CanControl blocks input during these transitions.
 */
using System.Collections;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.Network;

// Sky Panel: panel that displays constellations
public class ConstellationPanel : MonoBehaviour {
    public GameObject selectionCursor;
    public GameObject starInformationCanvas;
    public GameObject skyViewPanel;
    public GameObject detailViewPanel;
    public float cursorMoveFactor = 4f;
    GameObject cameraTarget;
    Vector3 initialPos;
    Vector3 targetPos;
    public Constellation selectedConstellation;
    List<Vector3> constellationPos = new List<Vector3>();
    [SerializeField] private List<Constellation> constellations = new List<Constellation>();
    AudioBankManager abm;

    /// <summary>
    /// This is the orthographic size ZoomOnConstellation eases toward: 5 when showing a
    /// constellation and 7.5 when zoomed out.
    /// </summary>
    float targetOrthSize = 5f;

    bool showingConstellation;
    Coroutine zoomCoroutine;
    /// <summary>
    /// Tells ZoomOnConstellation whether to offset the camera below the constellation and pull the
    /// cursor onto it.
    /// </summary>
    bool zoomingIn = true;

    /// <summary>
    /// In EndGameMode, hovering never changes the selection, and showing a constellation keeps the
    /// detail panel hidden.
    /// </summary>
    public static bool EndGameMode;

    public Transform[] cameraLimits;
    Vector2 lowCameraLimit;
    Vector2 highCameraLimit;

    /// <summary>
    /// This is static, so it gates input for every panel. It is false during camera moves and
    /// becomes true only near the end of MoveCameraUp's fade.
    /// </summary>
    public static bool CanControl = false;

    /// <summary>
    /// The star information canvas is destroyed together with the panel.
    /// </summary>
    void OnDestroy() {
        Destroy(starInformationCanvas);
    }

    void Awake() {
        cameraTarget = FindObjectOfType<TrackingCameraTarget>().gameObject;
        // The canvas starts in screen space on the main camera and switches to world space in
        // Start.
        GetComponent<Canvas>().renderMode = RenderMode.ScreenSpaceCamera;
        GetComponent<Canvas>().worldCamera = Camera.main;
        GetComponent<CanvasGroup>().alpha = 0;
        detailViewPanel.SetActive(false);
        skyViewPanel.SetActive(true);
        skyViewPanel.GetComponent<CanvasGroup>().alpha = 0;
        abm = gameObject.GetComponent<AudioBankManager>();

        UIManager.constellationPanel = this;

        lowCameraLimit = Vector2.zero;
        highCameraLimit = Vector2.zero;
        foreach (Transform t in cameraLimits) {
            if (lowCameraLimit.x > t.position.x) {
                lowCameraLimit = new Vector2(t.position.x, lowCameraLimit.y);
            }
            if (lowCameraLimit.y > t.position.y) {
                lowCameraLimit = new Vector2(lowCameraLimit.x, t.position.y);
            }
            if (highCameraLimit.x < t.position.x) {
                highCameraLimit = new Vector2(t.position.x, highCameraLimit.y);
            }
            if (highCameraLimit.y < t.position.y) {
                highCameraLimit = new Vector2(highCameraLimit.x, t.position.y);
            }
        }

        // These fixed bounds clamp the cursor and camera target in UpdateSystemInput.
        lowCameraLimit = new Vector2(-17f, 16f);
        highCameraLimit = new Vector2(15f, 37f);
        Debug.Log("Camera limits - low: " + lowCameraLimit + " high: " + highCameraLimit);
    }


    void Start() {
        // If you last a game without saving, you enter the constellation scene
        // Need to remove all objects in the level, unlock the cursor, and start syncing so players can leave
        // HACK BAND-AID FIX
        if (GameManager.Instance.endGameSequenceStarted) {
            if (GameSync.instance) {
                GameSync.instance.StartSyncOperation(LobbyManager.s_Singleton.DisconnectEveryone);
                GameSync.instance.EndSyncOperation();
            }

            if (UIManager.constellationPanel != null) {
                CameraManager camManager = Camera.main.GetComponent<CameraManager>();
                // The camera and its tracking target are parented to this panel, with the target
                // at the panel's origin and its TrackingCameraTarget disabled, so both move with
                // the panel.
                Camera.main.transform.SetParent(UIManager.constellationPanel.transform);
                camManager.mode = CameraMode.Tracking;
                camManager.target = camManager.trackingTarget;

                if (camManager.trackingTarget.GetComponent<TrackingCameraTarget>()) camManager.trackingTarget.GetComponent<TrackingCameraTarget>().enabled = false;

                camManager.trackingTarget.SetParent(UIManager.constellationPanel.transform);
                camManager.trackingTarget.localPosition = Vector3.zero;
            }
            // Both named scenes are unloaded after the camera has moved under this panel.
            SceneManager.UnloadScene("MapGenPlayground");
            SceneManager.UnloadScene("HiddenMoonTemple");
        }

        GetComponent<Canvas>().renderMode = RenderMode.WorldSpace;
        selectionCursor.transform.position = new Vector2(0, 0);

        // SET CONSTELLATION INFORMATION
        
        for (int i = 0; i < GetComponentsInChildren<Constellation>().Length; i++) {
            constellationPos.Add(transform.position);
        }

        StartCoroutine(MoveCameraUp());
    }

    // Accepts input from the system level controller
    public void UpdateSystemInput() {
        // Input is ignored until MoveCameraUp sets CanControl.
        if (!CanControl) {
            return;
        }
        Player systemPlayer = ReInput.players.SystemPlayer;
        Vector3 cameraMove = new Vector3(systemPlayer.GetAxisRaw("Menu X"), systemPlayer.GetAxisRaw("Menu Y"), 0);

        float minDistance = Vector3.Distance(constellationPos[0], selectionCursor.transform.position);
        for (int i = 1; i < constellationPos.Count; i++) {
            float distance = Vector3.Distance(constellationPos[i], selectionCursor.transform.position);
            if (distance < minDistance) {
                minDistance = distance;
            }
        }

        if (systemPlayer == null) { return; }
        // A left click on the sky jumps the cursor and camera target to the clicked world point,
        // clamped to the bounds, and clears the selection. Because the selection is cleared first,
        // that click cannot open a constellation; a later frame with the button still held and a
        // constellation selected does.
        if (!showingConstellation && systemPlayer.GetButtonDown("Mouse Left Click")) {
            Vector3 mouseWorldPosition = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            Vector3 newPos = new Vector3(mouseWorldPosition.x, mouseWorldPosition.y, selectionCursor.transform.position.z);
            Debug.Log("before clamp: " + newPos);
            newPos = new Vector3(Mathf.Clamp(newPos.x, lowCameraLimit.x, highCameraLimit.x), Mathf.Clamp(newPos.y, lowCameraLimit.y, highCameraLimit.y), newPos.z);
            Debug.Log("after clamp: " + newPos);
            selectionCursor.transform.position = newPos;
            cameraTarget.transform.position = newPos;
            setSelectedConstellation(null);
        }
        if ((systemPlayer.GetButtonDown("Confirm") || (!showingConstellation && systemPlayer.GetButton("Mouse Left Click"))) && selectedConstellation != null) {
            showConstellation();
        } else if (systemPlayer.GetButtonDown("Cancel")) {
            if (showingConstellation) {
                closeConstellation();
            } else {
                closeConstellationPanel();
            }
        }
        if (!showingConstellation) {
            // The cursor moves by axis × deltaTime × cursorMoveFactor, so a full stick with the
            // default factor of 4 moves 4 units per second, about 0.067 per frame at 60 fps. It
            // stays put while a constellation is open.
            Vector3 cursorNewPos = selectionCursor.transform.position + cameraMove * Time.deltaTime * cursorMoveFactor;
            selectionCursor.transform.position = cursorNewPos;
            cameraTarget.transform.position = cursorNewPos;
        }
        // Clamping runs on every call, so a cursor at (20, 10) ends at (15, 16).
        Vector3 clampedCursorPos = new Vector3(Mathf.Clamp(selectionCursor.transform.position.x, lowCameraLimit.x, highCameraLimit.x), Mathf.Clamp(selectionCursor.transform.position.y, lowCameraLimit.y, highCameraLimit.y), selectionCursor.transform.position.z);
        selectionCursor.transform.position = clampedCursorPos;
        cameraTarget.transform.position = clampedCursorPos;
    }

    IEnumerator MoveCameraUp() {
        CanControl = false;
        yield return new WaitForEndOfFrame(); //Need to wait until camera positions are finalized
        // The panel is centred on the camera's x and y before being lifted, and the cursor starts
        // at the panel's centre.
        transform.position = new Vector3(Camera.main.transform.position.x, Camera.main.transform.position.y, transform.position.y);
        transform.Translate(0, 30, 0); // Moves the panel up 30 units to be viewport from the sky
        selectionCursor.transform.position = transform.position;

        yield return new WaitForEndOfFrame(); //Need to wait until camera positions are finalized

        // initialPos records where the camera target started, so MoveCameraDown can return it
        // there.
        initialPos = cameraTarget.transform.position;
        targetPos = transform.position;


        float timeElapsed = 0f;
        float duration = 1f;

        MusicManager.ApplyInteriorEffect(true, duration);

        // Over one second, the panel fades in with elapsed time and the sky view from 0.5 s,
        // reaching alpha 0.5 at 0.75 s. The camera target's y eases toward the panel with t =
        // elapsed / duration. CanControl turns true on the pass where elapsed first exceeds one
        // second.
        while (timeElapsed < duration) {
            timeElapsed += Time.deltaTime;
            GetComponent<CanvasGroup>().alpha = timeElapsed;
            if (timeElapsed > 0.5f) {
                skyViewPanel.GetComponent<CanvasGroup>().alpha = (timeElapsed - 0.5f) * 2f;
            }
            if (timeElapsed > 1f) {
                CanControl = true;
            }
            cameraTarget.transform.position = new Vector3(cameraTarget.transform.position.x, Mathf.Lerp(cameraTarget.transform.position.y, targetPos.y, timeElapsed / duration), cameraTarget.transform.position.z);
            yield return new WaitForEndOfFrame();
        }
        CutscenePlayer.SetScreenBlack(false);
    }
    IEnumerator MoveCameraDown() {
        CanControl = false;
        targetPos = initialPos;
        float timeElapsed = 0f;
        float duration = 1f;

        MusicManager.ApplyInteriorEffect(false, duration);

        // Fading out mirrors the way in: the panel reaches alpha 0 at 1 s and the sky view at 0.5
        // s, while the camera target eases back to initialPos on both axes.
        while (timeElapsed < duration) {
            timeElapsed += Time.deltaTime;
            GetComponent<CanvasGroup>().alpha = Mathf.Clamp(1 - timeElapsed, 0f, 1f);
            skyViewPanel.GetComponent<CanvasGroup>().alpha = Mathf.Clamp(1 - timeElapsed * 2f, 0f, 1f);
            cameraTarget.transform.position = new Vector3(Mathf.Lerp(cameraTarget.transform.position.x, targetPos.x, timeElapsed / duration), Mathf.Lerp(cameraTarget.transform.position.y, targetPos.y, timeElapsed / duration), cameraTarget.transform.position.z);
            yield return new WaitForEndOfFrame();
        }
        // Tells UIManager the sky is closed, then destroys the panel, which removes the star
        // information canvas through OnDestroy.
        UIManager.closeConstellationSky();
        Destroy(gameObject);
    }

    /// <summary>
    /// Does nothing if the flag's constellation is already selected. Otherwise it zooms out, picks
    /// the first listed constellation with that flag, and shows it; when none matches, the
    /// selection is null and showing only zooms the camera.
    /// </summary>
    public void setConstellationByMetaFlag(MetaFlag mf) {
        if (selectedConstellation != null && selectedConstellation.metaFlag == mf) {
            return;
        }

        closeConstellation();
        selectedConstellation = constellations.Find(c => c.metaFlag == mf);
        showConstellation();
    }

    /// <summary>
    /// The hover sound plays only when the selection changes to a non-null constellation, so
    /// lingering on one does not repeat it.
    /// </summary>
    public void setSelectedConstellation(Constellation c) {
        if (EndGameMode) {
            return;
        }
        if (selectedConstellation != c) {
            selectedConstellation = c;
            if (selectedConstellation != null) {
                abm.Play("hover");
            }
        }

    }
    public void showConstellation() {
        showingConstellation = true;

        targetOrthSize = 5;
        skyViewPanel.SetActive(false);
        if (!EndGameMode) {
            detailViewPanel.SetActive(true);
        }
        zoomingIn = true;
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        zoomCoroutine = StartCoroutine(ZoomOnConstellation());

        // Display sfx
        abm.Play("activate");
    }

    public void closeConstellation() {
        showingConstellation = false;
        targetOrthSize = 7.5f; // zooms out to the size of the whole panel
        skyViewPanel.SetActive(true);
        detailViewPanel.SetActive(false);
        zoomingIn = false;
        if (zoomCoroutine != null) StopCoroutine(zoomCoroutine);
        zoomCoroutine = StartCoroutine(ZoomOnConstellation());

    }

    public void closeConstellationPanel() {
        CanControl = false;
        StartCoroutine(MoveCameraDown());
    }

    /// <summary>
    /// Over half a second, camera size and position ease toward their goals with t = elapsed / 0.5
    /// and reach them once t hits 1. Zooming in aims the camera 2 units below the constellation and
    /// slides the cursor onto it. Zooming out centres the camera on it and leaves the cursor alone.
    /// Without a selection, only the size changes.
    /// </summary>
    IEnumerator ZoomOnConstellation() {
        float timeElapsed = 0;
        float duration = 0.5f;
        Debug.Log("Zoom started");

        while (timeElapsed < duration) {
            timeElapsed += Time.deltaTime;
            Camera.main.orthographicSize = Mathf.Lerp(Camera.main.orthographicSize, targetOrthSize, timeElapsed / duration);
            if (selectedConstellation != null) {
                float targetCamY = selectedConstellation.transform.position.y - 2f;
                if (!zoomingIn) {
                    targetCamY = selectedConstellation.transform.position.y;
                }
                cameraTarget.transform.position = new Vector3(Mathf.Lerp(cameraTarget.transform.position.x, selectedConstellation.transform.position.x, timeElapsed / duration),Mathf.Lerp(cameraTarget.transform.position.y, targetCamY, timeElapsed / duration),0);
                if (zoomingIn) {
                    selectionCursor.transform.position = new Vector3(Mathf.Lerp(selectionCursor.transform.position.x, selectedConstellation.transform.position.x, timeElapsed / duration), Mathf.Lerp(selectionCursor.transform.position.y, selectedConstellation.transform.position.y, timeElapsed / duration), 0);
                }               
            }
            yield return null;
        }
        Debug.Log("Zoom complete! " + timeElapsed);
    }
}
