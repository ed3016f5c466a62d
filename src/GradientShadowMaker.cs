/*
 * Builds a flat quad mesh for a shadow that reaches out from a collider in the direction given by
 * shadowAngle, but only at night. Start picks a circle or polygon collider on this object or its
 * parent, builds the mesh once into a new MeshFilter, then removes this component. For a circle
 * the near edge spans the diameter across the shadow direction. For a polygon the near edge joins
 * the two outline points that lie furthest out to each side, and the far edge is a line across the
 * shadow, placed shadowLength from the polygon's bounds centre. Both shapes share the same
 * triangle and UV layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class GradientShadowMaker : MonoBehaviour {
	public float shadowAngle;
	private PolygonCollider2D parentCollider;
	private CircleCollider2D circleCollider;
	private MeshFilter mf;
	public float shadowLength = 2f;
	// Use this for initialization
	void Start () {
		// In daytime no mesh is built, but the component is still removed below.
		if(CalendarLogic.timeOfDay == TimeOfDay.Night)
		{
			transform.localPosition = new Vector3(0f, 0f, 0f);
			// After zeroing the local offset, x and y follow the parent and the world z is forced
			// to 10.
			transform.position = new Vector3(transform.position.x, transform.position.y, 10f);
			// Converts the inspector value from degrees to radians in place; this is safe only
			// because Start runs once before the component is removed.
			shadowAngle = (Mathf.PI / 180) * shadowAngle;
			circleCollider = GetComponent<CircleCollider2D>();
			// Collider lookup order: circle on this object, polygon on this object, circle on the
			// parent, polygon on the parent; the first one found decides the mesh type.
			if(circleCollider != null)
			{
				GenerateCircleShadow();
			}
			else
			{
				parentCollider = GetComponent<PolygonCollider2D>();
				if(parentCollider != null) {
					GenerateShadow();
				}
				else
				{
					if(circleCollider == null)
					{
						circleCollider = transform.parent.gameObject.GetComponent<CircleCollider2D>();
					}
					if(circleCollider != null)
					{
						GenerateCircleShadow();
					}
					else
					{
						if(parentCollider == null)
						{
							parentCollider = transform.parent.gameObject.GetComponent<PolygonCollider2D>();
						}
						if(parentCollider != null) {
							GenerateShadow();
						}
					}
				}
			}
		}
		// Removes only this script; the added MeshFilter and its mesh stay on the object.
		Destroy(this);
	}

	private void GenerateCircleShadow()
	{
		GameObject go = gameObject;
		MeshFilter mf = (MeshFilter)go.AddComponent(typeof(MeshFilter));
		Mesh mesh = new Mesh();
		mesh.name = "ShadowMesh";
		// The y component is negated, so 90 degrees gives (0, -1), a shadow pointing straight
		// down.
		Vector2 dir = new Vector2(Mathf.Cos(shadowAngle), -Mathf.Sin(shadowAngle)).normalized;
		// Rotates dir by -90 degrees, e.g. (0, -1) becomes (-1, 0); the two near corners sit one
		// radius either side of the collider centre along this axis.
		Vector2 perpendicularDir = new Vector2(dir.y, dir.x*-1);
		Vector2 leftMiddle = ((Vector2)circleCollider.offset) - (perpendicularDir * circleCollider.radius);
		Vector2 leftFar = (leftMiddle) + (dir * shadowLength);
		Vector2 rightMiddle = ((Vector2)circleCollider.offset) + (perpendicularDir * circleCollider.radius);
		Vector2 rightFar = (rightMiddle) + (dir * shadowLength);
		
		List<Vector3> verticesList = new List<Vector3>();
		verticesList.Add(leftMiddle);
		verticesList.Add(leftFar);
		
		verticesList.Add(rightFar);
		verticesList.Add (rightMiddle);

		// Two triangles, 0-1-3 and 1-2-3, cover the quad leftMiddle, leftFar, rightFar,
		// rightMiddle.
		List<int> trianglesList = new List<int>();
		trianglesList.Add(0);
		trianglesList.Add(1);
		trianglesList.Add(3);

		trianglesList.Add(1);
		trianglesList.Add (2);
		trianglesList.Add(3);
		
		// u runs 0 to 1 across the shadow and v runs 0 at the collider to 1 at the far end.
		Vector2[] uvs = new Vector2[verticesList.Count];
		uvs[0] = new Vector2(0, 0);
		uvs[1] = new Vector2(0, 1);
		uvs[2] = new Vector2(1, 1);
		uvs[3] = new Vector2(1, 0);

		mesh.vertices = verticesList.ToArray();
		mesh.uv = uvs;
		mesh.triangles = trianglesList.ToArray();
		
		mesh.RecalculateNormals();
		mf.sharedMesh = mesh;
		mesh.RecalculateBounds();
	}

	private void GenerateShadow()
	{
		GameObject go = gameObject;
		MeshFilter mf = (MeshFilter)go.AddComponent(typeof(MeshFilter));
		Mesh mesh = new Mesh();
		mesh.name = "ShadowMesh";
		
		// Packs the bounds as min x, min y, max x, max y into x, y, z, w, starting from the first
		// point.
		Vector4 pointsXY = new Vector4(parentCollider.points[0].x, parentCollider.points[0].y, parentCollider.points[0].x, parentCollider.points[0].y);
		
		for(int i = 0; i < parentCollider.points.Length; i++)
		{
			if(parentCollider.points[i].x < pointsXY.x)
			{
				pointsXY.x = parentCollider.points[i].x;
			}
			if(parentCollider.points[i].y < pointsXY.y)
			{
				pointsXY.y = parentCollider.points[i].y;
			}
			if(parentCollider.points[i].x > pointsXY.z)
			{
				pointsXY.z = parentCollider.points[i].x;
			}
			if(parentCollider.points[i].y > pointsXY.w)
			{
				pointsXY.w = parentCollider.points[i].y;
			}
		}
		
		Rect bounds = new Rect(pointsXY.x, pointsXY.y, pointsXY.z - pointsXY.x, pointsXY.w - pointsXY.y);
		Vector2 dir = new Vector2(Mathf.Cos(shadowAngle), -Mathf.Sin(shadowAngle)).normalized;
		Vector2 perpendicularDir = new Vector2(dir.y, dir.x*-1);
		// The length of the bounds diagonal is the offset used for the two reference lines below.
		float finalShadowLength = Vector2.Distance(new Vector2(bounds.x,bounds.y), new Vector2(bounds.x+bounds.width,bounds.y+bounds.height));
		
		// topLeft-topRight and botLeft-botRight are two lines parallel to dir, one on each side of
		// the local origin, each at distance finalShadowLength from it.
		Vector2 topLeft = -perpendicularDir * (finalShadowLength) - (dir * (finalShadowLength));
		Vector2 topRight = -perpendicularDir * (finalShadowLength) + (dir * (finalShadowLength));
		Vector2 botLeft = perpendicularDir * (finalShadowLength) - (dir * (finalShadowLength));
		Vector2 botRight = perpendicularDir * (finalShadowLength) + (dir * (finalShadowLength));
		
		
		// z holds the MapGenerator.DistanceFromPointToLine value so the loop can keep the point
		// with the smallest value for each reference line.
		Vector3 leftMost = new Vector3(parentCollider.points[0].x, parentCollider.points[0].y, MapGenerator.DistanceFromPointToLine(parentCollider.points[0],topLeft,topRight));
		Vector3 rightMost = new Vector3(parentCollider.points[0].x, parentCollider.points[0].y, MapGenerator.DistanceFromPointToLine(parentCollider.points[0],botLeft,botRight));
		
		for(int i = 0; i < parentCollider.points.Length; i++)
		{
			if(MapGenerator.DistanceFromPointToLine(parentCollider.points[i],topLeft,topRight) < leftMost.z)
			{
				leftMost = new Vector3(parentCollider.points[i].x, parentCollider.points[i].y, MapGenerator.DistanceFromPointToLine(parentCollider.points[i],topLeft,topRight));
			}
			if(MapGenerator.DistanceFromPointToLine(parentCollider.points[i],botLeft,botRight) < rightMost.z)
			{
				rightMost = new Vector3(parentCollider.points[i].x, parentCollider.points[i].y, MapGenerator.DistanceFromPointToLine(parentCollider.points[i],botLeft,botRight));
			}
		}
		
		Vector2 leftMiddle = new Vector2(leftMost.x, leftMost.y);
		Vector2 rightMiddle = new Vector2(rightMost.x, rightMost.y);
		// Centre of the bounds, not of the collider's transform.
		Vector2 particleSysMiddle = new Vector2(bounds.x + bounds.width/2, bounds.y + bounds.height/2);
		
		// These two points lie on a line across the shadow, shadowLength along dir from the bounds
		// centre; that line becomes the far edge.
		Vector2 leftFrontMiddlePoint = particleSysMiddle + (dir * shadowLength) - (perpendicularDir * shadowLength);
		Vector2 leftBackMiddlePoint = particleSysMiddle + (dir * shadowLength) + (perpendicularDir * shadowLength);
		
		// Each side line runs through its near corner parallel to dir; only the direction matters,
		// since LineIntersection treats lines as unbounded.
		Vector2 leftTopPoint = (leftMiddle) + (dir * shadowLength* 2f);
		Vector2 leftBotPoint = (leftMiddle) - (dir * shadowLength* 2f);
		Vector2 rightTopPoint = (rightMiddle) + (dir * shadowLength* 2f);
		Vector2 rightBotPoint = (rightMiddle) - (dir * shadowLength* 2f);
		
		
		// The far corners are where each side line crosses the far-edge line.
		Vector2 leftClosestFrontPointIter = LineIntersection(leftTopPoint.x,leftTopPoint.y,leftBotPoint.x,leftBotPoint.y,leftFrontMiddlePoint.x,leftFrontMiddlePoint.y, leftBackMiddlePoint.x,leftBackMiddlePoint.y); 
		
		Vector2 leftClosestBackPointIter = LineIntersection(rightTopPoint.x,rightTopPoint.y,rightBotPoint.x,rightBotPoint.y,leftFrontMiddlePoint.x,leftFrontMiddlePoint.y, leftBackMiddlePoint.x,leftBackMiddlePoint.y); 
		
		List<Vector3> verticesList = new List<Vector3>();
		verticesList.Add(leftMiddle);
		
		verticesList.Add (leftClosestFrontPointIter);
		
		verticesList.Add(leftClosestBackPointIter);
		
		verticesList.Add(rightMiddle);

		List<int> trianglesList = new List<int>();
		trianglesList.Add(0);
		trianglesList.Add(1);
		trianglesList.Add(3);

		trianglesList.Add(1);
		trianglesList.Add (2);
		trianglesList.Add(3);
		
		Vector2[] uvs = new Vector2[verticesList.Count];
		uvs[0] = new Vector2(0, 0);
		uvs[1] = new Vector2(0, 1);
		uvs[2] = new Vector2(1, 1);
		uvs[3] = new Vector2(1, 0);
		
		mesh.vertices = verticesList.ToArray();
		mesh.uv = uvs;
		mesh.triangles = trianglesList.ToArray();
		
		mesh.RecalculateNormals();
		mf.sharedMesh = mesh;
		mesh.RecalculateBounds();
	}
	
	/// <summary>
	/// Intersects two infinite lines, the first through (x1, y1) and (x2, y2), the second through
	/// (x3, y3) and (x4, y4), using the determinant form. Example: (0,0)-(2,2) with (0,2)-(2,0)
	/// gives A = -8 and returns (1, 1).
	/// </summary>
	public Vector2 LineIntersection(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4)
	{
		float A = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
		// Parallel or coincident lines have no single crossing and return (0, 0).
		if (A == 0) {
			return Vector2.zero;
		}
		
		float xOut = (((x3 - x4) * (x1 * y2 - y1 * x2) - (x1 - x2) * (x3 * y4 - y3 * x4)) / A);
		float yOut = (((y3 - y4) * (x1 * y2 - y1 * x2) - (y1 - y2) * (x3 * y4 - y3 * x4)) / A);
		return new Vector2(xOut,yOut);
	}
}
