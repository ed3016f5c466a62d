/*
 * Controls how one constellation's line art looks on the sky. It starts hidden, shows faintly once
 * its meta flag is set, and brightens while a trigger collider stays on it; ConstellationCollider
 * forwards the star triggers here.
 */
using UnityEngine;
using UnityEngine.UI;

// Individual constellation panel
public class Constellation : MonoBehaviour {
    public GameObject stars;
    public GameObject connections;
    Image connectionsImage;
    public GameObject drawing;
    Image drawingImage;
    public MetaFlag metaFlag;
    public string constellationTitle;

    public bool hasDynamicData;
    public string staticDescription;
    public Sprite staticIcon;

    /// <summary>
    /// This is read once in Start, and while it is false, trigger events leave the images
    /// untouched.
    /// </summary>
    bool isUnlocked;

    // Use this for initialization
    void Awake() {
        if (drawing) { drawingImage = drawing.GetComponent<Image>(); }
        if (connections) { connectionsImage = connections.GetComponent<Image>(); }
    }

    /// <summary>
    /// If connections is unassigned, Start stops before reading the flag, so isUnlocked stays false
    /// and the constellation never highlights.
    /// </summary>
    void Start() {
        if (connections == null) {
            Debug.LogError(name + ": missing connections!");
            return;
        }
        //Make them transparent at the beginning
        connectionsImage.color = new Color(connectionsImage.color.r, connectionsImage.color.g, connectionsImage.color.b, 0);
        drawingImage.color = new Color(drawingImage.color.r, drawingImage.color.g, drawingImage.color.b, 0);
        // Any flag value above zero counts as unlocked, and unlocked art rests at alpha 0.2
        // instead of 0.
        isUnlocked = EventFlagManager.GetMetaFlag(metaFlag.ToString()) > 0;
        if (isUnlocked) {
            drawingImage.color = new Color(drawingImage.color.r, drawingImage.color.g, drawingImage.color.b, 0.2f);
        }
    }

    // Update is called once per frame
    void Update() {

    }

    /// <summary>
    /// Raises the drawing to alpha 0.7 and the connections to full opacity, keeping each colour's
    /// RGB.
    /// </summary>
    public void OnHighlight() {
        drawingImage.color = new Color(drawingImage.color.r, drawingImage.color.g, drawingImage.color.b, 0.7f);
        if (connectionsImage) { connectionsImage.color = new Color(connectionsImage.color.r, connectionsImage.color.g, connectionsImage.color.b, 1); }
    }

    /// <summary>
    /// This runs on every physics step while the overlap lasts, so the highlight is reapplied each
    /// time.
    /// </summary>
    public void OnTriggerStay2D(Collider2D other) {
        if (!isUnlocked) {
            return;
        }
        OnHighlight();
    }

    /// <summary>
    /// Restores the resting look: drawing at 0.2 and connections hidden.
    /// </summary>
    public void OnTriggerExit2D(Collider2D other) {
        if (!isUnlocked) {
            return;
        }
        drawingImage.color = new Color(drawingImage.color.r, drawingImage.color.g, drawingImage.color.b, 0.2f);
        connectionsImage.color = new Color(connectionsImage.color.r, connectionsImage.color.g, connectionsImage.color.b, 0);
    }
}
