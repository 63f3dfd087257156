/*
 * The client side's compression service: its id plus Compress and Decompress.
 */
using System.IO;


namespace QuaneRen.Globals.Service.CompressProvider
{
	public interface ICompressClientProvider : IServiceProviderBase
	{
		Stream Compress(Stream stream);
		Stream Decompress(Stream stream);
	}
}
