/*
 * Encrypts and decrypts byte arrays, strings and files with DES in CBC mode with PKCS7 padding. A
 * password is hashed with MD5 over its ASCII bytes; the first 8 digest bytes become the key and
 * the last 8 the IV, so one password always yields the same key and IV. String overloads go
 * through UTF-8 and Base64, and file overloads stream through a CryptoStream in 4096-byte chunks.
 * Decryption needs the same key and IV as encryption, so text encrypted with a RandomIV must be
 * decrypted through the key-and-IV overload with that IV kept alongside.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Util
{
	public class EncDec
	{
		/// <summary>
		/// Converts a password to a DES key.
		/// </summary>
		/// <param name="password">password to be hashed</param>
		public static Byte[] PasswordToKey(string password) {
			// ASCII encoding turns each non-ASCII character into '?', so passwords differing only
			// in such characters give the same key.
			Byte[] temp = System.Text.Encoding.ASCII.GetBytes(password);
			MD5 hash = new MD5CryptoServiceProvider();
			Byte[] hashed = hash.ComputeHash(temp);
			Byte[] key = new Byte[8];
        
			Array.Copy(hashed, 0, key, 0, 8);
			return key;
		}

		public static Byte[] PasswordToIV(string password) {
			Byte[] temp = System.Text.Encoding.ASCII.GetBytes(password);
			MD5 hash = new MD5CryptoServiceProvider();
			Byte[] hashed = hash.ComputeHash(temp);
			Byte[] iv = new Byte[8];
        
			// Takes bytes 8 to 15 of the 16-byte digest, the half PasswordToKey does not use.
			Array.Copy(hashed, 8, iv, 0, 8);
			return iv;
		}

		public static Byte[] RandomIV() {
			Byte[] temp = new Byte[8];
			RandomNumberGenerator random = RandomNumberGenerator.Create();
			random.GetBytes(temp);
			return temp;
		}

		/// <summary>
		/// Encrypts and returns a byte array.
		/// </summary>
		/// <param name="clearData">A block of unencrypted data.</param>
		/// <param name="Key">Encryption key.</param>
		/// <param name="IV">Initialization vector.</param>
		public static Byte[] Encrypt(Byte[] clearData, Byte[] Key, Byte[] IV) {
			MemoryStream  ms = new MemoryStream();
			DES           alg = DES.Create();
			alg.Mode = CipherMode.CBC;
			alg.Padding = PaddingMode.PKCS7;

			alg.Key  = Key;
			alg.IV   = IV;
			CryptoStream encStream =
				new CryptoStream(ms, alg.CreateEncryptor(), CryptoStreamMode.Write);
			encStream.Write(clearData, 0, clearData.Length);
			// Closing flushes the final padded block into ms, which ToArray can still read after
			// the close; output is rounded up to a multiple of 8, e.g. 5 clear bytes give 8 and 8
			// give 16.
			encStream.Close();
			Byte[] encryptedData = ms.ToArray();
			return encryptedData;
		}

		/// <summary>
		/// Encrypts text and returns a base64 encoded string.
		/// </summary>
		/// <param name="clearText">cleartext string</param>
		/// <param name="Password">password</param>
		public static string Encrypt(string clearText, string Password) {
			// Null text is treated as empty, which encrypts to one 8-byte block of padding.
			if(clearText == null) {
				clearText = "";
			}
			Byte[] clearData = System.Text.Encoding.UTF8.GetBytes(clearText);
			Byte[] encryptedData =
				Encrypt(clearData, PasswordToKey(Password),
				PasswordToIV(Password));
			return Convert.ToBase64String(encryptedData);
		}

		public static string Encrypt(string clearText, string Password,
			Byte[] IV) {
			if(clearText == null) {
				clearText = "";
			}
			Byte[] clearData = System.Text.Encoding.UTF8.GetBytes(clearText);
			Byte[] encryptedData = Encrypt(clearData, PasswordToKey(Password), IV);
			return Convert.ToBase64String(encryptedData);
		}

		public static Byte[] Encrypt(Byte[] clearData, string Password) {
			return Encrypt(clearData, PasswordToKey(Password),
				PasswordToIV(Password));
		}

		public static void Encrypt(string fileIn, string fileOut,
			string Password) {
			FileStream fin = new FileStream(fileIn, FileMode.Open,
				FileAccess.Read);
			FileStream fout = new FileStream(fileOut, FileMode.Create,
				FileAccess.Write);

			DES alg = DES.Create();
			alg.Mode = CipherMode.CBC;
			alg.Padding = PaddingMode.PKCS7;

			alg.Key = PasswordToKey(Password);
			alg.IV  = PasswordToIV(Password);

			CryptoStream encStream = new CryptoStream(fout,
				alg.CreateEncryptor(), CryptoStreamMode.Write);

			int bufferSize = 4096;
			Byte[] buffer = new Byte[bufferSize];
			int bytesRead;

			// The final Read returns 0 and writing zero bytes is harmless, so the loop ends after
			// that pass.
			do {
				bytesRead = fin.Read(buffer, 0, bufferSize);
				encStream.Write(buffer, 0, bytesRead);
			} while (bytesRead != 0);
			
			// Close writes the last padded block and also closes fout.
			encStream.Close();
			fin.Close();
		}

		public static Byte[] Decrypt(Byte[] cipherData, Byte[] Key, Byte[] IV) {
			MemoryStream ms = new MemoryStream();
			DES alg = DES.Create();
			alg.Mode = CipherMode.CBC;
			alg.Padding = PaddingMode.PKCS7;
			alg.Key = Key;
			alg.IV = IV;
			CryptoStream cryptStream =
				new CryptoStream(ms, alg.CreateDecryptor(), CryptoStreamMode.Write);
			cryptStream.Write(cipherData, 0, cipherData.Length);
			// Close finishes the last block and strips the padding; a wrong key or IV usually
			// fails the padding check here with a CryptographicException.
			cryptStream.Close();
			Byte[] decryptedData = ms.ToArray();
			return decryptedData;
		}

		public static string Decrypt(string cipherText, string Password) {
			// Throws FormatException when the text is not valid Base64.
			Byte[] cipherData = Convert.FromBase64String(cipherText);
			Byte[] decryptedData =
				Decrypt(cipherData, PasswordToKey(Password), PasswordToIV(Password));
			return System.Text.Encoding.UTF8.GetString(decryptedData);
		}

		public static Byte[] Decrypt(Byte[] cipherData, string Password) {
			return Decrypt(cipherData, PasswordToKey(Password),
				PasswordToIV(Password));
		}

		public static void Decrypt(string fileIn, string fileOut,
			string Password) {
			FileStream fin = new FileStream(fileIn, FileMode.Open,
				FileAccess.Read);
			FileStream fout = new FileStream(fileOut, FileMode.Create,
				FileAccess.Write);
			DES alg = DES.Create();
			alg.Mode = CipherMode.CBC;
			alg.Padding = PaddingMode.PKCS7;
			alg.Key  = PasswordToKey(Password);
			alg.IV   = PasswordToIV(Password);

			CryptoStream encStream = new CryptoStream(fout, alg.CreateDecryptor(),
				CryptoStreamMode.Write);

			int bufferSize = 4096;
			Byte[] buffer = new Byte[bufferSize];
			int bytesRead;

			do {
				bytesRead = fin.Read(buffer, 0, bufferSize);
				encStream.Write(buffer, 0, bytesRead);
			} while (bytesRead != 0);
			
			try {
				encStream.Close();
			} finally {
				fin.Close();
				fout.Close();
			}
		}
	}
}
