/*
 * Decompresses incoming remoting requests on the server and compresses the replies with the same
 * provider the client named. A request's CompressProviderID header decides both directions:
 * without it, the request and the reply pass through untouched. The request headers are pushed on
 * the sink stack as state so that AsyncProcessResponse can make the same choice for asynchronous
 * replies. Providers are created per call from the header's ID, and a reply is sent uncompressed
 * when compression would enlarge it.
 */
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using QuaneRen.Globals.Remoting.Sink;
using QuaneRen.Globals.Service.CompressProvider;


namespace QuaneRen.Globals.Remoting.Sink.CompressSink
{
	public class CompressServerSink : BaseChannelSinkWithProperties, IServerChannelSink
	{
		private IServerChannelSink nextSink;


		public CompressServerSink(IServerChannelSink nextSink)
		{
			this.nextSink = nextSink;
		}

		

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, 
			out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			if (requestHeaders[Consts.TransportHeaderProperties.CompressProviderID] != null) // если нет header-а запрос пришел не сжатым и следует отсылать тоже не сжатым
			{
				requestStream = DecompressData(requestStream, requestHeaders);
			}

			// The request headers become the state passed back to AsyncProcessResponse, which
			// needs the client's provider ID to compress the reply.
			sinkStack.Push(this, requestHeaders);

			ServerProcessing nextProcessing = this.nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, 
				out responseMsg, out responseHeaders, out responseStream);

			// A one-way call has no reply, and an asynchronous one is answered in AsyncProcessResponse.
			if (nextProcessing != ServerProcessing.Complete) { return nextProcessing; }

			if (requestHeaders[Consts.TransportHeaderProperties.CompressProviderID] != null)  // если нет header-а запрос пришел не сжатым и следует отсылать тоже не сжатым
			{
				// Compression settings are read from the request headers but written into the
				// response headers, which the client's DecompressData checks.
				responseStream = CompressData(responseStream, requestHeaders, responseHeaders);
			}

			return nextProcessing;
		}


		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders responseHeaders, Stream responseStream)
		{
			// This is the requestHeaders object pushed in ProcessMessage.
			ITransportHeaders requestHeaders = (ITransportHeaders)state;

			if (requestHeaders[Consts.TransportHeaderProperties.CompressProviderID] != null) // если нет header-а запрос пришел не сжатым и следует отсылать тоже не сжатым
			{
				responseStream = CompressData(responseStream, requestHeaders, responseHeaders);
			}

			sinkStack.AsyncProcessResponse(msg, responseHeaders, responseStream);
		}


		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers) { return null; }

		public IServerChannelSink NextChannelSink { get { return this.nextSink; } }


		/// <summary>
		/// Mirrors the client's CompressData: it rewinds the source, echoes the provider ID, and
		/// falls back to the raw stream when the compressed one is longer, for example when 50
		/// bytes grow to 70.
		/// </summary>
		private Stream CompressData(Stream decompressedStream, ITransportHeaders requestHeaders, ITransportHeaders responseHeaders)
		{
			string compressProviderID = (string)requestHeaders[Consts.TransportHeaderProperties.CompressProviderID];

			ICompressServerProvider provider = CompressSinkHelper.CreateServerCompressProvider(compressProviderID);
			Stream compressedStream = provider.Compress(decompressedStream);
			decompressedStream.Seek(0, SeekOrigin.Begin);

			responseHeaders[Consts.TransportHeaderProperties.CompressProviderID] = compressProviderID;

			if (compressedStream.Length > decompressedStream.Length) // если данные больше, то отсылаем не сжатыми
			{
				responseHeaders[Consts.TransportHeaderProperties.IsCompressed] = Consts.TransportHeaderProperties.False;
				return decompressedStream;
			}
			else
			{
				responseHeaders[Consts.TransportHeaderProperties.IsCompressed] = Consts.TransportHeaderProperties.True;
				return compressedStream;
			}
		}


		private Stream DecompressData(Stream compressedData, ITransportHeaders requestHeaders)
		{
			// A request that carries a provider ID but has IsCompressed not set to True was left
			// raw by the client, because compression would have enlarged it.
			if (((string)requestHeaders[Consts.TransportHeaderProperties.IsCompressed]) != Consts.TransportHeaderProperties.True)
			{
				return compressedData;
			}
			else
			{
				return CompressSinkHelper.CreateServerCompressProvider((string)requestHeaders[Consts.TransportHeaderProperties.CompressProviderID]).Decompress(compressedData);
			}
		}
	}
}
