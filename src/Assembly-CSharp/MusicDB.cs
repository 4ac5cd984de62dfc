/*
 * Scans the music root folder for song subfolders and turns their files into bundles: images
 * become album sprites, .txt files become sheets, .info files become song info, and .mp4 and .ogg
 * files become video and audio paths or clips. Sheet and info files are read through LoadJsonFile,
 * which decrypts before parsing JSON. Images and audio are loaded through UnityWebRequest in a
 * loop that polls with Task.Yield. LoadPlaybundles walks the folders from GetFolderNames in name
 * order, reports progress per folder and hands every complete bundle to one callback at the end.
 * LoadEditBundle does the same for a single folder. The async void loaders can't be awaited, so
 * callers get results only through the callbacks.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using System.Collections.Generic;

public class MusicDB : MonoBehaviour
{
    /// <summary>
    /// Runs once before the class is first used, so the root folder exists for the static methods.
    /// </summary>
    static MusicDB()
    {
        if (!Directory.Exists(Paths.rootMusicPath)) Directory.CreateDirectory(Paths.rootMusicPath);
    }

    /// <summary>
    /// Deletes the root music folder with everything in it, then recreates it empty so later scans
    /// still find the folder.
    /// </summary>
    public static void ClearMusicFolder()
    {
        if (Directory.Exists(Paths.rootMusicPath)) Directory.Delete(Paths.rootMusicPath, true);
        Directory.CreateDirectory(Paths.rootMusicPath);
    }

    /// <summary>
    /// Rhythm 폴더내 음악 폴더 이름 리스트
    /// </summary>
    public static string[] GetFolderNames()
    {
        if (!Directory.Exists(Paths.rootMusicPath)) Directory.CreateDirectory(Paths.rootMusicPath);

        // Keeps only subfolders holding at least one .ogg file and returns their bare names, not
        // full paths; a folder with only sheets or video is ignored.
        return Directory.GetDirectories(Paths.rootMusicPath).Where(directory => Directory.GetFiles(directory, "*.ogg").Count() > 0).Select(path => Path.GetFileName(path)).ToArray();
    }

    /// <summary>
    /// 폴더내 악보 파일 이름 리스트
    /// </summary>
    public static string[] GetSheetNames(string folder) => Directory.GetFiles(Paths.GetMusicFolderPath(folder), "*.txt").Where(file => !file.Contains("_$info")).Select(path => Path.GetFileNameWithoutExtension(path)).ToArray();

    /// <summary>
    /// A null or empty folder gives the callback null. Otherwise each file's extension picks its
    /// role, and files whose names contain _hidden in any case are skipped. When several files
    /// share a role, the last one in directory order wins. Without a .info file the default
    /// MusicInfo is passed; without an .ogg the clip is null and rootFileName is empty.
    /// </summary>
    public static async void LoadEditBundle(string folder, Action<EditMusicBundle> callback)
    {
        if (string.IsNullOrEmpty(folder))
        {
            callback?.Invoke(null);
            return;
        }

        string[] paths = Directory.GetFiles(Paths.GetMusicFolderPath(folder));

        MusicInfo info = new MusicInfo();
        AudioClip audioClip = null;

        string rootFileName = string.Empty;
        foreach (string path in paths)
        {
            // Extensions are compared case-sensitively, so a file ending in .OGG or .Info matches
            // no case.
            switch (Path.GetExtension(path))
            {
                case ".info":
                    if (!Path.GetFileName(path).ToLower().Contains("_hidden")) info = LoadJsonFile<MusicInfo>(path);
                    break;

                case ".ogg":
                    if (!Path.GetFileName(path).ToLower().Contains("_hidden"))
                    {
                        audioClip = await LoadAudioHandler(path);
                        // rootFileName is the audio file name minus .ogg, e.g. song.ogg gives
                        // song.
                        rootFileName = Path.GetFileName(path).Replace(".ogg", string.Empty);
                    }
                    break;
            }
        }

        //설정 없으면 기본값 적용
        callback?.Invoke(new EditMusicBundle(folder, rootFileName, info, audioClip));
    }

    /// <summary>
    /// callback may be null, but onProgress is invoked without a check and must be set. With no
    /// song folders, onProgress is never called and callback gets an empty array.
    /// </summary>
    public static async void LoadPlaybundles(Action<PlayMusicBundle[]> callback, Action<float, bool> onProgress)
    {
        var bundleList = new List<PlayMusicBundle>();

        var folders = GetFolderNames().OrderBy(name => name).ToArray();

        int current = 0;
        float max = folders.Length;

        foreach (string folder in folders)
        {
            string[] paths = Directory.GetFiles(Paths.GetMusicFolderPath(folder));
            Sprite albumSprite = null;
            MusicInfo info = null;
            List<MusicSheet> sheetList = new List<MusicSheet>();

            string audioPath = string.Empty;
            string videoUrl = string.Empty;
            string previewUrl = string.Empty;
            string rootFileName = string.Empty;
            bool isAudio = false;

            // Images, .info and the plain .ogg each keep the last matching file; every .txt that
            // parses to non-null sheet data adds a sheet.
            foreach (string path in paths)
            {
                switch (Path.GetExtension(path))
                {
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                        albumSprite = await LoadSpriteHandler(path);
                        break;

                    case ".txt":
                        MusicSheet.SheetData jsonSheetData = LoadJsonFile<MusicSheet.SheetData>(path);
                        if (jsonSheetData != null) sheetList.Add(new MusicSheet(jsonSheetData));
                        break;

                    case ".info":
                        info = LoadJsonFile<MusicInfo>(path);
                        break;

                    case ".mp4":
                        // An .mp4 whose full path contains preview becomes the preview; otherwise
                        // one without hidden in its name becomes the main video. Hidden files are
                        // collected separately below.
                        if (path.ToLower().Contains("preview"))
                        {
                            previewUrl = path;
                        }
                        else if (!Path.GetFileName(path).ToLower().Contains("hidden"))
                        {
                            videoUrl = path;
                        }
                        break;

                    case ".ogg":
                        if (!Path.GetFileName(path).ToLower().Contains("hidden"))
                        {
                            isAudio = true;
                            audioPath = path;
                            rootFileName = Path.GetFileName(path).Replace(".ogg", string.Empty);
                        }
                        break;
                }
            }

            // Hidden variants are the .mp4 and .ogg files with hidden in their names, sorted by
            // path.
            var videoSelectPaths = paths.Where(path => Path.GetFileName(path).ToLower().Contains("hidden") && Path.GetExtension(path) == ".mp4").OrderBy(path => path);
            var audioSelectPaths = paths.Where(path => Path.GetFileName(path).ToLower().Contains("hidden") && Path.GetExtension(path) == ".ogg").OrderBy(path => path);

            var videoSelectCount = videoSelectPaths?.Count() ?? 0;
            var audioSelectCount = audioSelectPaths?.Count() ?? 0;

            // The pack array starts as long as the larger of the two hidden counts. Each pack is
            // preset to the main video and audio, so a variant with only a hidden video keeps the
            // main audio, and the reverse.
            var musicPacks = new MusicBundle.MusicPack[videoSelectCount > audioSelectCount ? videoSelectCount : audioSelectCount];
            for (int i = 0; i < musicPacks.Length; i++)
            {
                musicPacks[i] = new MusicBundle.MusicPack(videoUrl, audioPath);
            }

            var tag = "hidden";
            // An index past the current length grows the array with more preset packs; e.g. a lone
            // hidden3 video starts a length-1 array and grows it to 3.
            foreach (var path in videoSelectPaths)
            {
                // The variant number is the text between the last hidden and the extension, minus
                // one: song_hidden2.mp4 gives 2 and index 1, while song_hidden.mp4 has no text
                // there and uses index 0. Text that isn't an integer makes int.Parse throw.
                var startIndex = path.LastIndexOf(tag, StringComparison.OrdinalIgnoreCase) + tag.Length;
                var endIndex = path.IndexOf(".mp4");

                var itemIndex = 0;
                if (startIndex < endIndex)
                {
                    var value = path.Substring(startIndex, endIndex - startIndex);
                    itemIndex = int.Parse(value) - 1;
                }

                while (musicPacks.Length <= itemIndex) musicPacks = musicPacks.Append(new MusicBundle.MusicPack(videoUrl, audioPath)).ToArray();
                musicPacks[itemIndex].videoUrl = path;
            }

            foreach (var path in audioSelectPaths)
            {
                var startIndex = path.LastIndexOf(tag, StringComparison.OrdinalIgnoreCase) + tag.Length;
                var endIndex = path.IndexOf(".ogg");

                var itemIndex = 0;
                if (startIndex < endIndex)
                {
                    var value = path.Substring(startIndex, endIndex - startIndex);
                    itemIndex = int.Parse(value) - 1;
                }

                while (musicPacks.Length <= itemIndex) musicPacks = musicPacks.Append(new MusicBundle.MusicPack(videoUrl, audioPath)).ToArray();
                musicPacks[itemIndex].audioUrl = path;
            }

            // With no hidden files the array has zero length, and it is passed on as null.
            if (musicPacks.Length == 0)
            {
                musicPacks = null;
            }

            // Each note's type is derived from its timing: equal head and tail times make it
            // Single, any gap makes it Long. A sheet where any type changed is saved back to the
            // folder so the file matches.
            foreach (var sheet in sheetList)
            {
                bool isChanged = false;
                for (int i=0; i < sheet.notes.Length; i++)
                {
                    var headNote = sheet.notes[i];
                    var beforeType = sheet.notes[i].type;
                    sheet.notes[i].type = headNote.headMilliSec == headNote.tailMilliSec ? NOTE.Single : NOTE.Long;
                    
                    if (beforeType != sheet.notes[i].type) isChanged = true;
                }

                if (isChanged)
                {
                    sheet.Save(folder);
                    Debug.Log("싱글 롱노트 에러 검출 Changed : " + sheet.fileName);
                }
            }

            // A folder becomes a bundle only with a .info, a non-hidden .ogg and at least one
            // sheet; sheets are ordered by the numeric value of their mode.
            if (info != null && isAudio && sheetList.Count > 0)
            {
                bundleList.Add(new PlayMusicBundle(folder, rootFileName, new MusicBundle.MusicPack(videoUrl, audioPath), info, musicPacks, previewUrl, albumSprite, sheetList.OrderBy(sheet => (int)sheet.mode).ToArray()));
            }

            ++current;
            // Progress is the share of folders done, e.g. 2 of 4 gives 0.5. The flag turns true on
            // the last folder, whether or not that folder produced a bundle.
            onProgress.Invoke(current / max, current >= max);

            info = null; 
        }

        callback?.Invoke(bundleList.ToArray());
    }

    /// <summary>
    /// Loads an image file as a sprite covering the whole texture with a centered pivot, or logs
    /// and returns null if the request fails.
    /// </summary>
    private static async Task<Sprite> LoadSpriteHandler(string path)
    {
        Sprite returnValue = null;
        using (UnityWebRequest request = UnityWebRequestTexture.GetTexture(path))
        {
            // The request is started and then polled until done, yielding between checks instead
            // of blocking.
            request.SendWebRequest();
            while (request.isDone == false) await Task.Yield();
            if (request.result == UnityWebRequest.Result.Success)
            {
                Texture2D texture = DownloadHandlerTexture.GetContent(request);
                returnValue = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                returnValue.name = "Album";
            }
            else
            {
                Debug.Log("이미지 파일이 없습니다!!");
            }
        }

        return returnValue;
    }

    /// <summary>
    /// Reads the whole file, trims surrounding whitespace, decrypts it with CryptManager and parses
    /// the result into T with JsonUtility.
    /// </summary>
    private static T LoadJsonFile<T>(string path) where T : class
    {
        using (var stream = new StreamReader(path))
        {
            var data = stream.ReadToEnd().Trim();
            var decryptData = CryptManager.Decrypt(data);
            return JsonUtility.FromJson<T>(decryptData);
        }
    }

    /// <summary>
    /// callback is called without a null check and receives null if loading failed.
    /// </summary>
    public static async void LoadAudioClip(string audioPath, Action<AudioClip> callback)
    {
        AudioClip audioClip = await LoadAudioHandler(audioPath);
        callback.Invoke(audioClip);
    }

    /// <summary>
    /// Loads an OGG Vorbis file and names the clip Audio; on failure it logs the path and returns
    /// null. The using declaration disposes the request when the method returns.
    /// </summary>
    private static async Task<AudioClip> LoadAudioHandler(string path)
    {
        AudioClip clip = null;
        using UnityWebRequest request = UnityWebRequestMultimedia.GetAudioClip(path, AudioType.OGGVORBIS);
        request.SendWebRequest();

        while (request.isDone == false) await Task.Yield();

        if (request.result == UnityWebRequest.Result.Success)
        {
            clip = DownloadHandlerAudioClip.GetContent(request);
            clip.name = "Audio";
        }
        else
        {
            Debug.Log("오디오 파일이 없습니다!! : " + path);
        }

        return clip;
    }
}
