using System.IO;


namespace QuaneRen.Globals.Service.EncryptionProvider
{
	/// <summary>
	/// Handed in by the caller under Consts.EncryptionSinkProperties.EncryptionProvider.
	/// </summary>
	public interface IEncryptionClientProvider : IServiceProviderBase
	{
		Stream Encrypt(Stream stream, out string sessionKey, out byte[] initializationVector);
		Stream Decrypt(Stream stream, string sessionKey, byte[] initializationVector);
	}
}
