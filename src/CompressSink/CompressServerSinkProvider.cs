/*
 * Builds CompressServerSink instances for a server channel; it takes no settings, because each
 * request names its own compression provider in a header.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using QuaneRen.Globals.Remoting.Sink.CompressSink;


namespace QuaneRen.Globals.Remoting.Sink.CompressSink
{
	public class CompressServerSinkProvider : IServerChannelSinkProvider
	{
		private IServerChannelSinkProvider nextProvider;

		public CompressServerSinkProvider() { }

		public IServerChannelSinkProvider Next 
		{ 
			get { return this.nextProvider; } 
			set { this.nextProvider = value; } 
		}
		
		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			// Next must be set before this is called; the created sink wraps the next one.
			return new CompressServerSink(this.nextProvider.CreateSink(channel));
		}

		public void GetChannelData(IChannelDataStore channelData) { }
	}
}
