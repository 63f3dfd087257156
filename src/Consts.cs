namespace QuaneRen.Globals.Remoting.Sink
{
	/// <summary>
	/// The names the sinks read and write: transport headers and sink provider properties.
	/// </summary>
	public sealed class Consts
	{
		private Consts() { }

		public sealed class TransportHeaderProperties
		{
			private TransportHeaderProperties() { }

			public const string CompressProviderID = "CompressProviderID";
			public const string IsCompressed = "IsCompressed";
			public const string SessionKey = "SessionKey";
			public const string InitializationVector = "InitializationVector";
			public const string EncryptionProviderID = "EncryptionProviderID";

			public const string True = "True";
			public const string False = "False";
		}

		public sealed class CompressSinkProperties
		{
			private CompressSinkProperties() { }

			/// <summary>
			/// The id of the compression provider the client sink uses.
			/// </summary>
			public const string CompressProviderID = "compressProviderID";
		}

		public sealed class EncryptionSinkProperties
		{
			private EncryptionSinkProperties() { }

			/// <summary>
			/// The encryption provider instance the caller hands to a sink provider.
			/// </summary>
			public const string EncryptionProvider = "encryptionProvider";
		}
	}
}
