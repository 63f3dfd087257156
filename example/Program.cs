/*
 * Builds one loopback TCP channel that is both client and server, with serialization, Deflate
 * compression and AES encryption chained in mirror order on the two sides. It publishes an
 * EchoService, then calls it through a proxy once for each command-line argument. The same
 * property table, and so the same AesEncryptionProvider and shared key, goes to both encryption
 * sink providers, so the server can unwrap the session keys the client makes.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;

using QuaneRen.Globals.Remoting.Sink.CompressSink;
using QuaneRen.Globals.Remoting.Sink.EncryptionSink;
using QuaneRen.Globals.Service.CompressProvider;


namespace QuaneRen.Globals.Remoting.Sink.Example
{
	public class EchoService : MarshalByRefObject
	{
		/// <summary>
		/// The prefix is what the tests compare replies against.
		/// </summary>
		public string Echo(string text) { return "echo: " + text; }
	}

	/// <summary>
	/// The caller of the library: one TcpChannel on 127.0.0.1 whose chains hold the compression
	/// and encryption sinks, a service published on it, and one call to it for each argument.
	/// </summary>
	internal class Program
	{
		private delegate string EchoCall(string text);

		private static void Main(string[] args)
		{
			// Throws if the Port setting is missing or is not a number.
			int port = int.Parse(ConfigurationManager.AppSettings["Port"]);

			Hashtable compressProperties = new Hashtable();
			compressProperties[Consts.CompressSinkProperties.CompressProviderID] = DeflateCompressProvider.ID;
			Hashtable encryptionProperties = new Hashtable();
			encryptionProperties[Consts.EncryptionSinkProperties.EncryptionProvider] =
				new AesEncryptionProvider(Convert.FromBase64String(ConfigurationManager.AppSettings["SharedKey"]));

			// Client order is formatter, compression, encryption, so a request is serialized, then
			// compressed, then encrypted; the server chain below runs the same steps in reverse.
			IClientChannelSinkProvider clientChain = new BinaryClientFormatterSinkProvider();
			clientChain.Next = new CompressClientSinkProvider(compressProperties);
			clientChain.Next.Next = new EncryptionClientSinkProvider(encryptionProperties);

			IServerChannelSinkProvider serverChain = new EncryptionServerSinkProvider(encryptionProperties);
			serverChain.Next = new CompressServerSinkProvider();
			serverChain.Next.Next = new BinaryServerFormatterSinkProvider();

			Hashtable channelProperties = new Hashtable();
			channelProperties["port"] = port;
			channelProperties["bindTo"] = "127.0.0.1";
			ChannelServices.RegisterChannel(new TcpChannel(channelProperties, clientChain, serverChain), false);
			RemotingServices.Marshal(new EchoService(), "echo");

			EchoService echo = (EchoService)Activator.GetObject(typeof(EchoService), "tcp://127.0.0.1:" + port + "/echo");
			// With no arguments no call is made and the program just exits.
			for (int i = 0; i < args.Length; i++)
			{
				// The first call is asynchronous, so the sinks' asynchronous path is used too.
				if (i == 0)
				{
					EchoCall call = echo.Echo;
					Console.WriteLine("async: " + call.EndInvoke(call.BeginInvoke(args[i], null, null)));
				}
				else
				{
					Console.WriteLine("sync:  " + echo.Echo(args[i]));
				}
			}
		}
	}
}
