// Stand-in for the Unity engine's Application, Screen and SystemInfo, so the game's code runs here.
// Folders: UNITY_STANDIN_DATA (environment variable) moves the data root; persistentDataPath is <root>/persistent,
// temporaryCachePath <root>/cache, PlayerPrefs <root>/PlayerPrefs.json. UNITY_STANDIN_LANGUAGE sets systemLanguage (e.g. "German").
using System;
using System.IO;

namespace UnityEngine
{
    /// <summary>The running application: its folders, platform, language, network state and log event.</summary>
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        static string s_Root;
        static NetworkReachability s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        static int s_TargetFrameRate = -1;

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void ResetState()
        {
            s_Root = null;
            s_TargetFrameRate = -1;
            s_Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
            PlayerPrefs.Unload();
        }

        /// <summary>Raises the log events: logMessageReceivedThreaded at once, logMessageReceived on the main thread
        /// (a message logged on another thread reaches it at the start of the next frame).</summary>
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
            if (EngineLoop.IsMainThread)
            {
                logMessageReceived?.Invoke(condition, stackTrace, type);
            }
            else
            {
                EngineLoop.RunOnMainThread(() => logMessageReceived?.Invoke(condition, stackTrace, type));
            }
        }

        /// <summary>The data root on this machine: UNITY_STANDIN_DATA, else a folder under the user's local data.</summary>
        internal static string DataRoot
        {
            get
            {
                if (s_Root == null)
                {
                    string root = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                    if (string.IsNullOrEmpty(root))
                    {
                        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                        if (string.IsNullOrEmpty(local))
                        {
                            local = Path.GetTempPath();
                        }
                        root = Path.Combine(local, "UnityStandIn", productName);
                    }
                    Directory.CreateDirectory(root);
                    s_Root = root;
                }
                return s_Root;
            }
        }

        static string Folder(string name)
        {
            string path = Path.Combine(DataRoot, name);
            Directory.CreateDirectory(path);
            return path.Replace('\\', '/');
        }

        public static string persistentDataPath
        {
            get { return Folder("persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Folder("cache"); }
        }

        /// <summary>The game's own data folder: the output folder the program runs from.</summary>
        public static string dataPath
        {
            get { return AppContext.BaseDirectory.TrimEnd('/', '\\').Replace('\\', '/'); }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static SystemLanguage systemLanguage
        {
            get
            {
                string env = Environment.GetEnvironmentVariable("UNITY_STANDIN_LANGUAGE");
                if (!string.IsNullOrEmpty(env) && Enum.TryParse(env, true, out SystemLanguage lang))
                {
                    return lang;
                }
                return SystemLanguage.English;
            }
        }

        public static NetworkReachability internetReachability
        {
            get { return s_Reachability; }
        }

        /// <summary>Host: sets what internetReachability reports (tests of the offline paths).</summary>
        public static void SetInternetReachability(NetworkReachability value)
        {
            s_Reachability = value;
        }

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        internal static string productName
        {
            get { return System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name ?? "Game"; }
        }

        /// <summary>No browser here: the address is logged.</summary>
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }

        /// <summary>Asks the host to quit: OnApplicationQuit goes to the scripts, then every object is destroyed.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineLoop.Quit();
        }
    }

    /// <summary>The screen: a fixed size of 1280 x 720 unless the host sets another.</summary>
    public static class Screen
    {
        static int s_Width = 1280;
        static int s_Height = 720;
        static float s_Dpi = 320f;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        public static float dpi
        {
            get { return s_Dpi; }
        }

        /// <summary>Host: sets the screen size and density.</summary>
        public static void SetScreenSize(int width, int height, float dpi)
        {
            s_Width = width;
            s_Height = height;
            s_Dpi = dpi;
        }

        public static int sleepTimeout { get; set; } = -2;
    }

    /// <summary>Facts about the machine the game runs on.</summary>
    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "Stand-in host"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.VersionString; }
        }

        public static bool supportsImageEffects
        {
            get { return true; }
        }

    }

    /// <summary>Platforms the engine runs on.</summary>
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    /// <summary>Languages of the device.</summary>
    public enum SystemLanguage
    {
        Afrikaans = 0, Arabic = 1, Basque = 2, Belarusian = 3, Bulgarian = 4, Catalan = 5, Chinese = 6, Czech = 7,
        Danish = 8, Dutch = 9, English = 10, Estonian = 11, Faroese = 12, Finnish = 13, French = 14, German = 15,
        Greek = 16, Hebrew = 17, Icelandic = 19, Indonesian = 20, Italian = 21, Japanese = 22, Korean = 23,
        Latvian = 24, Lithuanian = 25, Norwegian = 26, Polish = 27, Portuguese = 28, Romanian = 29, Russian = 30,
        SerboCroatian = 31, Slovak = 32, Slovenian = 33, Spanish = 34, Swedish = 35, Thai = 36, Turkish = 37,
        Ukrainian = 38, Vietnamese = 39, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42,
        Hungarian = 18,
    }

    /// <summary>How the device reaches the internet.</summary>
    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaCarrierDataNetwork = 1,
        ReachableViaLocalAreaNetwork = 2,
    }

    /// <summary>Kinds of log message.</summary>
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    /// <summary>The asset cache; always ready here.</summary>
    public static class Caching
    {
        public static bool ready
        {
            get { return true; }
        }
    }
}
