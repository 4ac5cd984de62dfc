// Unity 엔진 대역(stand-in): 씬 관리(시작부의 빌더로 씬을 만든다)와 UnityWebRequest(로컬 파일과 http).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive,
    }

    /// <summary>
    /// 씬은 저장된 파일이 아니라 시작부가 등록한 빌더(이름 → 오브젝트를 만드는 함수)로 만든다.
    /// 단일 로드는 DontDestroyOnLoad 가 아닌 모든 오브젝트를 먼저 없앤다.
    /// </summary>
    public static class SceneManager
    {
        public static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

        internal const int DontDestroyOnLoadHandle = -1;

        internal static readonly Dictionary<int, string> loaded = new Dictionary<int, string>();
        /// <summary>불러온 뒤 아직 첫 프레임(그 스크립트들의 Start)이 돌지 않아 그려지지 않은 씬.</summary>
        internal static readonly HashSet<int> undrawn = new HashSet<int>();
        private static readonly List<(string name, LoadSceneMode mode, bool unload, AsyncOperation op)> requests = new List<(string, LoadSceneMode, bool, AsyncOperation)>();
        private static int nextHandle = 1;
        private static int activeHandle;
        private static int buildingHandle;

        /// <summary>지금 만들어지는 오브젝트가 속할 씬.</summary>
        internal static int CreationSceneHandle => buildingHandle != 0 ? buildingHandle : activeHandle;

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => Request(sceneName, mode, false);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Request(sceneName, mode, false);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => Request(sceneName, LoadSceneMode.Additive, true);

        private static AsyncOperation Request(string sceneName, LoadSceneMode mode, bool unload)
        {
            var op = new AsyncOperation();
            requests.Add((sceneName, mode, unload, op));
            return op;
        }

        /// <summary>프레임 끝에 요청된 씬을 불러오거나 내린다.</summary>
        internal static void ProcessRequests()
        {
            while (requests.Count > 0)
            {
                var r = requests[0];
                requests.RemoveAt(0);
                if (r.unload) Unload(r.name);
                else Load(r.name, r.mode);
                r.op.Complete();
            }
        }

        /// <summary>씬을 지금 바로 불러온다(시작과 테스트용).</summary>
        public static void Load(string sceneName, LoadSceneMode mode)
        {
            if (!builders.TryGetValue(sceneName, out var builder))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded: the start has no builder for it");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                foreach (var root in Engine.roots.Where(r => r.sceneHandle != DontDestroyOnLoadHandle).ToArray())
                    Engine.DestroyNow(root);
                loaded.Clear();
            }
            int handle = nextHandle++;
            loaded[handle] = sceneName;
            undrawn.Add(handle);
            if (mode == LoadSceneMode.Single) activeHandle = handle;
            Console.WriteLine("scene: " + sceneName + (mode == LoadSceneMode.Additive ? " (additive)" : string.Empty));
            int before = buildingHandle;
            buildingHandle = handle;
            try
            {
                Engine.Build(builder);
            }
            finally
            {
                buildingHandle = before;
            }
        }

        private static void Unload(string sceneName)
        {
            foreach (var pair in loaded.Where(p => p.Value == sceneName).ToArray())
            {
                foreach (var root in Engine.roots.Where(r => r.sceneHandle == pair.Key).ToArray())
                    Engine.DestroyNow(root);
                loaded.Remove(pair.Key);
                Console.WriteLine("scene unloaded: " + sceneName);
            }
        }

        internal static void Reset()
        {
            loaded.Clear();
            undrawn.Clear();
            requests.Clear();
            activeHandle = buildingHandle = 0;
        }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }

        public string text => data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(data);

        public void Dispose() { }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        internal string path;

        public static AudioClip GetContent(UnityWebRequest www)
        {
            string file = ((DownloadHandlerAudioClip)www.downloadHandler).path;
            // Opens the clip from the local path that SendWebRequest stored, not from the
            // downloaded bytes, so after an http(s) download the path is still null; Unity decodes
            // the downloaded data itself.
            return AudioClip.FromFile(file);
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        /// <summary>그림의 크기만 PNG/JPEG 머리에서 읽는다.</summary>
        public static Texture2D GetContent(UnityWebRequest www)
        {
            byte[] d = www.downloadHandler.data;
            int w = 1, h = 1;
            if (d.Length > 24 && d[0] == 0x89 && d[1] == (byte)'P')
            {
                w = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
                h = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
            }
            else
            {
                for (int i = 2; i + 9 < d.Length; i++)
                {
                    if (d[i] == 0xFF && (d[i + 1] == 0xC0 || d[i + 1] == 0xC2))
                    {
                        h = d[i + 5] << 8 | d[i + 6];
                        w = d[i + 7] << 8 | d[i + 8];
                        break;
                    }
                }
            }
            // The texture carries only the width and height read from the header, 1×1 when no
            // header matches, and none of the pixels; Unity decodes the whole image into the
            // texture.
            return new Texture2D(w, h);
        }
    }

    /// <summary>
    /// 로컬 경로는 파일을 읽고, http(s) 는 HttpClient 로 받는다. 환경 변수 UNITY_HOSTS("이름=주소:포트;...")가
    /// hosts 파일처럼 코드가 적은 서버 주소를 이 기기의 주소로 돌린다(주소는 그대로 두고 http 로 접속).
    /// 요청은 SendWebRequest 안에서 끝난다.
    /// </summary>
    public sealed class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        public string url { get; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public ulong downloadedBytes => (ulong)(downloadHandler?.data?.Length ?? 0);

        private UnityWebRequest(string url, DownloadHandler handler)
        {
            this.url = url;
            downloadHandler = handler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, new DownloadHandler());

        internal static UnityWebRequest Get(string uri, DownloadHandler handler) => new UnityWebRequest(uri, handler);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                {
                    // Blocks until the whole response is read, so the operation returned below is
                    // already complete; Unity sends the request in the background and finishes it
                    // over later frames.
                    using var response = client.GetAsync(MapHost(uri)).GetAwaiter().GetResult();
                    downloadHandler.data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                }
                else
                {
                    string path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                    downloadHandler.data = File.ReadAllBytes(path);
                    if (downloadHandler is DownloadHandlerAudioClip audio) audio.path = path;
                    result = Result.Success;
                }
            }
            catch (Exception e) when (e is HttpRequestException || e is IOException || e is UnauthorizedAccessException || e is System.Threading.Tasks.TaskCanceledException)
            {
                result = Result.ConnectionError;
            }
            isDone = true;
            var op = new UnityWebRequestAsyncOperation();
            op.Complete();
            return op;
        }

        private static Uri MapHost(Uri uri)
        {
            string hosts = Environment.GetEnvironmentVariable("UNITY_HOSTS");
            if (string.IsNullOrEmpty(hosts)) return uri;
            foreach (var entry in hosts.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                var pair = entry.Split('=', 2);
                if (pair.Length == 2 && string.Equals(pair[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase))
                    return new Uri("http://" + pair[1].Trim() + uri.PathAndQuery);
            }
            return uri;
        }

        public void Dispose() { }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => UnityWebRequest.Get(uri, new DownloadHandlerTexture());
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>
        /// audioType is ignored in this stub; Unity uses it to choose how to decode the clip.
        /// </summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) => UnityWebRequest.Get(uri, new DownloadHandlerAudioClip());
    }
}
