using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Remoting.Messaging;

using QuaneRen.Globals.Remoting.Sink.Example;
using Xunit;

// Each test registers its own channel, and a call goes through the first registered channel that
// takes its URL, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneRen.Globals.Remoting.Sink.Tests
{
	internal static class Loopback
	{
		/// <summary>
		/// Registers one TcpChannel on 127.0.0.1 with the given chains, publishes the example's
		/// EchoService on it and calls that through a proxy.
		/// </summary>
		public static string Echo(IClientChannelSinkProvider clientChain, IServerChannelSinkProvider serverChain, string text)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			Hashtable properties = new Hashtable();
			properties["name"] = "loopback" + port;
			properties["port"] = port;
			properties["bindTo"] = "127.0.0.1";
			TcpChannel channel = new TcpChannel(properties, clientChain, serverChain);
			ChannelServices.RegisterChannel(channel, false);
			EchoService service = new EchoService();
			RemotingServices.Marshal(service, "echo");
			try
			{
				EchoService proxy = (EchoService)Activator.GetObject(typeof(EchoService), "tcp://127.0.0.1:" + port + "/echo");
				return proxy.Echo(text);
			}
			finally
			{
				RemotingServices.Disconnect(service);
				ChannelServices.UnregisterChannel(channel);
			}
		}
	}

	/// <summary>
	/// Stands after a client sink under test: it keeps what it is handed and answers with the
	/// response it is given.
	/// </summary>
	internal class RecordingClientSink : IClientChannelSink
	{
		public ITransportHeaders RequestHeaders;
		public Stream RequestStream;
		public ITransportHeaders ResponseHeaders = new TransportHeaders();
		public Stream ResponseStream = new MemoryStream();

		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
			out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			this.RequestHeaders = requestHeaders;
			this.RequestStream = requestStream;
			responseHeaders = this.ResponseHeaders;
			responseStream = this.ResponseStream;
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream) { throw new NotSupportedException(); }

		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream) { throw new NotSupportedException(); }

		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers) { return null; }

		public IClientChannelSink NextChannelSink { get { return null; } }

		public IDictionary Properties { get { return null; } }
	}

	/// <summary>
	/// Stands after a server sink under test and answers as the dispatcher does for a one-way
	/// call: no reply message, headers or stream.
	/// </summary>
	internal class OneWayServerSink : IServerChannelSink
	{
		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream,
			out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			responseMsg = null;
			responseHeaders = null;
			responseStream = null;
			return ServerProcessing.OneWay;
		}

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream) { throw new NotSupportedException(); }

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers) { return null; }

		public IServerChannelSink NextChannelSink { get { return null; } }

		public IDictionary Properties { get { return null; } }
	}
}
