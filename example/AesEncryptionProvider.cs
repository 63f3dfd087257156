using System;
using System.IO;
using System.Security.Cryptography;

using QuaneRen.Globals.Service.EncryptionProvider;


namespace QuaneRen.Globals.Remoting.Sink.Example
{
	/// <summary>
	/// The example's encryption provider, for both sides: AES with a fresh session key for each
	/// request. The session key goes into the headers only wrapped with the key both sides share.
	/// </summary>
	public class AesEncryptionProvider : IEncryptionClientProvider, IEncryptionServerProvider
	{
		public const string ID = "Aes";

		private byte[] sharedKey;

		public AesEncryptionProvider(byte[] sharedKey)
		{
			this.sharedKey = sharedKey;
		}

		public string ProviderID { get { return ID; } }

		// Client side: a new session key and vector.
		public Stream Encrypt(Stream stream, out string sessionKey, out byte[] initializationVector)
		{
			using (Aes aes = Aes.Create())
			{
				sessionKey = this.Wrap(aes.Key);
				initializationVector = aes.IV;
				return Transform(stream, aes.CreateEncryptor());
			}
		}

		// Server side: the session key of the request, with a new vector.
		public Stream Encrypt(Stream stream, string sessionKey, out byte[] initializationVector)
		{
			using (Aes aes = Aes.Create())
			{
				initializationVector = aes.IV;
				return Transform(stream, aes.CreateEncryptor(this.Unwrap(sessionKey), initializationVector));
			}
		}

		public Stream Decrypt(Stream stream, string sessionKey, byte[] initializationVector)
		{
			using (Aes aes = Aes.Create())
			{
				return Transform(stream, aes.CreateDecryptor(this.Unwrap(sessionKey), initializationVector));
			}
		}

		// The wrapped form is the vector used for wrapping, then the encrypted key, in Base64.
		private string Wrap(byte[] key)
		{
			using (Aes aes = Aes.Create())
			{
				byte[] vector = aes.IV;
				byte[] wrapped = aes.CreateEncryptor(this.sharedKey, vector).TransformFinalBlock(key, 0, key.Length);
				byte[] result = new byte[vector.Length + wrapped.Length];
				vector.CopyTo(result, 0);
				wrapped.CopyTo(result, vector.Length);
				return Convert.ToBase64String(result);
			}
		}

		private byte[] Unwrap(string sessionKey)
		{
			byte[] wrapped = Convert.FromBase64String(sessionKey);
			using (Aes aes = Aes.Create())
			{
				byte[] vector = new byte[aes.BlockSize / 8];
				Array.Copy(wrapped, vector, vector.Length);
				return aes.CreateDecryptor(this.sharedKey, vector).TransformFinalBlock(wrapped, vector.Length, wrapped.Length - vector.Length);
			}
		}

		// The result is made with MemoryStream's parameterless constructor, because the TCP
		// channel calls GetBuffer() on it.
		private static Stream Transform(Stream stream, ICryptoTransform transform)
		{
			MemoryStream result = new MemoryStream();
			using (CryptoStream cryptoStream = new CryptoStream(result, transform, CryptoStreamMode.Write, true))
			{
				stream.CopyTo(cryptoStream);
			}
			result.Position = 0;
			return result;
		}
	}
}
