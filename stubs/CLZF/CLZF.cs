// Stand-in for CLZF (the C# LZF port): compresses with System.IO.Compression's Deflate instead of LZF.
using System.IO;
using System.IO.Compression;

public static class CLZF {
	public static byte[] Compress(byte[] inputBytes) {
		using (MemoryStream output = new MemoryStream()) {
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal)) {
				deflate.Write(inputBytes, 0, inputBytes.Length);
			}
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] inputBytes) {
		using (DeflateStream deflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
		using (MemoryStream output = new MemoryStream()) {
			deflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
