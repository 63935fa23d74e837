// Stand-in for UnityEngine.Application: run-time facts, data paths and the log callback.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        // Settable so that tests can run editor-mode code paths.
        public static bool isPlaying { get; set; } = true;
        public static bool isEditor => false;
        public static string productName => "Insurgency";
        public static string version => "1.0";
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Assets");

        // UNITY_PERSISTENT_DATA_PATH if set, else <local app data>/Insurgency; created on demand.
        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), productName);
                Directory.CreateDirectory(p);
                return p;
            }
        }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
