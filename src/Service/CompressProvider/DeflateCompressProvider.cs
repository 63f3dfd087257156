using System.IO;
using System.IO.Compression;


namespace QuaneRen.Globals.Service.CompressProvider
{
	/// <summary>
	/// The library's own compression provider, Deflate from System.IO.Compression. Its client and
	/// server forms below share this id.
	/// </summary>
	public abstract class DeflateCompressProvider
	{
		public const string ID = "Deflate";

		public string ProviderID { get { return ID; } }

		// The streams handed back are made with MemoryStream's parameterless constructor, because
		// the TCP channel calls GetBuffer() on them.
		public Stream Compress(Stream stream)
		{
			MemoryStream compressedStream = new MemoryStream();
			using (DeflateStream deflateStream = new DeflateStream(compressedStream, CompressionMode.Compress, true))
			{
				stream.CopyTo(deflateStream);
			}
			compressedStream.Position = 0;
			return compressedStream;
		}

		public Stream Decompress(Stream stream)
		{
			MemoryStream decompressedStream = new MemoryStream();
			using (DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress, true))
			{
				deflateStream.CopyTo(decompressedStream);
			}
			decompressedStream.Position = 0;
			return decompressedStream;
		}
	}

	[ServiceType(ServiceType.ClientChannelService)]
	public class DeflateCompressClientProvider : DeflateCompressProvider, ICompressClientProvider { }

	[ServiceType(ServiceType.ServerChannelService)]
	public class DeflateCompressServerProvider : DeflateCompressProvider, ICompressServerProvider { }
}
