// Stand-in for UnityEngine.AudioListener: the component (on cameras) and the global volume and pause;
// while paused, sources that do not ignoreListenerPause do not advance.
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        static AudioListener() { Engine.ResetHooks += () => { volume = 1f; pause = false; }; }

        public static float volume { get; set; } = 1f;
        public static bool pause { get; set; }
    }
}
