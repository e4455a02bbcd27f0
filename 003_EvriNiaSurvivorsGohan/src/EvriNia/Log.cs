using BepInEx.Logging;

namespace EvriNia
{
    /// <summary>
    /// The survivor's log, written through the plugin's own log source so every line carries the
    /// plugin's name. Lines logged before Init have nowhere to go and are dropped.
    /// </summary>
    internal static class Log
    {
        private static ManualLogSource logSource;

        internal static void Init(ManualLogSource logSource)
        {
            Log.logSource = logSource;
        }

        internal static void Debug(object data) => logSource?.LogDebug(data);

        internal static void Info(object data) => logSource?.LogInfo(data);

        internal static void Warning(object data) => logSource?.LogWarning(data);

        internal static void Error(object data) => logSource?.LogError(data);
    }
}
