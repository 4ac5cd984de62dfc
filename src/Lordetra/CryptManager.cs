/*
 * Turns text into AES ciphertext written as uppercase hex and back again. Every call uses the same
 * fixed key and IV, so Decrypt can reverse Encrypt across runs.
 */
using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// 곡 정보, 채보, 저장 데이터를 암호화하는 클래스
/// 암호문은 16진수 대문자로만 쓰여서 평문 json 과 구분됨
/// </summary>
public static class CryptManager
{
	private static readonly byte[] key = Encoding.UTF8.GetBytes("LORDETRA_DALTENIA_WAKZMAX_2022!!");
	private static readonly byte[] iv = Encoding.UTF8.GetBytes("DALTENIA_LORDETR");

	public static string Encrypt(string data)
	{
		using (Aes aes = Aes.Create())
		using (ICryptoTransform encryptor = aes.CreateEncryptor(key, iv))
		{
			byte[] bytes = Encoding.UTF8.GetBytes(data);
			byte[] result = encryptor.TransformFinalBlock(bytes, 0, bytes.Length);

			// BitConverter gives pairs such as "0A-FF". Removing the dashes leaves exactly two
			// uppercase hex digits per byte.
			return BitConverter.ToString(result).Replace("-", string.Empty);
		}
	}

	public static string Decrypt(string data)
	{
		using (Aes aes = Aes.Create())
		using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
		{
			// Two hex characters make one byte, so an odd last character is dropped, and
			// Convert.ToByte throws on a pair that is not hex.
			byte[] bytes = new byte[data.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
			{
				bytes[i] = Convert.ToByte(data.Substring(i * 2, 2), 16);
			}

			// With the default AES padding, text that has been altered or cut short usually throws
			// a CryptographicException here.
			byte[] result = decryptor.TransformFinalBlock(bytes, 0, bytes.Length);

			return Encoding.UTF8.GetString(result);
		}
	}
}
