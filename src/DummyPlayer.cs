/*
 * Drives a test agent along a path from its Seeker component. The start call requests the path,
 * and each Update steers toward the current waypoint through the inherited movement code. Network
 * serialization adds nothing beyond the base class.
 */
using UnityEngine;
using Pathfinding;
using UnityEngine.Networking;

public class DummyPlayer : BaseMovementManager
{
    private Seeker seeker;
    protected int currentWaypoint;
    private Path path;

    public void StartPathfindingTest(Vector3 startPoint, Vector3 endPoint) {
        if (seeker == null) {
            seeker = GetComponent<Seeker>();
        }
        // Both points are flattened to z = 0 so the path lies in the 2D plane. The layer mask sets
        // only bit pathfindingLayer.
        startPoint.z = endPoint.z = 0;
        currentWaypoint = 0;
        this.gameObject.transform.position = startPoint; 
        path = seeker.StartPath(startPoint, endPoint, OnPathComplete, 1 << pathfindingLayer);
        this.gameObject.SetActive(true);
        this.gameObject.transform.position = startPoint;
    }

    protected override void Update()
    {
        if (path == null)
        {
            return;
        }
        if (path.vectorPath.Count == 0)
        {
            return;
        }
        // A waypoint counts as reached within 0.3 units. Past the last waypoint, no new movement
        // input is set.
        if (currentWaypoint < path.vectorPath.Count)
        {
            Vector2 direction = (Vector2)(path.vectorPath[currentWaypoint] - transform.position);
            direction.Normalize();
            MovementInput = direction;
            UpdateMovement();
            if (Vector3.Distance(transform.position, path.vectorPath[currentWaypoint]) < 0.3f)
            {
                currentWaypoint++;
            }
        }

        base.Update();
    }

    public void OnPathComplete(Path p)
    {
        Debug.Log("Path complete");
    }

	private void UNetVersion()
	{

	}
	
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool wroteSyncVar = false;
		bool wroteWorldPosition = base.OnSerialize (writer, forceAll);
		return wroteSyncVar | wroteWorldPosition;
	}
	
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize (reader, initialState);
	}
}
