/*
 * Shows a floating +amount label that follows a world object on screen, and destroys itself when
 * its animation calls the trigger.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrencyCollectionTextLogic : MonoBehaviour
{
    private Transform target;
    private RectTransform thisTransform;
    public Text currencyText;
    private Vector3 offSet = new Vector3(0,1.25f,0);

    // Use this for initialization
    void Start()
    {
        thisTransform = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        if (target)
        {
            // Placed 1.25 units above the target in world space each frame, then converted to
            // screen coordinates; with no target it stays where it is.
            thisTransform.anchoredPosition = UIManager.WorldToScreen(target.position + offSet);
        }
    }
    public void SetTarget(Transform _transform, int amount)
    {
        target = _transform;
        // An amount of 25 gives +25 followed by one fixed character in bold tags.
        currencyText.text = "+" + amount.ToString() + "<b>" + "\u0444" + "</b>";
    }
    public void AnimationDestroyTrigger()
    {
        Destroy(this.gameObject);
    }
}
