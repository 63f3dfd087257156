/*
 * Builds EncryptionServerSink instances for a server channel and hands each one the same
 * encryption provider, taken from the sink properties.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Remoting.Sink;
using QuaneRen.Globals.Service.EncryptionProvider;


namespace QuaneRen.Globals.Remoting.Sink.EncryptionSink
{
	public class EncryptionServerSinkProvider : IServerChannelSinkProvider
	{
		private IServerChannelSinkProvider nextProvider;
		private IEncryptionServerProvider encryptionProvider;

		public EncryptionServerSinkProvider(IDictionary properties)
		{
			// The property must hold a provider object that implements IEncryptionServerProvider;
			// a missing entry, a client-only provider or any other value throws RemotingException.
			if (!properties.Contains(Consts.EncryptionSinkProperties.EncryptionProvider) 
				|| !(properties[Consts.EncryptionSinkProperties.EncryptionProvider] is IEncryptionServerProvider))
			{ 
				throw new RemotingException(CultureStrings.EncryptionProviderNotFound); 
			}
			this.encryptionProvider = (IEncryptionServerProvider)properties[Consts.EncryptionSinkProperties.EncryptionProvider];
		}

		public IServerChannelSinkProvider Next 
		{ 
			get { return this.nextProvider; } 
			set { this.nextProvider = value; } 
		}
		
		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			// Next must be set before this is called; the created sink wraps the next one, so it
			// decrypts requests before they reach that sink.
			return new EncryptionServerSink(this.nextProvider.CreateSink(channel), this.encryptionProvider);
		}

		public void GetChannelData(IChannelDataStore channelData) { }
	}
}
