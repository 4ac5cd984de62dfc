/*
 * Loads the folder's .txt file through LoadHandler and returns its contents as a plain string for
 * the caller to parse.
 */
using UnityEngine;
using UnityEngine.Networking;

namespace DB.Handler
{
	internal class SheetHandler : LoadHandler
	{
		string[] extentions = new string[] { ".txt" };
		public SheetHandler(string folder) : base(folder) { }
		protected override string[] GetExtention()
		{
			return extentions;
		}
		protected override UnityWebRequest GetWebRequest()
		{
			return UnityWebRequest.Get(path);
		}
		protected override object GetFile(UnityWebRequest request)
		{
			return request.downloadHandler.text;
		}
	}
}
