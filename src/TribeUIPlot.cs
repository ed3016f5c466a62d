/*
 * A plot on the tribe map that is a node in a navigation graph with up to eight direction links.
 * structures and popUps are parallel arrays indexed by structure index, and TribeMapPanel sets
 * enabledObject and enabledPopUp from them. The Enabled property sets the component's enabled flag
 * and tints enabledObject white when on and grey at 0.66 when off.
 */
using UnityEngine;

public class TribeUIPlot : MonoBehaviour
{
    /// <summary>
    /// Button going up
    /// </summary>
    public TribeUIPlot upTarget;

    /// <summary>
    /// Diagonal links sit beside the straight up, down, left and right links.
    /// </summary>
    public TribeUIPlot upLeftTarget;

    public TribeUIPlot upRightTarget;


    /// <summary>
    /// Button down
    /// </summary>
    public TribeUIPlot downTarget;

    public TribeUIPlot downLeftTarget;

    public TribeUIPlot downRightTarget;

    /// <summary>
    /// Button left
    /// </summary>
    public TribeUIPlot leftTarget;

    /// <summary>
    /// Button right
    /// </summary>
    public TribeUIPlot rightTarget;

	public TribeUIStructure[] structures;
	public TribeUIPopup[] popUps;

	public bool allowMultiSelect = false;
	public bool isSelectable = false;

	[HideInInspector]
	public TribeUIStructure enabledObject;
	[HideInInspector]
	public TribeUIPopup enabledPopUp;

    /// <summary>
    /// Wraps MonoBehaviour.enabled; the tint is skipped while enabledObject is still unset.
    /// </summary>
    public bool Enabled
    {
        get { return enabled; }
        set
        {
            enabled = value;

            if (enabledObject)
            {
                if (enabled)
                {
                    enabledObject.GetComponent<UnityEngine.UI.Image>().color = Color.white;
                }
                else
                {
                    enabledObject.GetComponent<UnityEngine.UI.Image>().color = new Color(0.66f, 0.66f, 0.66f, 1f);
                }
            }
        }
    }

    void Start()
	{
	}

	void Update()
	{
	}
}
