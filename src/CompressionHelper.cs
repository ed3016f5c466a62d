/*
 * Gzip round trip for byte arrays held in memory: Decompress reverses Compress.
 */
using System.IO;
using System.IO.Compression;

// Lossless compression of byte arrays (save and meta data sent between peers).
public static class CompressionHelper
{
	public static byte[] Compress(byte[] data)
	{
		using(MemoryStream output = new MemoryStream())
		{
			using(GZipStream gzip = new GZipStream(output, CompressionLevel.Optimal))
			{
				gzip.Write(data, 0, data.Length);
			}
			// Read only after the gzip stream is disposed, which writes its final block and
			// footer; MemoryStream.ToArray still works even though disposing gzip also closed
			// output.
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] data)
	{
		using(MemoryStream input = new MemoryStream(data))
		using(GZipStream gzip = new GZipStream(input, CompressionMode.Decompress))
		using(MemoryStream output = new MemoryStream())
		{
			gzip.CopyTo(output);
			return output.ToArray();
		}
	}
}
