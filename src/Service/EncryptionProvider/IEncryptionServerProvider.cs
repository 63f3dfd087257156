using System.IO;


namespace QuaneRen.Globals.Service.EncryptionProvider
{
	/// <summary>
	/// Handed in by the caller under Consts.EncryptionSinkProperties.EncryptionProvider.
	/// </summary>
	public interface IEncryptionServerProvider : IServiceProviderBase
	{
		Stream Encrypt(Stream stream, string sessionKey, out byte[] initializationVector);
		Stream Decrypt(Stream stream, string sessionKey, byte[] initializationVector);
	}
}
