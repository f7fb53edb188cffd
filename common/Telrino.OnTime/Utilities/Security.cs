using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Telrino.Common.Utilities {
	/// <summary>
	/// Password helpers: a one-way hash for sign-in passwords and a reversible encryption for
	/// passwords that must be shown or sent again (customer contacts).
	/// </summary>
	public sealed class Security {
		private Security() {
		}

		/// <summary>
		/// Key material of EncryptString/DecryptString.
		/// </summary>
		private const string Passphrase = "Telrino.OnTime.Security";
		private static readonly byte[] Salt = Encoding.ASCII.GetBytes( "OnTimeSalt" );

		/// <summary>
		/// Base64 of the SHA-256 of the UTF-8 text; users.password holds this.
		/// </summary>
		public static string ComputeHash( string plain ) {
			using( SHA256 sha = SHA256.Create() ) {
				return Convert.ToBase64String( sha.ComputeHash( Encoding.UTF8.GetBytes( plain ?? "" ) ) );
			}
		}

		/// <summary>
		/// AES encryption of the UTF-8 text, as Base64.
		/// </summary>
		public static string EncryptString( string plain ) {
			using( Aes aes = CreateAes() )
			using( ICryptoTransform encryptor = aes.CreateEncryptor() ) {
				byte[] data = Encoding.UTF8.GetBytes( plain ?? "" );
				return Convert.ToBase64String( encryptor.TransformFinalBlock( data, 0, data.Length ) );
			}
		}

		/// <summary>
		/// The text EncryptString was given.
		/// </summary>
		public static string DecryptString( string encrypted ) {
			using( Aes aes = CreateAes() )
			using( ICryptoTransform decryptor = aes.CreateDecryptor() ) {
				byte[] data = Convert.FromBase64String( encrypted );
				return Encoding.UTF8.GetString( decryptor.TransformFinalBlock( data, 0, data.Length ) );
			}
		}

		private static Aes CreateAes() {
			Aes aes = Aes.Create();
			using( Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes( Passphrase, Salt, 1000 ) ) {
				aes.Key = derive.GetBytes( 32 );
				aes.IV = derive.GetBytes( 16 );
			}
			return aes;
		}
	}
}
