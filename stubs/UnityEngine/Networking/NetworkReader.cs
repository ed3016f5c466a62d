// Stand-in for UNET's NetworkReader (UnityEngine.Networking), written for this build: see README. Reads back what NetworkWriter wrote.
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	/// <summary>
	/// Reads values back in writer order with a little-endian BinaryReader; strings and byte arrays
	/// carry a length packed seven bits per byte, and network ids resolve through ClientScene.
	/// </summary>
	public class NetworkReader
	{
		readonly BinaryReader m_Reader;

		public NetworkReader(byte[] buffer) { m_Reader = new BinaryReader(new MemoryStream(buffer ?? new byte[0])); }


		public bool ReadBoolean() => m_Reader.ReadBoolean();
		public byte ReadByte() => m_Reader.ReadByte();
		public short ReadInt16() => m_Reader.ReadInt16();
		public ushort ReadUInt16() => m_Reader.ReadUInt16();
		public int ReadInt32() => m_Reader.ReadInt32();
		public float ReadSingle() => m_Reader.ReadSingle();
		public string ReadString() => Encoding.UTF8.GetString(ReadBytesAndSize());
		public Vector2 ReadVector2() => new Vector2(ReadSingle(), ReadSingle());
		public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
		public Quaternion ReadQuaternion() => new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle());
		public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(ReadPackedUInt32());
		public NetworkHash128 ReadNetworkHash128() => new NetworkHash128(m_Reader.ReadUInt64(), m_Reader.ReadUInt64());

		public GameObject ReadGameObject()
		{
			NetworkInstanceId id = ReadNetworkId();
			return id.IsEmpty() ? null : ClientScene.FindLocalObject(id);
		}

		public NetworkIdentity ReadNetworkIdentity()
		{
			GameObject go = ReadGameObject();
			return go != null ? go.GetComponent<NetworkIdentity>() : null;
		}

		public byte[] ReadBytesAndSize() => m_Reader.ReadBytes((int)ReadPackedUInt32());

		public uint ReadPackedUInt32()
		{
			uint value = 0;
			for (int shift = 0; ; shift += 7)
			{
				byte b = m_Reader.ReadByte();
				value |= (uint)(b & 0x7f) << shift;
				if ((b & 0x80) == 0) return value;
			}
		}
	}
}
