// Stand-in for UNET's NetworkInstanceId (UnityEngine.Networking), written for this build: see README.
namespace UnityEngine.Networking
{
	public struct NetworkInstanceId
	{
		public NetworkInstanceId(uint value) { Value = value; }
		public uint Value { get; }
		public bool IsEmpty() => Value == 0;
		public override bool Equals(object obj) => obj is NetworkInstanceId other && other.Value == Value;
		public override int GetHashCode() => (int)Value;
		public override string ToString() => Value.ToString();
	}
}
