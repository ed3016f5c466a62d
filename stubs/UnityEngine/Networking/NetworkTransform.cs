// Stand-in for UNET's NetworkTransform, written for this build: see README. Synchronises nothing in one process; callers read its authority.
namespace UnityEngine.Networking
{
	public class NetworkTransform : NetworkBehaviour
	{
	}
}
