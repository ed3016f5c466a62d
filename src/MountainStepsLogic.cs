// Steps up a cliff on a vertical mountain map: walls across the nearest path on both sides, so the steps are the way through.
using UnityEngine;

public class MountainStepsLogic : MonoBehaviour
{
	public GameObject wallPrefab;
	public float stepsWidth = 4f;
	public float wallLength = 12f;

	/// <summary>
	/// The path closest to this object, measured only along its first and last points, sets the
	/// direction. Two walls are placed on the line across it, each centred stepsWidth/2 +
	/// wallLength/2 from here. For example, with width 4 and length 12 the centres lie 8 units out
	/// on either side, each wall covers 2 to 14 units out, and a 4-unit gap remains at the steps.
	/// </summary>
	public void AddWalls(MapGenData mapGenData)
	{
		if (wallPrefab == null || mapGenData.mapPaths.Count == 0)
			return;
		Vector2 pos = transform.position;
		MapPath nearest = null;
		float best = float.MaxValue;
		foreach (MapPath path in mapGenData.mapPaths)
		{
			float d = DistanceToSegment(pos, path.points[0], path.points[1]);
			if (d < best)
			{
				best = d;
				nearest = path;
			}
		}
		Vector2 dir = (nearest.points[1] - nearest.points[0]).normalized;
		Vector2 across = new Vector2(-dir.y, dir.x);
		float angle = Mathf.Atan2(across.y, across.x) * Mathf.Rad2Deg;
		for (int side = -1; side <= 1; side += 2)
		{
			Vector2 wallPos = pos + across * side * (stepsWidth * 0.5f + wallLength * 0.5f);
			GameObject wall = Instantiate(wallPrefab, wallPos, Quaternion.Euler(0f, 0f, angle));
			wall.transform.parent = transform;
			wall.transform.localScale = new Vector3(wallLength, wall.transform.localScale.y, 1f);
		}
	}

	static float DistanceToSegment(Vector2 p, Vector2 a, Vector2 b)
	{
		Vector2 ab = b - a;
		// The point is projected onto the segment and clamped to its ends; a zero-length segment
		// gives the distance to its start.
		float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / ab.sqrMagnitude) : 0f;
		return Vector2.Distance(p, a + ab * t);
	}
}
