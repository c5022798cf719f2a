// Stand-in for Unity's Time, Application, Debug, Resources, TextAsset, PlayerPrefs, JsonUtility, SystemInfo,
// QualitySettings, their enums and the script attributes (the host engine is not rebuilt). Paths, flags and
// platform values are settable here so that the example and tests can play the host's part.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41 }
    public delegate void LogCallback(string condition, string stackTrace, LogType type);

    public partial class Time
    {
        static readonly Stopwatch clock = Stopwatch.StartNew();
        /// <summary>
        /// Unlike Unity, where the engine advances these every frame, here they can only be set
        /// from inside this assembly, and nothing in this class moves them on.
        /// </summary>
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
    }

    public partial class Application
    {
        static string streaming;
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor { get; set; }
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin-persistent");
        /// <summary>
        /// Unlike Unity, where these paths are read-only values fixed by the player, here they can
        /// be set. streamingAssetsPath follows dataPath + "/StreamingAssets" until it is assigned.
        /// </summary>
        public static string streamingAssetsPath { get => streaming ?? dataPath + "/StreamingAssets"; set => streaming = value; }
        public static string version { get; set; } = "1.0.0";
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
        public static int targetFrameRate { get; set; } = -1;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void Raise(string condition, string trace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, trace, type);
        }
    }

    public partial class Debug
    {
        static readonly object gate = new object();

        static void Write(object message, LogType type, string trace = null)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate)
            {
                Console.WriteLine(type == LogType.Log ? text : (type == LogType.Warning ? "Warning: " : "Error: ") + text);
                Application.Raise(text, trace ?? Environment.StackTrace, type);
            }
        }

        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        /// <summary>
        /// Unity's Debug.LogException reports the exception with its own message and stack. This
        /// stub reports "TypeName: message" and prints it with the "Error: " prefix.
        /// </summary>
        public static void LogException(Exception e) => Write(e.GetType().Name + ": " + e.Message, LogType.Exception, e.StackTrace ?? "");
    }

    public partial class TextAsset : Object
    {
        readonly byte[] data;
        internal TextAsset(byte[] bytes) { data = bytes; }
        public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
    }

    public partial class Resources
    {
        internal static readonly Dictionary<string, Object> registry = new Dictionary<string, Object>();

        // Stand-in hook: scene code registers the assets (prefabs) that Resources.Load hands out.
        public static void Register(string path, Object asset) => registry[path] = asset;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        // Registered assets first; else a text asset (.json) from a Resources folder below dataPath.
        public static Object Load(string path, Type type)
        {
            if (registry.TryGetValue(path, out var o) && o && type.IsInstanceOfType(o)) return o;
            // Unity loads any built asset under a Resources folder. This stub only finds assets
            // registered through Register, or path + ".json" read as a TextAsset from a Resources
            // folder below dataPath. Every other request gives null.
            if (!type.IsAssignableFrom(typeof(TextAsset)) || !Directory.Exists(Application.dataPath)) return null;
            foreach (var dir in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories))
            {
                var file = Path.Combine(dir, path + ".json");
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            }
            return null;
        }
    }

    // Kept as JSON in persistentDataPath/PlayerPrefs.json, read on first use and written on each change.
    public partial class PlayerPrefs
    {
        internal static JObject cache;
        static string File_ => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static JObject Data => cache ?? (cache = File.Exists(File_) ? JObject.Parse(File.ReadAllText(File_)) : new JObject());
        static T Get<T>(string key, T def, JTokenType type) => Data[key] is JToken t && t.Type == type ? t.ToObject<T>() : def;
        static void Set(string key, JToken value) { Data[key] = value; Save(); }

        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue, JTokenType.Float);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue, JTokenType.String);
        public static void SetString(string key, string value) => Set(key, value);

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(File_, Data.ToString());
        }
    }

    public partial class JsonUtility
    {
        static readonly JsonSerializerSettings fields = new JsonSerializerSettings { ContractResolver = new Fields() };
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, fields);

        // Public fields only, as Unity's serializer (plus [SerializeField] ones).
        sealed class Fields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                 .Where(f => !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true))).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization s)
            {
                var p = base.CreateProperty(m, s);
                p.Writable = true;
                return p;
            }
        }
    }

    public partial class SystemInfo { public static int systemMemorySize { get; set; } = 4096; }
    public partial class QualitySettings { public static int vSyncCount { get; set; } = 1; }

    public partial class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed partial class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed partial class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed partial class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed partial class ExecuteInEditMode : Attribute { }
}
