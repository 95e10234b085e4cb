/*
 * Computes a SHA-256 digest of a fixed salt followed by a message and an extra string, returned as
 * lowercase hex. Both overloads hash the same byte layout; one takes the message as text and the
 * other as raw bytes.
 */
using System.Text;
using System.Security.Cryptography;

namespace Utility.Server
{
	public static class UtilityServerHelper
	{
		private static readonly string s_stuff = "YOUR_SALT";
		
		public static string Get(string message, string additionalMessage)
		{
			SHA256Managed crypt = new SHA256Managed();
			
			byte[] crypto = crypt.ComputeHash(Encoding.UTF8.GetBytes(s_stuff + message + additionalMessage));
			
			StringBuilder hash = new StringBuilder();
			for (int i = 0; i < crypto.Length; i++)
			{
				// The x2 format writes each byte as two lowercase hex digits, so the 32-byte
				// digest becomes a 64-character string.
				hash.Append(crypto[i].ToString("x2"));
			}
			return hash.ToString();
		}
		
		public static string Get(byte[] messageBytes, string additionalMessage)
		{
			SHA256Managed crypt = new SHA256Managed();
			
			var bytes1 = Encoding.UTF8.GetBytes(s_stuff);
			var bytes3 = Encoding.UTF8.GetBytes(additionalMessage);
			
			var allBytes = new byte[bytes1.Length + messageBytes.Length + bytes3.Length];
			bytes1.CopyTo(allBytes, 0);
			messageBytes.CopyTo(allBytes, bytes1.Length);
			bytes3.CopyTo(allBytes, bytes1.Length + messageBytes.Length);
			
			byte[] crypto = crypt.ComputeHash(allBytes);
			
			StringBuilder hash = new StringBuilder();
			for (int i = 0; i < crypto.Length; i++)
			{
				hash.Append(crypto[i].ToString("x2"));
			}
			return hash.ToString();
		}
	}
}
