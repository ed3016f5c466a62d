// Stand-in for the Unity engine's SystemInfo (scripting API), written for this build: see README.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType { Unknown, Handheld, Console, Desktop }

	// Read from the running machine; there is no graphics device, so the graphics values are those of none.
	public static class SystemInfo
	{
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static string deviceModel => ReadFirst("/sys/devices/virtual/dmi/id/product_name", null) ?? RuntimeInformation.OSArchitecture.ToString();
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string deviceUniqueIdentifier => Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName))).ToLowerInvariant();
		public static string processorType => ReadFirst("/proc/cpuinfo", "model name") ?? RuntimeInformation.ProcessArchitecture.ToString();
		public static int processorCount => Environment.ProcessorCount;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		public static string graphicsDeviceName => "none";
		public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
		public static int graphicsDeviceID => 0;
		public static string graphicsDeviceVendor => "none";
		public static int graphicsDeviceVendorID => 0;
		public static int graphicsMemorySize => 0;
		public static bool graphicsMultiThreaded => false;
		public static int graphicsShaderLevel => 0;

		static string ReadFirst(string path, string key)
		{
			try
			{
				string line = File.ReadLines(path).FirstOrDefault(l => key == null || l.StartsWith(key));
				if (line == null) return null;
				return (key == null ? line : line.Substring(line.IndexOf(':') + 1)).Trim();
			}
			catch (Exception) { return null; }
		}
	}
}

namespace UnityEngine.Rendering
{
	public enum GraphicsDeviceType { Null = 4 }
}
