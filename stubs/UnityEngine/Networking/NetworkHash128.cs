// Stand-in for UNET's NetworkHash128 (a prefab's asset id), written for this build: see README.
namespace UnityEngine.Networking
{
	public struct NetworkHash128
	{
		internal ulong hi, lo;
		internal NetworkHash128(ulong hi, ulong lo) { this.hi = hi; this.lo = lo; }

		public bool IsValid() => (hi | lo) != 0;
		public override string ToString() => hi.ToString("x16") + lo.ToString("x16");

		// Stands in for the editor's asset GUID: a stable 128-bit FNV-1a hash of the asset name.
		internal static NetworkHash128 FromName(string name)
		{
			ulong a = 14695981039346656037UL, b = 1099511628211UL;
			foreach (char c in name ?? "") { a = (a ^ c) * 1099511628211UL; b = (b ^ c) * 14695981039346656037UL + a; }
			return new NetworkHash128(a, b == 0 ? 1 : b);
		}
	}
}
