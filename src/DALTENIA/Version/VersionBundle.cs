/*
 * Tracks which music patches this install has applied. Init takes the server's VersionData and
 * wipes the music folder when it finds the old-format file or no client file. It then loads or
 * creates the encrypted client record and reports whether the client version lags behind the
 * server's. GetPatchList pairs server and client patches by index to list the downloads,
 * UpdateClient records each finished patch, and Save rewrites the encrypted client file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace DALTENIA.Version
{
	[System.Serializable]
	public class Patch
	{
		public string bundleName;
		public ulong size;
		public int bundleVersion;
		public int applyVersion;

		public string[] removeFolders;


		public Patch() { }

		/// <summary>
		/// Copies every field, but removeFolders shares the same array instance as the source; a
		/// null array becomes an empty one.
		/// </summary>
		public Patch(Patch copy)
		{
			this.bundleName = copy.bundleName;
			this.size = copy.size;
			this.bundleVersion = copy.bundleVersion;
			this.applyVersion = copy.applyVersion;
			this.removeFolders = copy.removeFolders;

			if (removeFolders == null)
			{
				removeFolders = new string[0];
			}
		}
	}

	[System.Serializable]
	public class DownloadPatch : Patch
	{
		public string unZipPath;

		public DownloadPatch() { }

		public DownloadPatch(Patch copy) : base(copy)
		{
			// Every download unpacks into the Music folder inside the data path.
			unZipPath = string.Format("{0}/{1}", Application.dataPath, "Music");
		}
	}

	[System.Serializable]
	public class VersionData
	{
		public List<Patch> patchList;
		public int versionClient;

		public string patchUrl;

		public VersionData()
		{
			patchList = new List<Patch>();
		}

		/// <summary>
		/// Patches are rebuilt through the Patch copy constructor, so the list entries are new
		/// objects while their removeFolders arrays stay shared.
		/// </summary>
		public VersionData Copy()
		{
			VersionData copy = new VersionData();
			copy.patchList = new List<Patch>();
			
			for (int i = 0; i < this.patchList.Count; i++)
			{
				copy.patchList.Add(new Patch(this.patchList[i]));
			}
			copy.versionClient = this.versionClient;
			copy.patchUrl = this.patchUrl;

			return copy;
		}
	}

	public class VersionBundle : MonoBehaviour
	{
		[SerializeField]
		private VersionData hubServerData;
		public VersionData server;
		public VersionData client;

		private string oldClientFilePath;
		private string clientFilePath;

		public static int musicVersion { get; private set; }

		public static string rootGamePath { get; private set; }
		public static string flagPath { get; private set; }

		private void Awake()
		{
			// Path.Combine with a single argument returns it unchanged, so this is the folder that
			// contains the data folder.
			rootGamePath = Path.Combine(Path.GetDirectoryName(Application.dataPath));
			oldClientFilePath = Path.Combine(Application.dataPath, "ClientVersion.txt");
			clientFilePath = Path.Combine(Application.dataPath, "ClientInfo.txt");
			flagPath = Path.Combine(rootGamePath, "UpdateFlag.txt");
		}

		public bool Init(VersionData server)
		{
			this.server = server;

			// Either case deletes the old-format file, if present, and the whole music folder; the
			// folder is recreated empty below.
			if (File.Exists(oldClientFilePath) || !File.Exists(clientFilePath))
			{
				if (File.Exists(oldClientFilePath))
				{
					File.Delete(oldClientFilePath);
				}

				if (Directory.Exists(Paths.rootMusicPath))
				{
					Directory.Delete(Paths.rootMusicPath, true);
				}
			}

			if (!Directory.Exists(Paths.rootMusicPath))
			{
				Directory.CreateDirectory(Paths.rootMusicPath);
			}

			// Writes an empty record (no patches, client version 0) so that the reader below
			// always finds a file.
			if (!File.Exists(clientFilePath))
			{
				client = new VersionData();

				Save();
			}

			using (StreamReader sr = new StreamReader(clientFilePath))
			{
				var json = sr.ReadToEnd().Trim();

				json = CryptManager.Decrypt(json);
				client = JsonUtility.FromJson<VersionData>(json);
			}

			// Set to -1 when the server lists no patches, otherwise to the applyVersion of its
			// last patch; for patches 3, 5 and 7 it is 7.
			musicVersion = this.server.patchList.Count <= 0 ? -1 : this.server.patchList.Last().applyVersion;

			return CheckClientUpdate();
		}

		/// <summary>
		/// A flag file containing 1 makes the client adopt the server's client version, save it and
		/// delete the flag. If the server version is still higher, the flag is written as 0 and
		/// true is returned; for example, server 4 and client 3 with no flag gives true.
		/// </summary>
		private bool CheckClientUpdate()
		{
			if (File.Exists(flagPath))
			{
				bool isChanged = false;
				using (StreamReader sr = new StreamReader(flagPath))
				{
					if (sr.ReadToEnd().Trim() == "1")
					{
						client.versionClient = server.versionClient;

						isChanged = true;
						Save();
					}
				}
				if(isChanged)
				{
					File.Delete(flagPath);
				}
			}

			if (server.versionClient > client.versionClient)
			{
				using (StreamWriter sw = new StreamWriter(flagPath))
				{
					sw.Write(0);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Pairs patches by position, not by name. Missing client entries are appended with
		/// bundleVersion 0, so they are listed whenever the server's version is above 0; the
		/// appended entries are saved only when UpdateClient runs.
		/// </summary>
		public DownloadPatch[] GetPatchList()
		{
			List<DownloadPatch> list = new List<DownloadPatch>();

			for (int i = 0; i < server.patchList.Count; i++)
			{
				if (i >= client.patchList.Count)
				{
					var copyPatch = new Patch(server.patchList[i]);
					copyPatch.bundleVersion = 0;
					client.patchList.Add(copyPatch);
				}

				var clientPatch = client.patchList[i];
				var serverPatch = server.patchList[i];

				if (clientPatch.bundleVersion < serverPatch.bundleVersion)
				{
					list.Add(new DownloadPatch(serverPatch));
				}
			}

			return list.ToArray();
		}

		//패치가 완료될때 버전업
		public void UpdateClient(string patchName)
		{
			for (int i = 0; i < client.patchList.Count; i++)
			{
				var clientPatch = client.patchList[i];
				var serverPatch = server.patchList[i];

				if (clientPatch.bundleName == patchName)
				{
					clientPatch.bundleVersion = serverPatch.bundleVersion;
					clientPatch.applyVersion = serverPatch.applyVersion;
					break;
				}
			}

			Save();
		}

		private void Save()
		{
			using (StreamWriter sw = new StreamWriter(clientFilePath))
			{
				var data = JsonUtility.ToJson(client, true);
				sw.Write(CryptManager.Encrypt(data));
			}
		}

		/// <summary>
		/// Writes the inspector data as plain, unencrypted JSON beside the data folder.
		/// </summary>
		[ContextMenu("Create Server File")]
		private void CreateServerFile()
		{
			string path = Path.GetDirectoryName(Application.dataPath);
			path = Path.Combine(path, "ServerVersion.txt");

			using (StreamWriter sw = new StreamWriter(path))
			{
				var data = JsonUtility.ToJson(hubServerData, true);
				sw.Write(data);
			}
		}
		[ContextMenu("Copy to client")]
		private void CopyHubToClient()
		{
			this.client = hubServerData.Copy();
		}
		[ContextMenu("Create client File")]
		private void CreateClientFile()
		{
			// Removing /Assets from the data path targets the project root in the editor;
			// afterwards both records are reset to empty.
			string path = Application.dataPath.Replace("/Assets", string.Empty);

			path = Path.Combine(path, "ClientInfo.txt");
			using (StreamWriter sw = new StreamWriter(path))
			{
				var data = JsonUtility.ToJson(client, true);
				sw.Write(CryptManager.Encrypt(data));
			}

			this.server = new VersionData();
			this.client = new VersionData();
		}
	}
}
