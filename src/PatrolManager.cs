/*
 * Only stores a list of patrol routes set in the inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class PatrolManager : MonoBehaviour {

    public List<PatrolRoute> patrolRoutes = new List<PatrolRoute>();

}
