/*
 * Tests the compression sinks alone, with a recording or one-way sink after them, and end to end
 * over a loopback channel, plus the factory lookup that turns a provider id into a client or
 * server provider. The classes at the end give that lookup one id matched twice and one class it
 * cannot build.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using QuaneRen.Globals.Remoting.Sink.CompressSink;
using QuaneRen.Globals.Service;
using QuaneRen.Globals.Service.CompressProvider;
using Xunit;


namespace QuaneRen.Globals.Remoting.Sink.Tests
{
	public class CompressSinkTests
	{
		/// <summary>
		/// The sink provider property key is compressProviderID in lower case, not the transport
		/// header name.
		/// </summary>
		private static Hashtable DeflateProperties()
		{
			Hashtable properties = new Hashtable();
			properties[Consts.CompressSinkProperties.CompressProviderID] = DeflateCompressProvider.ID;
			return properties;
		}

		[Fact]
		public void CallComesBackThroughCompressedChannel()
		{
			IClientChannelSinkProvider clientChain = new BinaryClientFormatterSinkProvider();
			clientChain.Next = new CompressClientSinkProvider(DeflateProperties());
			IServerChannelSinkProvider serverChain = new CompressServerSinkProvider();
			serverChain.Next = new BinaryServerFormatterSinkProvider();

			// A run of one repeated character compresses well, so the request should take the
			// compressed path.
			string text = new string('z', 5000);
			Assert.Equal("echo: " + text, Loopback.Echo(clientChain, serverChain, text));
		}

		[Fact]
		public void ClientSendsCompressedFormOnlyWhenNotLonger()
		{
			byte[] noise = new byte[2000];
			// A fixed seed gives the same bytes on every run, and random data does not shrink
			// under Deflate, unlike the zero-filled body.
			new Random(1).NextBytes(noise);

			foreach (byte[] body in new byte[][] { new byte[2000], noise })
			{
				RecordingClientSink next = new RecordingClientSink();
				ITransportHeaders responseHeaders;
				Stream responseStream;
				MemoryStream request = new MemoryStream(body);
				new CompressClientSink(next, DeflateCompressProvider.ID).ProcessMessage(null, new TransportHeaders(), request, out responseHeaders, out responseStream);

				// The zero-filled body is expected compressed; the noise is expected sent as is,
				// with IsCompressed False and the same stream object passed on, compared by
				// reference.
				bool compressed = body != noise;
				Assert.Equal(DeflateCompressProvider.ID, next.RequestHeaders[Consts.TransportHeaderProperties.CompressProviderID]);
				Assert.Equal(compressed ? Consts.TransportHeaderProperties.True : Consts.TransportHeaderProperties.False, next.RequestHeaders[Consts.TransportHeaderProperties.IsCompressed]);
				Assert.Equal(compressed, next.RequestStream.Length < body.Length);
				Assert.Equal(compressed, next.RequestStream != request);
			}
		}

		[Fact]
		public void ClientRefusesReplyCompressedByAnotherProvider()
		{
			RecordingClientSink next = new RecordingClientSink();
			next.ResponseHeaders[Consts.TransportHeaderProperties.IsCompressed] = Consts.TransportHeaderProperties.True;
			// The reply claims compression by a provider other than the client's own, which the
			// test expects refused with RemotingException.
			next.ResponseHeaders[Consts.TransportHeaderProperties.CompressProviderID] = "Other";
			ITransportHeaders responseHeaders;
			Stream responseStream;

			Assert.Throws<RemotingException>(() => new CompressClientSink(next, DeflateCompressProvider.ID)
				.ProcessMessage(null, new TransportHeaders(), new MemoryStream(new byte[10]), out responseHeaders, out responseStream));
		}

		[Fact]
		public void ServerLeavesOneWayCallWithoutReply()
		{
			TransportHeaders requestHeaders = new TransportHeaders();
			// No IsCompressed header, an empty stream, and a next sink that returns OneWay with no
			// response stream; the sink must pass OneWay back without failing.
			requestHeaders[Consts.TransportHeaderProperties.CompressProviderID] = DeflateCompressProvider.ID;
			IMessage responseMsg;
			ITransportHeaders responseHeaders;
			Stream responseStream;

			Assert.Equal(ServerProcessing.OneWay, new CompressServerSink(new OneWayServerSink())
				.ProcessMessage(new ServerChannelSinkStack(), null, requestHeaders, new MemoryStream(), out responseMsg, out responseHeaders, out responseStream));
		}

		[Fact]
		public void ClientProviderNeedsAKnownID()
		{
			// A missing id and an unknown id must both fail when the provider is built, not on the
			// first call.
			Assert.Throws<RemotingException>(() => new CompressClientSinkProvider(new Hashtable()));
			Hashtable properties = new Hashtable();
			properties[Consts.CompressSinkProperties.CompressProviderID] = "NoSuchProvider";
			Assert.Throws<RemotingException>(() => new CompressClientSinkProvider(properties));
		}

		[Fact]
		public void FactoryPicksTheSideAskedAndReportsNoneAndSeveral()
		{
			// One id, two classes: the ServiceType attribute decides which one each side gets.
			Assert.IsType<DeflateCompressServerProvider>(ServiceProviderFactory.CreateServerCachedService(DeflateCompressProvider.ID));
			Assert.IsType<DeflateCompressClientProvider>(ServiceProviderFactory.CreateClientCachedService(DeflateCompressProvider.ID));

			// The messages must name the id, both when no class matches and when two do.
			Assert.Contains("NoSuchProvider", Assert.Throws<TypeLoadException>(() => ServiceProviderFactory.CreateClientCachedService("NoSuchProvider")).Message);
			Assert.Contains("Twice", Assert.Throws<TypeLoadException>(() => ServiceProviderFactory.CreateClientCachedService("Twice")).Message);
		}
	}

	/// <summary>
	/// TwiceSecond inherits from TwiceFirst but carries its own attribute, as ServiceTypeAttribute
	/// has Inherited = false; both are concrete with parameterless constructors, so LoadByInterface
	/// builds both and the id Twice has two client matches.
	/// </summary>
	[ServiceType(ServiceType.ClientChannelService)]
	public class TwiceFirst : IServiceProviderBase
	{
		public string ProviderID { get { return "Twice"; } }
	}

	[ServiceType(ServiceType.ClientChannelService)]
	public class TwiceSecond : TwiceFirst { }

	// The factory must pass over a class it cannot build, or every lookup fails.
	public class BuiltWithArgument : IServiceProviderBase
	{
		/// <summary>
		/// LoadByInterface skips this class because GetConstructor(Type.EmptyTypes) is null for it.
		/// </summary>
		public BuiltWithArgument(string id) { }

		public string ProviderID { get { return "Twice"; } }
	}
}
