/*
 * Applies a sorting layer and order to this object's mesh renderer once at start, and can instead
 * work out the order from the object's height.
 */
using UnityEngine;

public class SetSortLayerMeshRenderer : MonoBehaviour
{
    public string layerName = "Default";
    public int sortingOrder;
    public bool layerBasedOnY = false;

    void Start()
    {
        MeshRenderer mr = GetComponent<MeshRenderer>();
        if(mr!=null)
        {
            mr.GetComponent<Renderer>().sortingLayerName = layerName;
            mr.GetComponent<Renderer>().sortingOrder = sortingOrder;

            if (layerBasedOnY)
            {
                // Lower objects draw later. A y of 0.5 gives ceil(-50) - 1 = -51, which is one
                // below what ZLayerBasedOnY gives at the same height.
                mr.GetComponent<Renderer>().sortingOrder = Mathf.CeilToInt(transform.position.y * -100) - 1;
            }
            else
            {
                mr.GetComponent<Renderer>().sortingOrder = sortingOrder;
            }
        }
    }
}
