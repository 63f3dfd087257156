/*
 * Encrypts outgoing remoting requests on the client and decrypts the replies, for both synchronous
 * and asynchronous calls. It uses one encryption provider object, shared by every sink its
 * provider creates. Each request is encrypted into a new stream together with a session key and an
 * initialization vector, which travel in transport headers along with the provider ID. A reply is
 * decrypted only after its headers name the same provider and carry a non-empty session key and a
 * vector; otherwise a RemotingException is thrown.
 */
using System;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Service.EncryptionProvider;
using QuaneRen.Globals.Remoting.Sink;


namespace QuaneRen.Globals.Remoting.Sink.EncryptionSink
{
	public class EncryptionClientSink : BaseChannelSinkWithProperties, IClientChannelSink
	{
		private IClientChannelSink nextSink;
		private IEncryptionClientProvider encryptionProvider;

		public EncryptionClientSink(IClientChannelSink nextSink, IEncryptionClientProvider encryptionProvider)
		{
			this.nextSink = nextSink;
			this.encryptionProvider = encryptionProvider;
		}


		public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, 
			out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			string sessionKey;
			byte[] initializationVector;

			requestStream = this.encryptionProvider.Encrypt(requestStream, out sessionKey, out initializationVector);

			requestHeaders[Consts.TransportHeaderProperties.SessionKey] = sessionKey;
			// The vector is carried as Base64 text and decoded again by whichever side reads it.
			requestHeaders[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(initializationVector);
			requestHeaders[Consts.TransportHeaderProperties.EncryptionProviderID] = this.encryptionProvider.ProviderID;

			this.nextSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);

			// The server's sink returns the request's session key with a fresh vector, so both are
			// read back from the response headers.
			sessionKey = (string)responseHeaders[Consts.TransportHeaderProperties.SessionKey];
			// A missing vector header yields null so that the check below reports it; malformed
			// Base64 throws FormatException instead.
			initializationVector = responseHeaders[Consts.TransportHeaderProperties.InitializationVector] == null ? null : Convert.FromBase64String((string)responseHeaders[Consts.TransportHeaderProperties.InitializationVector]);
			
			// All three checks run before Decrypt, so a reply with a wrong or missing header fails
			// with a RemotingException rather than inside the provider.
			if (((string)responseHeaders[Consts.TransportHeaderProperties.EncryptionProviderID]) != this.encryptionProvider.ProviderID) { throw new RemotingException(CultureStrings.EncryptionProviderNameNotCorrect); }
			if (string.IsNullOrEmpty(sessionKey)) { throw new RemotingException(CultureStrings.TransportHeaderSessionKeyNotFound); }
			if (initializationVector == null) { throw new RemotingException(CultureStrings.TransportHeaderInitializationVectorNotFound); }
			
			responseStream = this.encryptionProvider.Decrypt(responseStream, sessionKey, initializationVector);
		}

		public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			string sessionKey;
			byte[] initializationVector;

			stream = this.encryptionProvider.Encrypt(stream, out sessionKey, out initializationVector);

			headers[Consts.TransportHeaderProperties.SessionKey] = sessionKey;
			headers[Consts.TransportHeaderProperties.InitializationVector] = Convert.ToBase64String(initializationVector);
			headers[Consts.TransportHeaderProperties.EncryptionProviderID] = this.encryptionProvider.ProviderID;

			// Registers this sink for AsyncProcessResponse, which needs no state because
			// everything it uses comes from the reply headers.
			sinkStack.Push(this, null);
			nextSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
		}


		public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
		{
			// Reads and validates the headers exactly as the synchronous path does, then decrypts
			// the reply and passes it up the stack.
			string sessionKey = (string)headers[Consts.TransportHeaderProperties.SessionKey];
			byte[] initializationVector = headers[Consts.TransportHeaderProperties.InitializationVector] == null ? null : Convert.FromBase64String((string)headers[Consts.TransportHeaderProperties.InitializationVector]);

			if (((string)headers[Consts.TransportHeaderProperties.EncryptionProviderID]) != this.encryptionProvider.ProviderID) { throw new RemotingException(CultureStrings.EncryptionProviderNameNotCorrect); }
			if (string.IsNullOrEmpty(sessionKey)) { throw new RemotingException(CultureStrings.TransportHeaderSessionKeyNotFound); }
			if (initializationVector == null) { throw new RemotingException(CultureStrings.TransportHeaderInitializationVectorNotFound); }
			
			stream = this.encryptionProvider.Decrypt(stream, sessionKey, initializationVector);

			sinkStack.AsyncProcessResponse(headers, stream);
		}
		
		public Stream GetRequestStream(IMessage msg, ITransportHeaders headers) { return null; }

		public IClientChannelSink NextChannelSink { get { return this.nextSink; } }
	}
}
