// Stand-in for Rewired's InputManager component (the object the game instantiates to start input), written for this build: see README.
namespace Rewired
{
	public class InputManager : UnityEngine.MonoBehaviour
	{
		void Awake() => ReInput.Initialize();
	}
}
