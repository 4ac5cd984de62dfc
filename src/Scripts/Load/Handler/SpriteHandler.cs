/*
 * Loads a .jpg, .jpeg or .png from the music folder through LoadHandler and wraps the texture in a
 * sprite.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace DB.Handler
{
	internal class SpriteHandler : LoadHandler
	{
		string[] extentions = new string[] { ".jpg", ".jpeg", ".png" };
		public SpriteHandler(string folder) : base(folder) { }
		protected override string[] GetExtention()
		{
			return extentions;
		}
		protected override UnityWebRequest GetWebRequest()
		{
			return UnityWebRequestTexture.GetTexture(path);
		}
		protected override object GetFile(UnityWebRequest request)
		{
			Texture2D texture = DownloadHandlerTexture.GetContent(request);
			// The rect covers the whole texture and the pivot is centred; every sprite is named
			// Album, whatever its file name.
			var image = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(.5f, .5f));
			image.name = "Album";
			return image;
		}
	}
}
