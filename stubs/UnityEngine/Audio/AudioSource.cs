// Stand-in for UnityEngine.AudioSource: nothing is heard, but a source plays for its clip's length (scaled by pitch,
// in unscaled game time as Unity's audio clock ignores Time.timeScale), loops, pauses (also with AudioListener.pause),
// stops when disabled and plays on enable when playOnAwake, as in Unity. Engine.AfterUpdate ticks every source.
// Every play request is kept for tests: AudioSource.playLog (all sources, since Engine.Reset) and source.playedClips.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>Stand-in: one play request (Play, PlayDelayed, PlayOneShot), as kept in AudioSource.playLog.</summary>
    public struct AudioPlayRecord
    {
        public AudioSource source;
        public AudioClip clip;
        public string clipName;
        /// <summary>Time.time when it was asked for.</summary>
        public float time;
        public float delay;
        public float volume;
        public bool oneShot;
        public override string ToString() { return clipName + (oneShot ? " (one shot)" : "") + " at " + time; }
    }

    public sealed class AudioSource : Behaviour
    {
        struct Voice { public AudioClip clip; public float remaining; public int frame; }

        static readonly List<AudioSource> s_All = new List<AudioSource>();
        static readonly HashSet<AudioSource> s_Enabled = new HashSet<AudioSource>();
        static readonly List<AudioPlayRecord> s_Log = new List<AudioPlayRecord>();

        static AudioSource()
        {
            Engine.ResetHooks += () => { s_All.Clear(); s_Enabled.Clear(); s_Log.Clear(); Engine.AfterUpdate += Tick; };
            Engine.AfterUpdate += Tick;
        }

        AudioClip m_Clip;
        float m_Volume = 1f, m_Pitch = 1f, m_SpatialBlend, m_MinDistance = 1f, m_MaxDistance = 500f;
        bool m_Loop, m_Mute, m_PlayOnAwake = true, m_IgnoreListenerPause;

        bool m_Playing, m_Paused;
        float m_Time, m_Delay;
        int m_StartFrame;
        readonly List<Voice> m_OneShots = new List<Voice>();
        readonly List<AudioClip> m_Played = new List<AudioClip>();

        internal AudioSource() { s_All.Add(this); }

        /// <summary>Stand-in: every play request since Engine.Reset, oldest first.</summary>
        public static IReadOnlyList<AudioPlayRecord> playLog { get { return s_Log; } }
        /// <summary>Stand-in: the clips this source was asked to play (Play, PlayDelayed, PlayOneShot), oldest first.</summary>
        public IReadOnlyList<AudioClip> playedClips { get { return m_Played; } }

        public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        public float pitch { get { return m_Pitch; } set { m_Pitch = Mathf.Clamp(value, -3f, 3f); } }
        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
        public float spatialBlend { get { return m_SpatialBlend; } set { m_SpatialBlend = Mathf.Clamp01(value); } }
        public float minDistance { get { return m_MinDistance; } set { m_MinDistance = Mathf.Max(0f, value); } }
        public float maxDistance { get { return m_MaxDistance; } set { m_MaxDistance = Mathf.Max(m_MinDistance, value); } }
        public bool ignoreListenerPause { get { return m_IgnoreListenerPause; } set { m_IgnoreListenerPause = value; } }

        /// <summary>Playback position of the clip in seconds.</summary>
        public float time
        {
            get { return m_Time; }
            set { m_Time = m_Clip == null ? 0f : Mathf.Clamp(value, 0f, m_Clip.length); }
        }

        public bool isPlaying { get { return !m_Paused && (m_Playing || m_OneShots.Count > 0); } }

        bool CanPlay()
        {
            if (isActiveAndEnabled) return true;
            Debug.LogWarning("Can not play a disabled audio source");
            return false;
        }

        void Record(AudioClip c, float delay, float vol, bool oneShot)
        {
            m_Played.Add(c);
            s_Log.Add(new AudioPlayRecord { source = this, clip = c, clipName = c.name, time = Time.time, delay = delay, volume = vol, oneShot = oneShot });
        }

        public void Play() { PlayDelayed(0f); }
        public void PlayDelayed(float delay)
        {
            if (m_Clip == null || !CanPlay()) return;
            if (m_Playing && m_Paused && delay <= 0f) { m_Paused = false; return; }
            if (m_Playing) m_Time = 0f;
            m_Playing = true;
            m_Paused = false;
            m_Delay = Mathf.Max(0f, delay);
            m_StartFrame = Time.frameCount;
            Record(m_Clip, m_Delay, m_Volume, false);
        }

        public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!CanPlay()) return;
            m_OneShots.Add(new Voice { clip = clip, remaining = clip.length, frame = Time.frameCount });
            Record(clip, 0f, m_Volume * volumeScale, true);
        }

        public void Stop()
        {
            m_Playing = m_Paused = false;
            m_Time = m_Delay = 0f;
            m_OneShots.Clear();
        }

        public void Pause() { if (m_Playing || m_OneShots.Count > 0) m_Paused = true; }

        static void Tick()
        {
            float dt = Time.unscaledDeltaTime;
            foreach (AudioSource s in s_All.ToArray())
            {
                if (s.m_Destroyed) { s_All.Remove(s); s_Enabled.Remove(s); continue; }
                if (s.gameObject == null || s.gameObject.m_IsAsset) continue;
                bool active = s.isActiveAndEnabled;
                if (active && s_Enabled.Add(s))
                {
                    // A playOnAwake source starts only when Tick next runs after it becomes
                    // active, not while it is being enabled as in Unity, so isPlaying reads false
                    // until then.
                    if (s.m_PlayOnAwake && s.m_Clip != null && !s.m_Playing) s.Play();
                }
                else if (!active)
                {
                    // Disabling stops the source only at the next Tick, so isPlaying can still
                    // read true in between; Unity stops it as the source is disabled.
                    if (s_Enabled.Remove(s) || s.m_Playing || s.m_OneShots.Count > 0) s.Stop();
                    continue;
                }
                if (s.m_Paused || (AudioListener.pause && !s.m_IgnoreListenerPause)) continue;
                s.Advance(dt);
            }
        }

        void Advance(float dt)
        {
            float rate = Math.Abs(m_Pitch);
            for (int i = m_OneShots.Count - 1; i >= 0; i--)
            {
                Voice v = m_OneShots[i];
                if (v.frame == Time.frameCount) continue;
                v.remaining -= dt * rate;
                if (v.remaining <= 1e-4f) m_OneShots.RemoveAt(i); else m_OneShots[i] = v;
            }
            if (!m_Playing || m_StartFrame == Time.frameCount) return;
            float step = dt;
            if (m_Delay > 0f)
            {
                m_Delay -= step;
                if (m_Delay > 0f) return;
                step = -m_Delay;
                m_Delay = 0f;
            }
            float length = m_Clip != null ? m_Clip.length : 0f;
            m_Time += step * rate;
            if (m_Time < length - 1e-4f) return;
            if (m_Loop && length > 0f) m_Time %= length;
            else { m_Playing = false; m_Time = 0f; }
        }
    }
}
