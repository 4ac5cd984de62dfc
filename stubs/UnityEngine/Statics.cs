// Unity 엔진 대역(stand-in): Time, Input, Application, Debug, Screen, Cursor, Camera, PlayerPrefs, JsonUtility, Resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        internal static void Reset()
        {
            time = deltaTime = 0;
            frameCount = 0;
        }
    }

    public static class Input
    {
        private static readonly Dictionary<KeyCode, (int down, float until)> keys = new Dictionary<KeyCode, (int, float)>();
        private static readonly HashSet<KeyCode> released = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static int mouseDownFrame = -1;
        private static int mouseUpFrame = -1;
        private static int mouseButton;
        internal static float scroll;
        private static float scrollNow;

        public static Vector3 mousePosition { get; set; }

        /// <summary>키를 누른다: 다음 프레임에 눌리고, seconds 가 지나면(0 이면 한 프레임 뒤) 떼어진다.</summary>
        internal static void Press(KeyCode key, float seconds)
        {
            if (key == KeyCode.None) return;
            keys[key] = (Time.frameCount + 1, Time.time + Engine.FrameTime * 1.5f + seconds);
        }

        /// <summary>마우스 단추를 다음 프레임에 누르고, frames 프레임 뒤에 뗀다.</summary>
        internal static void PressMouse(int button, int frames = 1)
        {
            mouseDownFrame = Time.frameCount + 1;
            mouseUpFrame = mouseDownFrame + frames;
            mouseButton = button;
        }

        internal static void BeginFrame()
        {
            released.Clear();
            foreach (var pair in keys.ToArray())
            {
                if (pair.Value.down <= Time.frameCount && Time.time >= pair.Value.until)
                {
                    keys.Remove(pair.Key);
                    released.Add(pair.Key);
                }
            }
            held.Clear();
            foreach (var pair in keys)
                if (pair.Value.down <= Time.frameCount) held.Add(pair.Key);
            scrollNow = scroll;
            scroll = 0;
        }

        internal static void Reset()
        {
            keys.Clear();
            released.Clear();
            held.Clear();
            mouseDownFrame = mouseUpFrame = -1;
            scroll = scrollNow = 0;
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => keys.TryGetValue(key, out var k) && k.down == Time.frameCount;

        public static bool GetKeyUp(KeyCode key) => released.Contains(key);

        public static bool anyKey => held.Count > 0 || GetMouseButton(0) || GetMouseButton(1);

        public static bool anyKeyDown => keys.Values.Any(k => k.down == Time.frameCount) || mouseDownFrame == Time.frameCount;

        public static bool GetMouseButtonDown(int button) => mouseDownFrame == Time.frameCount && mouseButton == button;

        public static bool GetMouseButton(int button) => mouseDownFrame <= Time.frameCount && Time.frameCount < mouseUpFrame && mouseButton == button;

        public static bool GetMouseButtonUp(int button) => mouseUpFrame == Time.frameCount && mouseButton == button;

        /// <summary>
        /// Only "Mouse ScrollWheel" gives a value, and every other name gives 0, whereas Unity
        /// reads its configured axes and throws ArgumentException for an axis that is not defined.
        /// </summary>
        public static float GetAxis(string axisName) => axisName == "Mouse ScrollWheel" ? scrollNow : 0f;

        public static float GetAxisRaw(string axisName) => Math.Sign(GetAxis(axisName));
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork,
    }

    public static class Application
    {
        private static string dataPath_;

        /// <summary>게임의 데이터 폴더(--data). 노래는 그 아래 Music, 그 부모가 게임 폴더다.</summary>
        public static string dataPath
        {
            get => dataPath_ ?? Path.Combine(Directory.GetCurrentDirectory(), "Data");
            set => dataPath_ = Path.GetFullPath(value).Replace('\\', '/').TrimEnd('/');
        }

        public static string version { get; set; } = "0.0.0";

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Focus is fixed at true here, while Unity reports whether the player window actually has
        /// focus.
        /// </summary>
        public static bool isFocused => true;

        /// <summary>켜진 네트워크 장치가 있으면 닿는다(패치 서버가 이 기기에 있을 수 있어 루프백도 센다).</summary>
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        /// <summary>
        /// Quit only logs and sets Engine.quitRequested, rather than ending the player as Unity
        /// does.
        /// </summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            Engine.quitRequested = true;
        }

        /// <summary>
        /// The URL is printed to the console instead of being opened in a browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL: " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);

        public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    /// <summary>그려지지 않는 대역 화면: 몇 가지 해상도를 가진다.</summary>
    public static class Screen
    {
        /// <summary>
        /// The resolutions are a fixed list of three 60 Hz modes, whereas Unity lists the modes the
        /// monitor supports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
        };

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static bool fullScreen { get; private set; } = true;

        /// <summary>
        /// SetResolution only stores the values, and nothing resizes, unlike Unity, which changes
        /// the window or display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined,
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        private static Camera main_;

        /// <summary>대역 카메라: 없으면 하나 만들어 씬이 바뀌어도 남긴다.</summary>
        public static Camera main
        {
            get
            {
                if (main_ == null)
                {
                    var go = new GameObject("Main Camera");
                    Object.DontDestroyOnLoad(go);
                    main_ = go.AddComponent<Camera>();
                }
                return main_;
            }
        }

        /// <summary>
        /// The position is returned unchanged, with no screen-to-world projection as in Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;

    }

    /// <summary>게임 폴더(dataPath 의 부모)의 PlayerPrefs.json 한 파일에 저장되는 설정.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> values;
        private static bool dirty;

        public static string FilePath => Path.Combine(Path.GetDirectoryName(Application.dataPath), "PlayerPrefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        var json = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                        foreach (var pair in json)
                            values[pair.Key] = pair.Value is long l ? (int)l : pair.Value is double d ? (float)d : pair.Value;
                    }
                }
                return values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => dirty |= Values.Remove(key);

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) ? v is float f ? f : v is int i ? i : defaultValue : defaultValue;

        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;

        public static void SetInt(string key, int value) => Set(key, value);

        public static void SetFloat(string key, float value) => Set(key, value);

        public static void SetString(string key, string value) => Set(key, value);

        private static void Set(string key, object value)
        {
            Values[key] = value;
            dirty = true;
        }

        public static void Save()
        {
            if (values == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values, Formatting.Indented));
            dirty = false;
        }

        internal static void Flush()
        {
            if (dirty) Save();
        }

        internal static void Reset()
        {
            values = null;
            dirty = false;
        }
    }

    /// <summary>Unity 의 규칙(공개 필드와 [SerializeField] 필드, 열거형은 숫자, 빠진 배열과 리스트는 빈 것)을 Newtonsoft.Json 으로.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Culture = CultureInfo.InvariantCulture,
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return string.Empty;
            Fill(obj, 0);
            return JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            var obj = JsonConvert.DeserializeObject(json, type, settings);
            Fill(obj, 0);
            return obj;
        }

        /// <summary>Unity 처럼 null 인 배열, 리스트, 직렬화 클래스, 문자열을 빈 값으로 채운다.</summary>
        private static void Fill(object obj, int depth)
        {
            if (obj == null || depth > 7) return;
            if (obj is IList list)
            {
                foreach (var item in list) Fill(item, depth + 1);
                return;
            }
            Type type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsEnum) return;
            foreach (var f in UnityContractResolver.Fields(type))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(obj);
                if (v == null)
                {
                    if (ft == typeof(string)) v = string.Empty;
                    else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                    else if (ft.IsClass && ft.IsDefined(typeof(SerializableAttribute)) && ft.GetConstructor(Type.EmptyTypes) != null && depth < 7) v = Activator.CreateInstance(ft);
                    if (v == null) continue;
                    f.SetValue(obj, v);
                }
                if (!ft.IsPrimitive && !ft.IsEnum && ft != typeof(string))
                {
                    Fill(v, depth + 1);
                    if (ft.IsValueType) f.SetValue(obj, v);
                }
            }
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            public static IEnumerable<FieldInfo> Fields(Type type)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
                foreach (var t in chain)
                {
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsPublic ? f.IsDefined(typeof(NonSerializedAttribute)) : !f.IsDefined(typeof(SerializeField))) continue;
                        if (f.IsInitOnly || typeof(Object).IsAssignableFrom(f.FieldType) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(Dictionary<,>)) continue;
                        yield return f;
                    }
                }
            }

            protected override List<MemberInfo> GetSerializableMembers(Type objectType) => Fields(objectType).Cast<MemberInfo>().ToList();

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                if (contract.DefaultCreator == null && !objectType.IsAbstract)
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }
        }
    }

    /// <summary>Resources 폴더의 에셋: 시작부가 등록한 것, 없으면 프로그램 옆 Resources 폴더의 파일.</summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

        public static void Register(string path, Object asset) => assets[path] = asset;

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        /// <summary>
        /// Only AudioClip (.ogg or .wav) and TextAsset are loaded from files here, so any other
        /// type gives null, whereas Unity's Resources.Load can return any asset type built into a
        /// Resources folder.
        /// </summary>
        public static Object Load(string path, Type type)
        {
            if (assets.TryGetValue(path, out var asset) && type.IsInstanceOfType(asset)) return asset;
            string folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? string.Empty);
            if (!Directory.Exists(folder)) return null;
            foreach (var file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*"))
            {
                Object loaded = null;
                if (type.IsAssignableFrom(typeof(AudioClip)) && (file.EndsWith(".ogg") || file.EndsWith(".wav"))) loaded = AudioClip.FromFile(file);
                else if (type.IsAssignableFrom(typeof(TextAsset))) loaded = new TextAsset(File.ReadAllText(file));
                if (loaded == null) continue;
                loaded.name = Path.GetFileName(path);
                assets[path] = loaded;
                return loaded;
            }
            return null;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }

        /// <summary>
        /// The bytes are the UTF-8 encoding of the text, not the raw file contents Unity returns,
        /// so a file that is not valid UTF-8 text gives different bytes.
        /// </summary>
        public byte[] bytes => System.Text.Encoding.UTF8.GetBytes(text);

        public override string ToString() => text;
    }
}
