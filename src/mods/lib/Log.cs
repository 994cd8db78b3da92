using BepInEx.Logging;

namespace Elrivia.MapTeleport
{
    // Static logging through the plugin's own log source; quiet until bound.
    internal static class Log
    {
        static ManualLogSource _s;
        internal static void Bind(ManualLogSource s) { if (_s == null) _s = s; } // first bind wins
        /// <summary>
        /// Messages logged before Bind are dropped.
        /// </summary>
        internal static void Info(string m) => _s?.LogInfo(m);
        internal static void Warn(string m) => _s?.LogWarning(m);
    }
}
