/*
 * Loads the folder's .info file through LoadHandler and returns the response body as an unparsed
 * string.
 */
using UnityEngine.Networking;

namespace DB.Handler
{
	internal class InfoHandler : LoadHandler
	{
		string[] extentions = new string[] { ".info" };
		public InfoHandler(string folder) : base(folder) { }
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
