/*
 * Builds EncryptionClientSink instances for a client channel and hands each one the same
 * encryption provider, taken from the sink properties.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Service.EncryptionProvider;
using QuaneRen.Globals.Remoting.Sink;


namespace QuaneRen.Globals.Remoting.Sink.EncryptionSink
{
	public class EncryptionClientSinkProvider : IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider nextProvider;
		private IEncryptionClientProvider encryptionProvider;

		public EncryptionClientSinkProvider(IDictionary properties)
		{
			// The property must hold a provider object that implements IEncryptionClientProvider,
			// not an ID string; a missing entry or any other value throws RemotingException.
			if (!properties.Contains(Consts.EncryptionSinkProperties.EncryptionProvider) 
				|| !(properties[Consts.EncryptionSinkProperties.EncryptionProvider] is IEncryptionClientProvider))
			{ 
				throw new RemotingException(CultureStrings.EncryptionProviderNotFound); 
			}
			this.encryptionProvider = (IEncryptionClientProvider)properties[Consts.EncryptionSinkProperties.EncryptionProvider];
		}

		public IClientChannelSinkProvider Next 
		{ 
			get { return this.nextProvider; } 
			set { this.nextProvider = value; } 
		}
		
		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			// The next sink is created first and then wrapped, so encryption runs before it on
			// requests; Next must be set before this is called.
			return new EncryptionClientSink(this.nextProvider.CreateSink(channel, url, remoteChannelData), this.encryptionProvider);
		}
	}
}
