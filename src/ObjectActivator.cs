using UnityEngine;

// Switch for the scene object activator; test scenes turn it off.
public class ObjectActivator : MonoBehaviour
{
	public static bool UseObjectActivator = true;
}
