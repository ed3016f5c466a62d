using System.Collections;
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class DynamicGridObstacle2D : MonoBehaviour {
	public float updateError = 1f;  //The minimum change along one axis of the bounding box of the collider to trigger a graph update
	public float checkTime = 0.2f;  //The time in seconds between bound checks.
	private Collider2D col;  //The attached collider
	[Tooltip("Used for objects that won't move around but may be destroyed")]
	public bool isStaticObject;
	
	private bool hasInitialized;  //Has Start finished
	private bool isArenaCollider;
	private Bounds prevBounds;
	private bool isWaitingForUpdate;
	
	private void Start()
	{
		col = GetComponent<Collider2D>();
		if (col == null) throw new System.Exception("A collider must be attached to the GameObject for DynamicGridObstacle to work");
		
		if(isStaticObject)
		{
			DoUpdateGraphs();
		}
		else
		{
			StartCoroutine("UpdateGraphs");
		}
		hasInitialized = true;
		isArenaCollider = GetComponentInParent<ArenaChunkInfo>() != null;
	}
	
	private IEnumerator UpdateGraphs()
	{
		if (col == null || AstarPath.active == null) {
			UnityEngine.Debug.LogWarning("No collider is attached to the GameObject. Canceling check");
			yield break;
		}
		
		while(col)
		{
			while(isWaitingForUpdate)
			{
				yield return new WaitForSeconds(checkTime);
			}
			Bounds newBounds = col.bounds;  //Store the current bounds of the collider
			
			//Merge calculates a new bounding box which encapsulates bot prev and newBounds
			Bounds merged = newBounds;
			merged.Encapsulate(prevBounds);
			
			//Find the differences between the merged bounding box and newBounds minimum coordinates
			Vector3 minDiff = merged.min-newBounds.min;
			//Find the differences between the merged bounding bos and newBound maximum coordinates
			Vector3 maxDiff = merged.max-newBounds.max;
			//If the change on any horizontal axis is bigger than the clamp value (by default 1)
			if (Mathf.Abs(minDiff.x) > updateError || Mathf.Abs(minDiff.y) > updateError || Mathf.Abs(minDiff.z) > updateError || Mathf.Abs(maxDiff.x) > updateError || Mathf.Abs(maxDiff.y) > updateError || Mathf.Abs(maxDiff.z) > updateError) {
				//Update the graphs
				isWaitingForUpdate = true;
				DoUpdateGraphs();
			}
			
			yield return new WaitForSeconds(checkTime);
		}
		OnDestroy();
	}
	
	public void OnDestroy () {
		if (AstarPath.active != null && isArenaCollider) {
			//On destroy, don't forget to recalculate the bounds since the object is now removed
			GraphUpdateObject guo = new GraphUpdateObject(prevBounds);
			AstarPath.active.UpdateGraphs(guo);
		}
	}
	
	private void OnDisable()
	{
		StopAllCoroutines();
		OnDestroy();
	}
	
	private void OnEnable()
	{
		if(hasInitialized)
		{
			DoUpdateGraphs();
			if(!isStaticObject)
			{
				StartCoroutine("UpdateGraphs");
			}
		}
	}
	
	public void DoUpdateGraphs()
	{
		if (col == null) {
			return;
		}
		isWaitingForUpdate = false;
		
		Bounds newBounds = col.bounds;
		Bounds merged = newBounds;
		merged.Encapsulate(prevBounds);
		
		if (AstarPath.active == null) {
			return;
		}
		
		//To avoid hefty calculations, see if the combined volume of the merged bounding box is lower than the sum of
		//the volumes of the individual boudning boxes. if so, update the graphs witht he merged volume,
		//otherwise update for the previous bounds and the new bounds seperately. (fewer nodes need to be updated)
		if (BoundsVolume(merged) < BoundsVolume(newBounds) + BoundsVolume(prevBounds)) {
			AstarPath.active.UpdateGraphs(merged);
		} else {
			AstarPath.active.UpdateGraphs(prevBounds);
			AstarPath.active.UpdateGraphs(newBounds);
		}
		
		prevBounds = newBounds;
	}
	
	private static float BoundsVolume (Bounds b) {
		return System.Math.Abs(b.size.x*b.size.y*b.size.z);
	}
}
