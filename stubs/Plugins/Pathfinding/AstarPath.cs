// Stand-in for the A* Pathfinding Project (AstarPath, Pathfinding.Seeker/Path/GridGraph...), written for this build: see README.
// A path is the straight line from the caller's start to its end, delivered through the callback on a later frame.
// Graphs keep the sizes they are given and hold no nodes, so scanning and graph updates have nothing to recompute.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

public class AstarPath : MonoBehaviour
{
	public static AstarPath active;
	public AstarData astarData = new AstarData();
	public bool isScanning { get; private set; }

	void Awake() { active = this; }
	void OnDestroy() { if (active == this) active = null; }

	public void Scan()
	{
		isScanning = true;
		Debug.Log("AstarPath: scanned " + astarData.graphs.Length + " graph(s)");
		isScanning = false;
	}

	public void UpdateGraphs(Bounds bounds) { UpdateGraphs(new GraphUpdateObject(bounds)); }
	public void UpdateGraphs(GraphUpdateObject guo) { }
}

namespace Pathfinding
{
	public delegate void OnPathDelegate(Path p);

	public class AstarData { public NavGraph[] graphs = new NavGraph[0]; }

	public abstract class NavGraph { }

	public class GridGraph : NavGraph
	{
		public int width, depth;
		public float nodeSize = 1f;
		public Vector3 center;
		public Vector2 unclampedSize;
		public void UpdateSizeFromWidthDepth() { unclampedSize = new Vector2(width, depth) * nodeSize; }
	}

	public class GraphUpdateObject
	{
		public Bounds bounds;
		public GraphUpdateObject(Bounds b) { bounds = b; }
	}

	public class Path
	{
		public List<Vector3> vectorPath = new List<Vector3>();
		internal Vector3 start, end;
		internal int frame;
		internal Seeker seeker;
		internal OnPathDelegate callback;
	}

	public class Seeker : MonoBehaviour
	{
		public Path StartPath(Vector3 start, Vector3 end, OnPathDelegate callback, int graphMask)
		{
			Path p = new Path { start = start, end = end, frame = Time.frameCount, seeker = this, callback = callback };
			PathRunner.Queue(p);
			return p;
		}
	}

	// Hidden object that completes queued paths on the frame after they were asked for.
	class PathRunner : MonoBehaviour
	{
		static readonly List<Path> pending = new List<Path>();
		static PathRunner runner;

		internal static void Queue(Path p)
		{
			pending.Add(p);
			if (!runner)
			{
				GameObject go = new GameObject("AstarPathRunner");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<PathRunner>();
			}
		}

		void Update()
		{
			List<Path> due = pending.FindAll(p => p.frame < Time.frameCount);
			pending.RemoveAll(p => p.frame < Time.frameCount);
			foreach (Path p in due)
			{
				if (!p.seeker) continue;
				p.vectorPath.Add(p.start);
				p.vectorPath.Add(p.end);
				if (p.callback != null) p.callback(p);
			}
		}
	}
}
