/*
 * Compresses outgoing remoting request streams on the client and decompresses the replies, for
 * both synchronous and asynchronous calls. Requests pass through CompressData before the next
 * sink, and replies pass through DecompressData on the way back. Client and server agree on what
 * was done through the CompressProviderID and IsCompressed transport headers. A compression
 * provider is created from the stored ID on each compress or decompress call, and the body is sent
 * uncompressed when compression would make it larger.
 */
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Remoting.Sink;
using QuaneRen.Globals.Service.CompressProvider;


namespace QuaneRen.Globals.Remoting.Sink.CompressSink
{
	public class CompressClientSink : BaseChannelSinkWithProperties, IClientChannelSink
	{
		private IClientChannelSink nextSink;
		/// <summary>
		/// ID of the compression provider to use; CompressClientSinkProvider has already checked
		/// that a provider can be created for it.
		/// </summary>
		private string providerID;

		public CompressClientSink(IClientChannelSink nextSink, string providerID)
		{
			this.nextSink = nextSink;
			this.providerID = providerID;
		}
		
		
		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, 
			out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			requestStream = this.CompressData(requestStream, requestHeaders);
			this.nextSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
			responseStream = this.DecompressData(responseStream, responseHeaders);
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			stream = this.CompressData(stream, headers);
			// Registering with a null state makes the stack call AsyncProcessResponse on this sink
			// when the reply arrives, and that is where the reply is decompressed.
			sinkStack.Push(this, null);
			this.nextSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
		}


		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders responseHeaders, Stream stream)
		{
			stream = this.DecompressData(stream, responseHeaders);
			sinkStack.AsyncProcessResponse(responseHeaders, stream);
		}

		/// <summary>
		/// Returning null leaves creating the request stream to the formatter, so compression works
		/// on a finished stream.
		/// </summary>
		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers) { return null; }
		
		public IClientChannelSink NextChannelSink { get { return this.nextSink; } }

		// помещает сжимает данные и помещает их в поток
		private Stream CompressData(Stream decompressedStream, ITransportHeaders requestHeaders)
		{
			ICompressClientProvider provider = CompressSinkHelper.CreateClientCompressProvider(this.providerID);
			Stream compressedStream = provider.Compress(decompressedStream);
			// Rewinds the source so that, if it is returned below, the next sink reads it from the
			// start.
			decompressedStream.Seek(0, SeekOrigin.Begin);

			requestHeaders[Consts.TransportHeaderProperties.CompressProviderID] = provider.ProviderID;
			
			// Ties go to the compressed stream. 1000 bytes that compress to 1200 are sent raw with
			// IsCompressed set to False, while 1000 bytes that compress to 1000 or 400 are sent
			// compressed.
			if (compressedStream.Length > decompressedStream.Length) // если данные больше, то отсылаем не сжатыми
			{
				requestHeaders[Consts.TransportHeaderProperties.IsCompressed] = Consts.TransportHeaderProperties.False;
				return decompressedStream;
			}
			else
			{
				requestHeaders[Consts.TransportHeaderProperties.IsCompressed] = Consts.TransportHeaderProperties.True;
				return compressedStream;
			}
		}

		// распаковывает сжатые данные и помещает их в поток
		private Stream DecompressData(Stream compressedData, ITransportHeaders responseHeaders)
		{
			// A missing IsCompressed header counts as False, so a reply from a server without this
			// sink passes through unchanged.
			if (((string)responseHeaders[Consts.TransportHeaderProperties.IsCompressed]) != Consts.TransportHeaderProperties.True)
			{
				return compressedData;
			}
			else
			{
				// The server echoes the request's provider ID, so any other ID means this provider
				// cannot decode the reply.
				if (((string)responseHeaders[Consts.TransportHeaderProperties.CompressProviderID]) != this.providerID)
				{
					throw new RemotingException(CultureStrings.CompressProviderMismatch);
				}
				return CompressSinkHelper.CreateClientCompressProvider(this.providerID).Decompress(compressedData);
			}
		}
	}
}
