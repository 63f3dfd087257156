/*
 * Tests the encryption sinks with the example's AesEncryptionProvider: a round trip over a
 * loopback channel, the client and server sinks alone with a recording or one-way sink after them,
 * and the sink providers' checks on the provider they are handed.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

using QuaneRen.Globals.Remoting.Sink.EncryptionSink;
using QuaneRen.Globals.Remoting.Sink.Example;
using Xunit;


namespace QuaneRen.Globals.Remoting.Sink.Tests
{
	public class EncryptionSinkTests
	{
		/// <summary>
		/// One instance with a 32-byte key serves both sides, so each side unwraps the session keys
		/// the other wraps.
		/// </summary>
		private static readonly AesEncryptionProvider provider = new AesEncryptionProvider(new byte[32]);

		/// <summary>
		/// Takes object so a test can hand in something that is not a provider.
		/// </summary>
		private static Hashtable ProviderProperties(object encryptionProvider)
		{
			Hashtable properties = new Hashtable();
			properties[Consts.EncryptionSinkProperties.EncryptionProvider] = encryptionProvider;
			return properties;
		}

		[Fact]
		public void CallComesBackThroughEncryptedChannel()
		{
			IClientChannelSinkProvider clientChain = new BinaryClientFormatterSinkProvider();
			clientChain.Next = new EncryptionClientSinkProvider(ProviderProperties(provider));
			IServerChannelSinkProvider serverChain = new EncryptionServerSinkProvider(ProviderProperties(provider));
			serverChain.Next = new BinaryServerFormatterSinkProvider();

			Assert.Equal("echo: secret", Loopback.Echo(clientChain, serverChain, "secret"));
		}

		[Fact]
		public void ClientSendsEncryptedRequestAndRefusesReplyOfAnotherProvider()
		{
			RecordingClientSink next = new RecordingClientSink();
			next.ResponseHeaders[Consts.TransportHeaderProperties.EncryptionProviderID] = "Other";
			// The value key is three characters long and so not valid Base64, meaning an unwrap
			// would throw FormatException; the expected RemotingException has to come from the
			// provider id check.
			next.ResponseHeaders[Consts.TransportHeaderProperties.SessionKey] = "key";
			// Sixteen bytes, the size of the AES block.
			next.ResponseHeaders[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(new byte[16]);
			byte[] request = new byte[100];
			ITransportHeaders responseHeaders;
			Stream responseStream;

			Assert.Throws<RemotingException>(() => new EncryptionClientSink(next, provider)
				.ProcessMessage(null, new TransportHeaders(), new MemoryStream(request), out responseHeaders, out responseStream));

			// RecordingClientSink kept the request before the refusal: it must be encrypted,
			// differ from the 100 plain bytes, and carry a 16-byte vector and the Aes id.
			Assert.NotEqual(request, ((MemoryStream)next.RequestStream).ToArray());
			Assert.NotEmpty((string)next.RequestHeaders[Consts.TransportHeaderProperties.SessionKey]);
			Assert.Equal(16, Convert.FromBase64String((string)next.RequestHeaders[Consts.TransportHeaderProperties.InitializationVector]).Length);
			Assert.Equal(AesEncryptionProvider.ID, next.RequestHeaders[Consts.TransportHeaderProperties.EncryptionProviderID]);
		}

		[Fact]
		public void ServerRefusesRequestOfAnotherProvider()
		{
			TransportHeaders requestHeaders = new TransportHeaders();
			requestHeaders[Consts.TransportHeaderProperties.EncryptionProviderID] = "Other";
			requestHeaders[Consts.TransportHeaderProperties.SessionKey] = "key";
			requestHeaders[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(new byte[16]);
			IMessage responseMsg;
			ITransportHeaders responseHeaders;
			Stream responseStream;

			// With null for the next sink and the stack, any use of them would throw another
			// exception type, so the refusal must come first.
			Assert.Throws<RemotingException>(() => new EncryptionServerSink(null, provider)
				.ProcessMessage(null, null, requestHeaders, new MemoryStream(), out responseMsg, out responseHeaders, out responseStream));
		}

		[Fact]
		public void ServerLeavesOneWayCallWithoutReply()
		{
			string sessionKey;
			byte[] initializationVector;
			TransportHeaders requestHeaders = new TransportHeaders();
			// A real request from the client-side overload, so the server sink can unwrap the key
			// and decrypt; the next sink then returns OneWay with no stream to encrypt.
			Stream requestStream = provider.Encrypt(new MemoryStream(new byte[100]), out sessionKey, out initializationVector);
			requestHeaders[Consts.TransportHeaderProperties.EncryptionProviderID] = AesEncryptionProvider.ID;
			requestHeaders[Consts.TransportHeaderProperties.SessionKey] = sessionKey;
			requestHeaders[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(initializationVector);
			IMessage responseMsg;
			ITransportHeaders responseHeaders;
			Stream responseStream;

			Assert.Equal(ServerProcessing.OneWay, new EncryptionServerSink(new OneWayServerSink(), provider)
				.ProcessMessage(new ServerChannelSinkStack(), null, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream));
		}

		[Fact]
		public void SinkProvidersNeedAProviderOfTheirType()
		{
			// A missing entry and a value of the wrong type both fail at construction, on each
			// side.
			Assert.Throws<RemotingException>(() => new EncryptionClientSinkProvider(new Hashtable()));
			Assert.Throws<RemotingException>(() => new EncryptionClientSinkProvider(ProviderProperties("not a provider")));
			Assert.Throws<RemotingException>(() => new EncryptionServerSinkProvider(new Hashtable()));
			Assert.Throws<RemotingException>(() => new EncryptionServerSinkProvider(ProviderProperties("not a provider")));
		}
	}
}
