// Stand-in for Unity's Application, SystemInfo, SleepTimeout and SceneManagement: values come from EngineHost.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static string persistentDataPath { get { return EngineHost.PersistentDataPath; } }
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static SystemLanguage systemLanguage { get { return EngineHost.SystemLanguage; } }
        /// <summary>
        /// This is always LinuxPlayer, whatever the host, so isMobilePlatform below is always
        /// false, whereas Unity reports the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }
        /// <summary>
        /// This is a fixed string, whereas Unity returns the version set in the player settings.
        /// </summary>
        public static string version { get { return "1.0"; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static string loadedLevelName { get { return EngineHost.s_loadedLevelName; } }
        public static int loadedLevel { get { return EngineHost.SceneNames.IndexOf(EngineHost.s_loadedLevelName); } }
        public static int levelCount { get { return EngineHost.SceneNames.Count; } }

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            EngineHost.OpenedUrls.Add(url);
        }

        public static void LoadLevel(string name)
        {
            EngineHost.RequestLoad(name, null);
        }

        public static void LoadLevel(int index)
        {
            LoadLevel(EngineHost.SceneNames[index]);
        }

        public static AsyncOperation LoadLevelAsync(string name)
        {
            AsyncOperation op = new AsyncOperation();
            EngineHost.RequestLoad(name, op);
            return op;
        }

        public static AsyncOperation LoadLevelAsync(int index)
        {
            return LoadLevelAsync(EngineHost.SceneNames[index]);
        }
    }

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
        WebGLPlayer = 17
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese,
        Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak,
        Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional,
        Unknown
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (!string.IsNullOrEmpty(EngineHost.DeviceId))
                {
                    return EngineHost.DeviceId;
                }
                // When the host supplies no id, this creates a random one and keeps it in
                // device-id.txt under the persistent data path, so the id lasts only as long as
                // that file does, whereas Unity derives the id from the device itself.
                string file = Path.Combine(EngineHost.PersistentDataPath, "device-id.txt");
                if (File.Exists(file))
                {
                    string id = File.ReadAllText(file).Trim();
                    if (id.Length > 0)
                    {
                        return id;
                    }
                }
                string fresh = Guid.NewGuid().ToString("N");
                File.WriteAllText(file, fresh);
                return fresh;
            }
        }

        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal string m_name;

        public string name { get { return m_name; } }
        public int buildIndex { get { return EngineHost.SceneNames.IndexOf(m_name); } }
        public bool isLoaded { get { return m_name != null; } }
    }

    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { m_name = Application.loadedLevelName };
        }

        public static void LoadScene(string sceneName)
        {
            Application.LoadLevel(sceneName);
        }

        public static void LoadScene(int index)
        {
            Application.LoadLevel(index);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return Application.LoadLevelAsync(sceneName);
        }
    }
}

namespace UnityEngine.SocialPlatforms.Impl
{
    // Only imported (never used) by the game's scripts; the namespace needs a type.
    public class LocalUser
    {
    }
}
