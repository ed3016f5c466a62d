// Stand-in for UNET's NetworkAnimator, written for this build: see README. Keeps the animator and which parameters would be sent.
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public class NetworkAnimator : NetworkBehaviour
	{
		public Animator animator;
		readonly HashSet<int> m_AutoSend = new HashSet<int>();

		public void SetParameterAutoSend(int index, bool value)
		{
			if (value) m_AutoSend.Add(index); else m_AutoSend.Remove(index);
		}
	}
}
