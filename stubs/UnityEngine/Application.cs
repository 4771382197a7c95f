// Stand-in for Unity's Application, Screen and SystemInfo: levels go through the host's registry,
// the player's data lives in the folder the host gives.
using System;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string loadedLevelName { get; internal set; } = "";
        public static bool isLoadingLevel { get { return Engine.IsLoadingLevel; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string unityVersion { get { return "4.6.9f1"; } }
        /// <summary>
        /// All three paths return the same host folder here, whereas Unity gives separate locations
        /// for persistent data, the game's own data and the cache.
        /// </summary>
        public static string persistentDataPath { get { return Engine.DataFolder; } }
        public static string dataPath { get { return Engine.DataFolder; } }
        public static string temporaryCachePath { get { return Engine.DataFolder; } }
        public static int targetFrameRate { get; set; } = 30;
        public static bool runInBackground { get; set; }

        public static void LoadLevel(string name) { Engine.RequestLevel(name, false); }
        public static void LoadLevelAdditive(string name) { Engine.RequestLevel(name, true); }
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
            Engine.OnOpenURL?.Invoke(url);
        }
        public static void CaptureScreenshot(string filename)
        {
            // This writes the recorded screen content as lines of text, not a PNG image as Unity
            // does.
            System.IO.File.WriteAllLines(System.IO.Path.Combine(Engine.DataFolder, filename), GUI.ScreenLines());
        }
    }

    public static class Screen
    {
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 640;
        public static int sleepTimeout { get; set; }
        public static bool fullScreen { get; set; }
    }

    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

    public static class SystemInfo
    {
        public static string deviceModel { get { return "Host"; } }
        public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
        public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
    }
}
