// Stand-in for the host: UnityEngine's Debug and Application (the engine can't be had here).
using System;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    // The game runs under BepInEx, which prints Unity's log as its "Unity Log" source; the stand-in prints so.
    public static class Debug
    {
        public static void Log(object message) => Write("Info   ", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error  ", message);

        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            // The stack down to the message the frame loop called, without the reflection frames under it.
            string stack = exception.StackTrace ?? "";
            int cut = stack.IndexOf("   at System.Reflection.", StringComparison.Ordinal);
            if (cut >= 0) stack = stack.Substring(0, cut).TrimEnd();
            Write("Error  ", exception.GetType().Name + ": " + exception.Message + "\nStack trace:\n" + stack);
        }

        private static void Write(string level, object message)
        {
            Console.WriteLine("[" + level + ": Unity Log] " + (message == null ? "Null" : message.ToString()));
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        LinuxPlayer = 13,
        LinuxEditor = 16,
    }

    public static class Application
    {
        // The player on the machine the stand-in runs on.
        public static RuntimePlatform platform
            => RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
             : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
             : RuntimePlatform.LinuxPlayer;
    }
}
