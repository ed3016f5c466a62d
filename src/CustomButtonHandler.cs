/*
 * Turns EventSystem pointer callbacks into UnityEvents: left and right clicks fire their own
 * events, enter and exit fire hover events, and holding the left button fires a repeating hold
 * event. Pointer down and up only set and clear isHeld, and Update reads that flag each frame to
 * do the repeating. Every pointer handler returns early while the component is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class CustomButtonHandler : MonoBehaviour, IPointerExitHandler, IPointerUpHandler, IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler 
{
    private bool isHeld = false;
    /// <summary>
    /// Seconds counted toward the next hold tick. It is not cleared when a hold ends, so leftover
    /// time carries into the next hold and the first tick can come sooner.
    /// </summary>
    private float time = 0;
    private float throttle = 0.2f;

    public UnityEvent leftClickEvent = new UnityEvent();
    public UnityEvent leftHoldEvent = new UnityEvent();
    /// <summary>
    /// Hidden from the inspector, so listeners for right clicks have to be added from code.
    /// </summary>
    [HideInInspector] public UnityEvent rightClickEvent = new UnityEvent();

    public UnityEvent mouseEnterEvent = new UnityEvent();
    public UnityEvent mouseExitEvent = new UnityEvent();

    public void OnPointerClick(PointerEventData data)
    {
        if (!enabled) { return; }
        Debug.Log(this.name + ": Handling pointer event!", this);

        switch (data.button)
        {
            case PointerEventData.InputButton.Left:
                {
                    leftClickEvent.Invoke();
                    break;
                }
            case PointerEventData.InputButton.Right:
                {
                    rightClickEvent.Invoke();
                    break;
                }
        }
    }

    public void OnPointerDown(PointerEventData data)
    {
        if (!enabled) { return; }
        switch (data.button)
        {
            case PointerEventData.InputButton.Left:
                {
                    isHeld = true;
                    break;
                }
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        if (!enabled) { return; }
        switch (data.button)
        {
            case PointerEventData.InputButton.Left:
                {
                    isHeld = false;
                    break;
                }
            case PointerEventData.InputButton.Right:
                {
                    break;
                }
        }
    }

    public void OnPointerEnter(PointerEventData data)
    {
        if (!enabled) { return; }
        mouseEnterEvent.Invoke();
    }

    public void OnPointerExit(PointerEventData data)
    {
        if (!enabled) { return; }
        // Leaving the element ends a hold even without a pointer-up, so dragging off the button
        // stops the repeating hold event.
        isHeld = false;
        mouseExitEvent.Invoke();
    }

    void Update()
    {
        if (isHeld)
        {
            time += Time.deltaTime;
            // Fires at most once per frame, once more than 0.2 s has built up, then restarts from
            // zero; at 60 frames per second that is roughly every 13 frames.
            if (time > throttle)
            {
                time = 0;
                leftHoldEvent.Invoke();
            }
        }
    }
}
