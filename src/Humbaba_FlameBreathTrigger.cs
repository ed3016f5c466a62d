using UnityEngine;

public class Humbaba_FlameBreathTrigger : MonoBehaviour
{
	void Start()
	{
		// empty start function allows the script to be enabled/disabled on the inspector
	}

	void Update()
	{
		// empty method necessary to be able to disable the component
	}
}
