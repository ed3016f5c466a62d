// Stand-in for UNET's NetworkWriter (UnityEngine.Networking), written for this build: see README. Real little-endian bytes; packed integers are LEB128 varints.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
	public class NetworkWriter
	{
		readonly MemoryStream m_Stream = new MemoryStream();
		readonly BinaryWriter m_Writer;

		public NetworkWriter() { m_Writer = new BinaryWriter(m_Stream); }

		public byte[] ToArray() => m_Stream.ToArray();

		public void Write(bool value) => m_Writer.Write(value);
		public void Write(byte value) => m_Writer.Write(value);
		public void Write(short value) => m_Writer.Write(value);
		public void Write(ushort value) => m_Writer.Write(value);
		public void Write(int value) => m_Writer.Write(value);
		public void Write(float value) => m_Writer.Write(value);
		/// <summary>
		/// A string goes through WriteBytesFull, so strings and byte arrays both carry a packed
		/// length here; UNET's own writer puts a ushort length before both.
		/// </summary>
		public void Write(string value) => WriteBytesFull(value == null ? null : Encoding.UTF8.GetBytes(value));
		public void Write(Vector2 v) { Write(v.x); Write(v.y); }
		public void Write(Vector3 v) { Write(v.x); Write(v.y); Write(v.z); }
		public void Write(Quaternion q) { Write(q.x); Write(q.y); Write(q.z); Write(q.w); }
		public void Write(NetworkInstanceId id) => WritePackedUInt32(id.Value);
		public void Write(NetworkHash128 hash) { m_Writer.Write(hash.hi); m_Writer.Write(hash.lo); }
		public void Write(NetworkIdentity identity) => WritePackedUInt32(identity != null ? identity.netId.Value : 0u);

		public void Write(GameObject go)
		{
			NetworkIdentity identity = go != null ? go.GetComponent<NetworkIdentity>() : null;
			Write(identity);
		}

		public void WriteBytesFull(byte[] buffer)
		{
			if (buffer == null) { WritePackedUInt32(0); return; }
			WritePackedUInt32((uint)buffer.Length);
			m_Writer.Write(buffer);
		}

		public void WritePackedUInt32(uint value)
		{
			while (value >= 0x80) { m_Writer.Write((byte)(value | 0x80)); value >>= 7; }
			m_Writer.Write((byte)value);
		}

		// Writes the message length (everything after the 2-byte size placeholder) into the first two bytes.
		public void FinishMessage()
		{
			long end = m_Stream.Position;
			m_Stream.Position = 0;
			m_Writer.Write((ushort)Math.Max(0, end - 4));
			m_Stream.Position = end;
		}
	}
}
