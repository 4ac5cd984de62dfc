/*
 * Base for loaders that find a file in a music folder by extension and read it with
 * UnityWebRequest inside a coroutine. Subclasses supply the extensions in priority order, build
 * the request from the shared path and extention fields, and turn a finished request into an
 * object. Download and Downloads set those fields before calling GetWebRequest, so subclasses read
 * them only there.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Networking;

namespace DB.Handler
{
	internal abstract class LoadHandler
	{
		protected string folder;
		protected string path;
		protected string extention;

		public IEnumerator Download(System.Action<object> onEndedLoad)
		{
			bool isSuccess = false;
			// The directory is listed once; the Select and Where queries are re-evaluated for each
			// extension.
			IEnumerable<(string path, string extention)> files = Directory.GetFiles(Paths.GetMusicFolderPath(folder)).Select((path) =>
			{
				return (path, Path.GetExtension(path));
			});
			foreach (string extention in GetExtention())
			{
				IEnumerable<(string path, string extention)> matched = files.Where((file) => file.extention.Equals(extention));
				// Only the first matching file is tried. If its request fails, the loop moves on
				// to the next extension, and the callback gets null only if no request succeeds.
				if (matched.Count() > 0)
				{
					path = matched.First().path;
					this.extention = extention;
					using (UnityWebRequest www = GetWebRequest())
					{
						yield return www.SendWebRequest();
						if (www.result == UnityWebRequest.Result.Success)
						{
							onEndedLoad?.Invoke(GetFile(www));
							isSuccess = true;
							break;
						}
					}
				}
			}
			if (!isSuccess) onEndedLoad?.Invoke(null);
		}
		public IEnumerator Downloads(System.Action<object[]> onEndedLoad)
		{
			bool isSuccess = false;
			IEnumerable<(string path, string extention)> files = Directory.GetFiles(Paths.GetMusicFolderPath(folder))
				.Select((path) =>
				{
					return (path, extention: Path.GetExtension(path));
				})
				.Where((file) => file.extention != ".meta");
			foreach (string extention in GetExtention())
			{
				IEnumerable<(string path, string extention)> matched = files.Where((file) => file.extention.Equals(extention));
				if (matched.Count() > 0)
				{
					List<object> results = new List<object>();
					this.extention = extention;
					foreach ((string path, _) in matched)
					{
						this.path = path;
						using (UnityWebRequest www = GetWebRequest())
						{
							yield return www.SendWebRequest();
							if (www.result == UnityWebRequest.Result.Success) results.Add(GetFile(www));
						}
					}
					// The callback gets whatever loaded, which is an empty array if every request
					// failed. It gets null only when no file matched any extension.
					onEndedLoad?.Invoke(results.ToArray());
					isSuccess = true;
					break;
				}
			}
			if (!isSuccess) onEndedLoad?.Invoke(null);
		}
		protected LoadHandler(string folder) { this.folder = folder; }
		protected abstract string[] GetExtention();
		protected abstract UnityWebRequest GetWebRequest();
		protected abstract object GetFile(UnityWebRequest request);
	}
}
