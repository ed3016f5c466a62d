// Stand-in for a 2D light component (global-namespace Light2D), written for this build: see README. It draws nothing.
using UnityEngine;

public class Light2D : MonoBehaviour { }
