/*
 * Builds CompressClientSink instances for a client channel. It reads the compression provider ID
 * once from the channel's sink properties and fails at configuration time if the ID is missing or
 * no provider can be created for it.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Channels;

using QuaneRen.Globals.Service.CompressProvider;


namespace QuaneRen.Globals.Remoting.Sink.CompressSink
{
	public class CompressClientSinkProvider : IClientChannelSinkProvider
	{
		private IClientChannelSinkProvider nextProvider;
		private string providerID;

		public CompressClientSinkProvider(IDictionary properties)
		{
			if (!properties.Contains(Consts.CompressSinkProperties.CompressProviderID)) { throw new RemotingException(CultureStrings.CompressProviderNotFound); }
			this.providerID = (string)properties[Consts.CompressSinkProperties.CompressProviderID];
			if (CompressSinkHelper.CreateClientCompressProvider(this.providerID) == null) { throw new RemotingException(CultureStrings.CompressProviderNotFound); }
		}


		public IClientChannelSinkProvider Next
		{
			get { return this.nextProvider; }
			set { this.nextProvider = value; }
		}

		public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
		{
			// The next sink is created first and then wrapped, so compression runs before it on
			// requests; Next must be set before this is called.
			return new CompressClientSink(this.nextProvider.CreateSink(channel, url, remoteChannelData), this.providerID);
		}
	}
}
