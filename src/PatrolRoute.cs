/*
 * On wake, copies the world positions of this object's direct children into a list, then moves
 * itself under the scene parent. GetPatrolRoute returns that same list.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatrolRoute : MonoBehaviour {

    public string refID;
    public List<Vector3> patrolNodes = new List<Vector3>();

    void Awake()
    {
        foreach(Transform tr in transform)
        {
            patrolNodes.Add(tr.position);
        }
        transform.parent = SceneParent.InstanceTransform;
    }

    public List<Vector3> GetPatrolRoute()
    {
        return patrolNodes;
    }
}
