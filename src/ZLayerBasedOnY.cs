/*
 * Keeps a renderer's sorting order tied to a target's height so that lower objects draw in front.
 * This happens either every frame or once at startup. It also nudges each instance's z by a shared
 * counter.
 */
using UnityEngine;

public class ZLayerBasedOnY : MonoBehaviour
{
    private SpriteRenderer spriteRend;

    public Transform target;
    public int layerOffSetAmount;
    public bool onlyApplyOnStartUp;
    public static int objCount = 0;
    public Renderer targetRenderer;

    public static int GetZOrderFromY(float y)
    { 
        // A y of 1.234 gives ceil(-123.4) = -123 and a y of -2 gives 200, so lower positions get
        // higher orders.
        return Mathf.CeilToInt(y * -100);
    }

    int CurrentZOrder
    {
        get { return ZLayerBasedOnY.GetZOrderFromY(target.position.y) - layerOffSetAmount; }
    }

    void Awake()
    {
        if(targetRenderer==null)
        {
            spriteRend = GetComponent<SpriteRenderer>();
            if(spriteRend)
            {
                targetRenderer = spriteRend.GetComponent<Renderer>();
            } 
            else 
            {
                // With no renderer to drive, the component switches itself off.
                enabled = false;
                return;
            }
        }

        if (target == null)
            target = transform;


        if (onlyApplyOnStartUp)
        {
			targetRenderer.sortingOrder = CurrentZOrder;
            // Destroy is deferred, so the z nudge below still applies to this instance.
            Destroy(this);
        }

       // The counter is shared by all instances and is not reset here, so the tenth object is
       // shifted by 0.00009.
       transform.position += new Vector3(0,0,0.00001f * objCount);
       objCount++;

    }

    public void SetLayer()
    {
        if (targetRenderer == null)
        {
            spriteRend = GetComponent<SpriteRenderer>();
            targetRenderer = spriteRend.GetComponent<Renderer>();
        }
        if (target == null)
            target = transform;

        targetRenderer.sortingOrder = CurrentZOrder;
    }

    public void SetLayerThenDestroy()
    {
        SetLayer();
        Destroy(this);
    }

    void Update()
    {
        if (target != null)
        {
            //The negative is turn Y into something that goes from 0 to -
            //The 100 is to increase the resolution
            targetRenderer.sortingOrder = CurrentZOrder;
        }
    }
}
