/*
 * Batch-converts music files. For each subfolder of the Music folder under the data path, it reads
 * every .txt file as sheet data and every .info file as music info, then writes each one
 * re-serialized and encrypted into that subfolder's output folder. Afterwards it paces a few
 * messages, reports the file count and quits the application.
 */
using System.IO;
using System.Collections;
using UnityEngine;
using TMPro;

public class Converter : MonoBehaviour
{
	private const string folder = "Music";

	[SerializeField]
	private TMP_Text commantText;
	[SerializeField]
	private GameObject loading;

	private IEnumerator Start()
	{
		yield return StartCoroutine(ConvertSheet());
	}

	private IEnumerator ConvertSheet()
	{
		int totalCount = 0;
		// Only direct subfolders are visited, and GetFiles below does not search subfolders, so
		// files already in output are not read again.
		string[] directories = Directory.GetDirectories(Application.dataPath + "/" + folder);

		for (int i = 0; i < directories.Length; i++)
		{
			string rootDirectory = directories[i];
			string[] filePaths = Directory.GetFiles(directories[i], "*.txt");

			// totalCount counts files found, not files converted.
			totalCount += filePaths.Length;

			for (int j = 0; j < filePaths.Length; j++)
			{
				var data = Load<MusicSheet.SheetData>(filePaths[j]);
				string fileName = Path.GetFileName(filePaths[j]);

				string directory = rootDirectory + "/output";
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				string path = directory + "/" + fileName;

				Save(path, data);

				// Yields one frame per file so the loading screen keeps updating.
				yield return null;
			}

			filePaths = Directory.GetFiles(directories[i], "*.info");

			totalCount += filePaths.Length;

			for (int j = 0; j < filePaths.Length; j++)
			{
				var data = Load<MusicInfo>(filePaths[j]);
				string fileName = Path.GetFileName(filePaths[j]);

				string directory = rootDirectory + "/output";
				if (!Directory.Exists(directory))
				{
					Directory.CreateDirectory(directory);
				}

				string path = directory + "/" + fileName;

				Save(path, data);

				yield return null;
			}
		}

		// These random waits only pace the messages; no work happens during them.
		yield return new WaitForSeconds(Random.Range(1.6f, 2.2f));

		this.commantText.text = $"암호화 진행중...";

		yield return new WaitForSeconds(Random.Range(1.6f, 2.2f));

		loading.SetActive(false);
		commantText.text = $"총 {totalCount}의 파일을\n성공적으로 변환했습니다.";

		yield return new WaitForSeconds(3f);
		Application.Quit();
	}

	private IEnumerator ConvertCategory()
	{
		yield return null;
	}

	public T Load<T>(string path)
	{
		using StreamReader sr = new StreamReader(path);

		string data = sr.ReadToEnd().Trim();
		// Text containing any of these field names is taken as plain JSON; anything else is
		// decrypted first.
		if (!data.Contains("title") &&
			!data.Contains("beatMeter") &&
			!data.Contains("fileName") &&
			!data.Contains("mode"))
		{
			data = CryptManager.Decrypt(data);
		}

		return JsonUtility.FromJson<T>(data);
	}

	public void Save<T>(string path, T data)
	{
		using StreamWriter sw = new StreamWriter(path, false);

		string jsonValue = JsonUtility.ToJson(data, true);

		// Output is always encrypted, and the false flag above overwrites any existing file at
		// path.
		jsonValue = CryptManager.Encrypt(jsonValue);

		sw.Write(jsonValue);
	}
}
