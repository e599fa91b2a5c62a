// Stand-in for UnityEngine.SystemInfo and QualitySettings: plain values of a mid-range phone. SystemInfo is a host
// setting; the quality settings the game changes return to their defaults at Engine.Reset.
namespace UnityEngine
{
    /// <summary>
    /// graphicsMemorySize has a setter here; Unity's is read-only.
    /// </summary>
    public static class SystemInfo
    {
        /// <summary>Video memory in MB.</summary>
        public static int graphicsMemorySize { get; set; } = 1024;
    }

    public static class QualitySettings
    {
        const int DefaultLevel = 2;
        static int s_Level = DefaultLevel;

        static QualitySettings() { Engine.ResetHooks += () => { s_Level = DefaultLevel; vSyncCount = 1; }; }

        public static int vSyncCount { get; set; } = 1;

        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_Level = index; }
        public static void SetQualityLevel(int index) { s_Level = index; }
    }
}
