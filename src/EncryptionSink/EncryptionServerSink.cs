/*
 * Decrypts incoming remoting requests on the server and encrypts the replies with the session key
 * the client sent. The request must name this sink's provider and carry a non-empty session key
 * and a vector, or a RemotingException is thrown before any decryption. The session key is pushed
 * on the sink stack as state, so synchronous replies here and asynchronous replies in
 * AsyncProcessResponse are both encrypted with it under a new vector.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Remoting.Sink;
using QuaneRen.Globals.Service;
using QuaneRen.Globals.Service.EncryptionProvider;


namespace QuaneRen.Globals.Remoting.Sink.EncryptionSink
{
	public class EncryptionServerSink : BaseChannelSinkWithProperties, IServerChannelSink
	{
		private IServerChannelSink nextSink;
		private IEncryptionServerProvider encryptionProvider;

		public EncryptionServerSink(IServerChannelSink nextSink, IEncryptionServerProvider encryptionProvider)
		{
			this.nextSink = nextSink;
			this.encryptionProvider = encryptionProvider;
		}


		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, 
			out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			string providerID = (string)requestHeaders[Consts.TransportHeaderProperties.EncryptionProviderID];
			string sessionKey = (string)requestHeaders[Consts.TransportHeaderProperties.SessionKey];
			// A missing vector header becomes null and is rejected below; malformed Base64 throws
			// FormatException.
			byte[] initializationVector = requestHeaders[Consts.TransportHeaderProperties.InitializationVector] == null ? null : Convert.FromBase64String((string)requestHeaders[Consts.TransportHeaderProperties.InitializationVector]);
			
			if (providerID != this.encryptionProvider.ProviderID) { throw new RemotingException(CultureStrings.EncryptionProviderNameNotCorrect); }
			if (string.IsNullOrEmpty(sessionKey)) { throw new RemotingException(CultureStrings.TransportHeaderSessionKeyNotFound); }
			if (initializationVector == null) { throw new RemotingException(CultureStrings.TransportHeaderInitializationVectorNotFound); }
			
			requestStream = this.encryptionProvider.Decrypt(requestStream, sessionKey, initializationVector);

			// The session key is the only state AsyncProcessResponse needs to encrypt a delayed
			// reply.
			sinkStack.Push(this, sessionKey);

			ServerProcessing nextProcessing = this.nextSink.ProcessMessage(sinkStack, requestMsg, requestHeaders, 
				requestStream, out responseMsg, out responseHeaders, out responseStream);

			// A one-way call has no reply, and an asynchronous one is answered in AsyncProcessResponse.
			if (nextProcessing != ServerProcessing.Complete) { return nextProcessing; }

			// The reply reuses the client's session key but gets a new vector from Encrypt, and
			// the client reads that vector back from the headers written below.
			responseStream = this.encryptionProvider.Encrypt(responseStream, sessionKey, out initializationVector);

			responseHeaders[Consts.TransportHeaderProperties.EncryptionProviderID] = this.encryptionProvider.ProviderID;
			responseHeaders[Consts.TransportHeaderProperties.SessionKey] = sessionKey;
			responseHeaders[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(initializationVector);

			return nextProcessing;
		}
		
		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			// The state is the session key pushed in ProcessMessage.
			string sessionKey = (string)state;
			byte[] initializationVector;

			// Encrypts the reply and writes the same three headers as the synchronous path,
			// because the client's checks require all of them.
			stream = this.encryptionProvider.Encrypt(stream, sessionKey, out initializationVector);

			headers[Consts.TransportHeaderProperties.EncryptionProviderID] = this.encryptionProvider.ProviderID;
			headers[Consts.TransportHeaderProperties.SessionKey] = sessionKey;
			headers[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(initializationVector);

			sinkStack.AsyncProcessResponse(msg, headers, stream);
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers) { return null; }

		public IServerChannelSink NextChannelSink { get { return this.nextSink; } }
	}
}
