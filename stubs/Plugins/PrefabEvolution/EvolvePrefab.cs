// Stand-in for PrefabEvolution's EvolvePrefab (an editor-only prefab-link marker component), written for this build: see README.
using UnityEngine;

namespace PrefabEvolution
{
	public class EvolvePrefab : MonoBehaviour { }
}
