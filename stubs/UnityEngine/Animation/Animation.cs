// Stand-in for the legacy UnityEngine.Animation component and AnimationClip: nothing is evaluated; Play starts a clip
// that counts as playing for its length in game time. A missing clip is a one-second placeholder.
// For tests: clipsPlayed lists every clip name played, oldest first.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        float m_Length = 1f;
        public AnimationClip() { }
        /// <summary>Seconds (the stand-in reads no curves: one second).</summary>
        public float length { get { return m_Length; } }
    }

    public sealed class Animation : Behaviour
    {
        AnimationClip m_Animation;
        AnimationClip[] m_Animations = new AnimationClip[0];
        AnimationClip m_Playing;
        float m_Start;
        readonly List<string> m_Log = new List<string>();

        public AnimationClip clip { get { return m_Animation; } set { m_Animation = value; } }

        /// <summary>Stand-in: every clip name played, oldest first.</summary>
        public IReadOnlyList<string> clipsPlayed { get { return m_Log; } }

        public bool isPlaying { get { return m_Playing != null && Time.time - m_Start < m_Playing.length; } }

        /// <summary>Plays the default clip; false when there is none.</summary>
        public bool Play()
        {
            if (m_Animation == null) return false;
            Start(m_Animation);
            return true;
        }

        /// <summary>Plays the clip of that name (the default clip or one of the component's clips).</summary>
        public bool Play(string animation)
        {
            AnimationClip c = m_Animation != null && m_Animation.name == animation ? m_Animation : null;
            foreach (AnimationClip a in m_Animations) if (c == null && a != null && a.name == animation) c = a;
            if (c == null)
            {
                Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!");
                return false;
            }
            Start(c);
            return true;
        }

        void Start(AnimationClip c)
        {
            m_Playing = c;
            m_Start = Time.time;
            m_Log.Add(c.name);
        }

        public void Stop() { m_Playing = null; }
    }
}
