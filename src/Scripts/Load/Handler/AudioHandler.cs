/*
 * Loads a music folder's audio as an AudioClip through LoadHandler's extension loop, over .ogg,
 * .mp3 and .wav, and names the clip after its file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace DB.Handler
{
	internal class AudioHandler : LoadHandler
	{
		private Dictionary<string, AudioType> extentions;
		public AudioHandler(string folder) : base(folder)
		{
			extentions = new Dictionary<string, AudioType>() {
				{ ".ogg", AudioType.OGGVORBIS },
				{ ".mp3", AudioType.MPEG },
				{ ".wav", AudioType.WAV },
			};
		}
		protected override string[] GetExtention()
		{
			return extentions.Keys.ToArray();
		}
		protected override UnityWebRequest GetWebRequest()
		{
			// LoadHandler sets extention before calling this, so the lookup finds the matching
			// AudioType.
			return UnityWebRequestMultimedia.GetAudioClip(path, extentions[extention]);
		}
		protected override object GetFile(UnityWebRequest request)
		{
			AudioClip audioClip = DownloadHandlerAudioClip.GetContent(request);
			audioClip.name = Path.GetFileName(path);
			return audioClip;
		}
	}
}
