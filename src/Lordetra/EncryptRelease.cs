/*
 * Reads the saved user record from PlayerPrefs, decrypts it and writes the plain text to
 * UserRecord.lordetra in the working directory, replacing any existing file.
 */
using System.IO;
using UnityEngine;

public class EncryptRelease : MonoBehaviour
{
	private void Start()
	{
		string path = Path.Combine(Directory.GetCurrentDirectory(), "UserRecord.lordetra");
		Debug.Log(path);
		using StreamWriter sw = new StreamWriter(path, false);

		string data = PlayerPrefs.GetString(Paths.KEY_SAVE_RECORD);

		data = CryptManager.Decrypt(data);

		sw.Write(data);
	}
}
