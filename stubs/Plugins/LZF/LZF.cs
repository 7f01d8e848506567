// Stand-in for the LZF compression library: Compress/Decompress handed on to System.IO.Compression (Deflate).
using System.IO;
using System.IO.Compression;

namespace Lzf
{
	public static class LZF
	{
		public static byte[] Compress(byte[] input)
		{
			using (MemoryStream output = new MemoryStream())
			{
				using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
					deflate.Write(input, 0, input.Length);
				return output.ToArray();
			}
		}

		/// <summary>
		/// Only Deflate data can be read here, so bytes in the real LZF format will not decompress.
		/// </summary>
		public static byte[] Decompress(byte[] input)
		{
			using (DeflateStream deflate = new DeflateStream(new MemoryStream(input), CompressionMode.Decompress))
			using (MemoryStream output = new MemoryStream())
			{
				deflate.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
