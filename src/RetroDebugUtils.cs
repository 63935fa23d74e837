using System.Collections.Generic;
using System.Diagnostics;

/// <summary>The maker's debugging helpers.</summary>
public static class RetroDebugUtils
{
    /// <summary>Times named sections of code and logs how long each took.</summary>
    public static class DebugTimer
    {
        private static readonly Dictionary<string, Stopwatch> _timers = new Dictionary<string, Stopwatch>();

        public static void Start(string name, bool logStart)
        {
            _timers[name] = Stopwatch.StartNew();
            if (logStart)
            {
                UnityEngine.Debug.LogFormat("{0} started", name);
            }
        }

        public static void Stop(string name)
        {
            Stopwatch stopwatch;
            if (!_timers.TryGetValue(name, out stopwatch))
            {
                UnityEngine.Debug.LogWarningFormat("DebugTimer {0} was never started", name);
                return;
            }

            stopwatch.Stop();
            _timers.Remove(name);
            UnityEngine.Debug.LogFormat("{0} took {1:0.0} ms", name, stopwatch.Elapsed.TotalMilliseconds);
        }
    }
}
