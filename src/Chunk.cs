/*
 * Describes one map-generation chunk and draws it in the editor. The gizmo shows its
 * width-by-height outline, each edge coloured by whether that side is blocked, plus a yellow
 * skyline for sky chunks. GeneratePreview first gathers every parentless MHTag object in the scene
 * under this chunk. It then walks the chunk's direct children, running each child's random object
 * generator before its Z-layer setter.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(MHTag))]
public class Chunk : MonoBehaviour
{
    public List<MHCondition>    conditions;
    public bool                 isUnique = false;
    public bool                 isSkyChunk = false;
    public float                skylineOffset;
    public GameObject           skyPrefab;
    public float                width = 20.0f;
    public float                height = 20.0f;
    [Tooltip("The radius of the space around the center point that is clear for map gen.")]
    public float                radius = 5.0f;
    /// <summary>
    /// Indexed in the order the gizmo draws the edges: 0 bottom, 1 left, 2 top, 3 right. A true
    /// entry draws that edge red, otherwise blue. The gizmo reads four entries, so the array needs
    /// at least that many.
    /// </summary>
    public bool[]               blockedSides = new bool[4];

    private void OnDrawGizmos()
    {
        // Don't show chunks when not in edit mode
        if (Application.isPlaying)
            return;

        // Draw outlines.
        if (blockedSides[0])
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        // Edges are offset from the chunk centre by half the size. With the default 20 by 20
        // chunk, this bottom edge runs from (-10,-10) to (10,-10) relative to the transform.
        Gizmos.DrawLine(transform.position + new Vector3(-width / 2.0f, -height / 2.0f, 0),
                      transform.position + new Vector3(width / 2.0f, -height / 2.0f, 0));
        if (blockedSides[1])
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawLine(transform.position + new Vector3(-width / 2.0f, -height / 2.0f, 0),
                      transform.position + new Vector3(-width / 2.0f, height / 2.0f, 0));
        if (blockedSides[2])
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawLine(transform.position + new Vector3(-width / 2.0f, height / 2.0f, 0),
                      transform.position + new Vector3(width / 2.0f, height / 2.0f, 0));
        if (blockedSides[3])
        {
            Gizmos.color = Color.red;
        }
        else
        {
            Gizmos.color = Color.blue;
        }
        Gizmos.DrawLine(transform.position + new Vector3(width / 2.0f, height / 2.0f, 0),
                      transform.position + new Vector3(width / 2.0f, -height / 2.0f, 0));

        //Draw sky line
        if (this.isSkyChunk)
        {
            Gizmos.color = Color.yellow;
            // The skyline spans twice the chunk width, from -width to +width. It sits at
            // skylineOffset above the chunk centre, not above its edge.
            Gizmos.DrawLine(transform.position + new Vector3(-width, skylineOffset, 0),
            transform.position + new Vector3(width, skylineOffset, 0));
        }
    }

    public void GeneratePreview()
    {
        // Only components whose transform has no parent are reparented below. This pulls loose
        // tagged objects under the chunk so the child loop can process them.
        MHTag[] topLvlChildren = (MHTag[])FindObjectsOfType(typeof(MHTag));
        for (int i = 0; i < topLvlChildren.Length; i++)
        {
            if (topLvlChildren[i].gameObject.transform.parent == null)
            {
                topLvlChildren[i].gameObject.transform.parent = transform;
            }
        }


        // Iterating a Transform visits only direct children, so nested objects are not processed.
        foreach (Transform child in transform)
        {            
            RandomTaggedObjectGenerator rtog = child.GetComponent<RandomTaggedObjectGenerator>();
            if (rtog != null)
            {                
                // Runs before SetLayer on the same child.
                rtog.GetRndObject();
            }

            ZLayerBasedOnY zlayer = child.GetComponent<ZLayerBasedOnY>();
            if (zlayer)
            {            
                zlayer.SetLayer();
            }
        }        
    }
}
