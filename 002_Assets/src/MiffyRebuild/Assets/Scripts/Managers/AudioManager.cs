/*
 * Plays sound effects and character voice lines on serialized AudioSources, and cross-fades
 * background music between two sources that take turns. A background request loads its clip
 * asynchronously from Resources, wraps it in a BackgroundTransition and queues it in
 * TransitionBuffer. Each frame, Update advances only the head transition and cancels it if another
 * is waiting behind it. When the head finishes or is cancelled, Update records the current track,
 * swaps or resets which source is current, and unloads the old clip a second later. Music volume
 * comes from the AudioProperties singleton, whose change event is subscribed in Awake and removed
 * in OnDestroy. DuckBackgroundAudio blends mixer snapshots to lower the music for a while.
 */
using UnityEngine;

using UnityEngine.Audio;

using System.IO;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviour
{
  /// <summary>
  /// Set by the first instance to wake; later instances only log a warning, but they still
  /// subscribe to events and configure their own sources.
  /// </summary>
  static AudioManager _instance;
  /// <summary>
  /// Cancelling and Cancelled occur when a newer transition is queued behind the running one.
  /// </summary>
  enum BackgroundTranisionState
  {
    NotStarted = 0,
    Running,
    Cancelling,
    Finished,
    Cancelled
  }
  #region Parameters
  [SerializeField]
  AudioSource m_backgroundSoundA;
  [SerializeField]
  AudioSource m_backgroundSoundB;

  [SerializeField]
  AudioMixer m_mainAudioMixer;

  [SerializeField]
  AudioSource m_voiceAudioSource;
  [SerializeField]
  AudioSource m_narratorAudioSource;
  [SerializeField]
  AudioSource m_secondaryAudioSource;
  #endregion

  #region Public Variables
  public float VolumeMaster = 1f;
  public float VolumeSoundEffects = 1f;
  public float VolumeBackgroundSounds = 1f; 
  #endregion

  /// <summary>
  /// Rolloff range that Play applies to every 3D sound.
  /// </summary>
  private float RolloffSoundMinDistance = 20f;
  private float RolloffSoundMaxDistance = 45f;

  /// <summary>
  /// A value of 1 means source B holds the current track and A receives the next clip; 0 means the
  /// reverse. It flips after each finished cross-fade and goes back to 1 after a cancel.
  /// </summary>
  int m_backgroundSoundIndex = 1;

  /// <summary>
  /// Forwards to AudioProperties, so assigning it is saved and fires MusicVolumeChanged.
  /// </summary>
  public float VolumeBackgroundMusic
  {
    get { return Singleton<AudioProperties>.Instance.MusicVolume; }
    set { Singleton<AudioProperties>.Instance.MusicVolume = value; }
  }

  /// <summary>
  /// Taken fresh each frame in Update, so fades follow volume changes made while they run.
  /// </summary>
  struct VolumeProperties
  {
    public float MasterVolume;
    public float BackgroundVolume;
  }

  /// <summary>
  /// One cross-fade from the primary to the secondary source. The fade-out starts after DelayOut
  /// and lasts FadeOutTime; the fade-in starts after DelayIn and lasts FadeInTime; the two run
  /// independently.
  /// </summary>
  class BackgroundTransition
  {
    public readonly string Path;

    public float DelayOut;
    public readonly float FadeOutTime;
    float FadeOutElapsed = 0;

    public float DelayIn;
    public readonly float FadeInTime;
    float FadeInElapsed = 0;

    public BackgroundTranisionState State = BackgroundTranisionState.NotStarted;
    public AudioClip Clip;

    /// <summary>
    /// Length of the fade to silence, in seconds, once a transition is cancelled.
    /// </summary>
    public const float CancellationTime = 1.0f;
    float cancelElapsed = 0;

    /// <summary>
    /// Volumes captured on the first cancelling frame, used as the start points of the lerp to
    /// zero.
    /// </summary>
    float cancelPrimary;
    float cancelSecondary;

    /// <summary>
    /// No delays and the same time in both directions, so the fade-out and fade-in overlap
    /// completely.
    /// </summary>
    public BackgroundTransition(string path, float crossFadeTime)
      : this(path, 0, crossFadeTime, 0, crossFadeTime)
    {
      // Implicitly calls the constructor with 0.0 delays
    }

    public BackgroundTransition(string path, float delayOut, float fadeTimeOut, float delayIn, float fadeTimeIn)
    {
      Path = path;
      DelayOut = delayOut;
      FadeOutTime = fadeTimeOut;
      DelayIn = delayIn;
      FadeInTime = fadeTimeIn;
    }

    public void Update(AudioSource primary, AudioSource secondary, bool cancel, VolumeProperties props)
    {
      // The clip goes onto the secondary source only when this transition reaches the head of the
      // buffer, so a source still sounding is not disturbed earlier.
      if (State == BackgroundTranisionState.NotStarted)
      {
        secondary.clip = Clip;
        State = BackgroundTranisionState.Running;
      }

      // Once cancelling starts it continues, even if the cancel flag is false on later frames.
      if (State == BackgroundTranisionState.Cancelling || cancel)
      {
        DoCancellation(primary, secondary, props);
      }
      else
      {
        DoUpdate(primary, secondary, props);
      }
    }

    private void DoUpdate(AudioSource primary, AudioSource secondary, VolumeProperties props)
    {
      float dt = Time.deltaTime;

      bool inDone = false;
      bool outDone = false;

      // The delays keep counting below zero; only the sign matters.
      DelayOut -= dt;
      if (DelayOut <= 0.0f)
      {
        // With FadeOutTime 0, elapsed 0 already counts as done, so the source stops without
        // dividing by zero.
        if (FadeOutElapsed >= FadeOutTime)
        {
          if (primary.isPlaying) { primary.Stop(); }
          outDone = true;
        }
        else
        {
          // Example: FadeOutTime 2 and 0.5 s elapsed give fac 0.25, so the volume is 0.75 × master
          // × background.
          float fac = FadeOutElapsed / FadeOutTime;
          float vol = 1.0f - fac;
          primary.volume = props.MasterVolume * props.BackgroundVolume * vol;
        }

        FadeOutElapsed += dt;
      }

      DelayIn -= dt;
      if (DelayIn <= 0.0f)
      {
        // Playback starts on the first frame past the delay; the same frame sets the volume from
        // fac 0, which is silent.
        if (!secondary.isPlaying)
        {
          secondary.Play();
        }

        if (FadeInElapsed >= FadeInTime)
        {
          inDone = true;
        }
        else
        {
          float fac = FadeInElapsed / FadeInTime;
          secondary.volume = props.MasterVolume * props.BackgroundVolume * fac;
        }

        FadeInElapsed += dt;
      }

      // Finished requires both fades to be done; Update then swaps the current source.
      if (inDone && outDone)
      {
        State = BackgroundTranisionState.Finished;
      }
    }

    private void DoCancellation(AudioSource primary, AudioSource secondary, VolumeProperties props)
    {
      float dt = Time.deltaTime;

      // Only the first cancelling frame still sees Running, so the start volumes are captured
      // once.
      if (State == BackgroundTranisionState.Running)
      {
        cancelPrimary = primary.volume;
        cancelSecondary = secondary.volume;
      }

      State = BackgroundTranisionState.Cancelling;

      // Example: the primary at 0.6 with 0.25 s elapsed gives 0.45; after 1 s the state becomes
      // Cancelled. Lerp clamps fac to the range 0 to 1.
      float fac = cancelElapsed / CancellationTime;
      primary.volume = Mathf.Lerp(cancelPrimary, 0, fac);
      secondary.volume = Mathf.Lerp(cancelSecondary, 0, fac);

      cancelElapsed += dt;
      if (cancelElapsed >= CancellationTime)
      {
        State = BackgroundTranisionState.Cancelled;
      }
    }
  }


  /// <summary>
  /// Path of the track last faded in completely; empty when none has been, or after a cancel or
  /// FadeOutBackgroundSound. AlreadyPlaying compares against it.
  /// </summary>
  private string m_currentBackgroundTrack = string.Empty;

  /// <summary>
  /// Singleton Instance
  /// </summary>
  public static AudioManager GetInstance()
  {
    return _instance;
  }

  /// <summary>
  /// Pending background transitions; only index 0 is advanced, and any entry behind it causes the
  /// head to be cancelled.
  /// </summary>
  private List<BackgroundTransition> TransitionBuffer = new List<BackgroundTransition>();

  /// <summary>
  /// Awake this instance.
  /// </summary>
  void Awake()
  {
    if (_instance == null)
    {
      _instance = this;
    }
    else
    {
      Debug.LogWarning("Two or more Audio Managers in the scene");
    }

    // Only an EnvironmentManager present at Awake is hooked. After each of its transitions, reverb
    // on the voice source follows the new environment's ReverbAudio flag.
    EnvironmentManager environment = FindObjectOfType<EnvironmentManager>();
    if (environment != null)
    {
      AudioReverbFilter reverb = m_voiceAudioSource.GetComponent<AudioReverbFilter>();
      environment.EndTransition += () =>
      {
        if (environment.CurrentEnvirontment.ReverbAudio)
        {
          reverb.enabled = true;
        }
        else
        {
          reverb.enabled = false;
        }
      };
    }

    // Both sources start at the stored music volume.
    m_backgroundSoundA.volume = m_backgroundSoundB.volume = Singleton<AudioProperties>.Instance.MusicVolume;
    Singleton<AudioProperties>.Instance.MusicVolumeChanged += MusicVolumeChanged;

    // Music keeps playing while the AudioListener is paused.
    m_backgroundSoundA.ignoreListenerPause = true;
    m_backgroundSoundB.ignoreListenerPause = true;
  }

  void OnDestroy()
  {
    Singleton<AudioProperties>.Instance.MusicVolumeChanged -= MusicVolumeChanged;
  }

  /// <summary>
  /// Changes only the current source; the incoming one gets its volume through the running
  /// transition.
  /// </summary>
  private void MusicVolumeChanged(float value)
  {
    if (m_backgroundSoundIndex == 0)
    {
      m_backgroundSoundA.volume = value;
    }
    else
    {
      m_backgroundSoundB.volume = value;
    }
  }

  /// <summary>
  /// Play a sound with source and audioclip
  /// </summary>
  public void PlaySound(AudioSource source, AudioClip clip, bool loop = false)
  {
    PlaySound(source, clip, loop, true);
  }

  /// <summary>
  /// Play a sound with source, audioclip, and whether to stop a sound which is currently playing
  /// </summary>
  public void PlaySound(AudioSource source, AudioClip clip, bool loop, bool stopCurrentAudio)
  {
    PlaySound(source, clip, loop, stopCurrentAudio, 1.0f);
  }

  /// <summary>
  /// If stopCurrentAudio is false and the source is busy, the call is ignored. Otherwise the volume
  /// is scaled, for example 0.5 × effects 0.8 × master 1 = 0.4, and the sound always plays in 3D.
  /// </summary>
  public void PlaySound(AudioSource source, AudioClip clip, bool loop, bool stopCurrentAudio, float volume)
  {
    if (!stopCurrentAudio && source.isPlaying)
    {
      return;
    }

    volume *= VolumeSoundEffects * VolumeMaster;
    source.clip = clip;
    source.volume = volume;
    source.loop = loop;

    Play(source, true);
  }

  /// <summary>
  /// Play source sound with 2D or 3D rolloff.
  /// </summary>
  private void Play(AudioSource source, bool is3D)
  {
    // 3D uses full spatial blend with the 20–45 rolloff range; 2D sets the spatial blend to 0.
    if (is3D)
    {
      source.spatialBlend = 1.0f;
      source.minDistance = RolloffSoundMinDistance;
      source.maxDistance = RolloffSoundMaxDistance;
    }
    else
    {
      source.spatialBlend = 0.0f;
    }
    source.Play();
  }

  /// <summary>
  /// Stop the speaker.
  /// </summary>
  public void StopVoice(VoiceOverCharacterSource speaker)
  {
    // Main character and Unknown use the voice source; Boris, Mum, MiffyFriends1 and
    // SecondaryCharacter share the secondary source; Narrator has its own source. Other values
    // stop nothing.
    switch (speaker)
    {
      case VoiceOverCharacterSource.MainCharacter:
      case VoiceOverCharacterSource.Unknown:
        m_voiceAudioSource.Stop();
        break;
      case VoiceOverCharacterSource.SecondaryCharacter:
      case VoiceOverCharacterSource.Boris:
      case VoiceOverCharacterSource.Mum:
      case VoiceOverCharacterSource.MiffyFriends1:
        m_secondaryAudioSource.Stop();
        break;
      case VoiceOverCharacterSource.Narrator:
        m_narratorAudioSource.Stop();
        break;
    }
  }

  /// <summary>
  /// Plays a voice clip with source only
  /// </summary>
  public void PlayVoice(AudioClip clip, float delay, VoiceOverCharacterSource speaker)
  {
    // Only a delay of exactly zero plays immediately; any other value goes through
    // PlayVoiceDelayed.
    if (delay == 0)
    {
      AudioSource source = null;

      switch (speaker)
      {
        case VoiceOverCharacterSource.MainCharacter:
        case VoiceOverCharacterSource.Unknown:
          source = m_voiceAudioSource;
          break;
        case VoiceOverCharacterSource.SecondaryCharacter:
        case VoiceOverCharacterSource.Boris:
        case VoiceOverCharacterSource.Mum:
        case VoiceOverCharacterSource.MiffyFriends1:
          source = m_secondaryAudioSource;
          break;
        case VoiceOverCharacterSource.Narrator:
          source = m_narratorAudioSource;
          break;
        // A speaker with no mapped source plays nothing.
        default:
          return;
      }
      // Stopping first cuts off any line still playing on the same source.
      source.Stop();
      source.clip = clip;
      source.Play();
    }
    else
    {
      StartCoroutine(PlayVoiceDelayed(clip, delay, speaker));
    }
  }

  public float PlayAmbient(VoiceOverItemReference[] refs)
  {
    // Returns the length in seconds of the clip started, or 0 when nothing plays.
    if (refs == null || refs.Length == 0)
    {
      return 0;
    }

    /* Hack to fix the double "undressed!" phrase.
     * If either voice is playing, do not play the (Undressed) ambient
     */
    if (m_voiceAudioSource.isPlaying || m_narratorAudioSource.isPlaying)
    {
      return 0;
    }

    return PlayVoice(refs);
  }

  public float PlayVoice(VoiceOverItemReference iRef)
  {
    AudioClip clip = null;
    VoiceOverCharacterSource speaker = VoiceOverCharacterSource.MainCharacter;

    // The localisation manager fills in the clip and may replace the default speaker. The clip
    // length is returned so callers can time what follows.
    if (Singleton<LocalisationManager>.Instance.TryLoadVoiceOverClip(iRef, ref clip, ref speaker))
    {
      PlayVoice(clip, 0, speaker);
      return clip.length;
    }

    return 0;
  }

  /// <summary>
  /// Returns 0 for a null or empty array; otherwise one reference is chosen with Pick and played.
  /// </summary>
  public float PlayVoice(VoiceOverItemReference[] refs)
  {
    if (refs == null || refs.Length == 0)
    {
      return 0;
    }

    VoiceOverItemReference vRef = refs.Pick();
    return PlayVoice(vRef);
  }

  /// <summary>
  /// IEnumerator which plays a voice clip with source only, after a delay (in seconds)
  /// </summary>
  IEnumerator PlayVoiceDelayed(AudioClip clip, float delay, VoiceOverCharacterSource speaker)
  {
    yield return new WaitForSeconds(delay);

    AudioSource source = null;

    switch (speaker)
    {
      case VoiceOverCharacterSource.MainCharacter:
      case VoiceOverCharacterSource.Unknown:
        source = m_voiceAudioSource;
        break;
      case VoiceOverCharacterSource.SecondaryCharacter:
      case VoiceOverCharacterSource.Boris:
      case VoiceOverCharacterSource.Mum:
      case VoiceOverCharacterSource.MiffyFriends1:
        source = m_secondaryAudioSource;
        break;
      case VoiceOverCharacterSource.Narrator:
        source = m_narratorAudioSource;
        break;
    }

    source.Stop();
    source.clip = clip;

    source.Play();
  }

  public void DuckBackgroundAudio(float duration, float delay)
  {
    StartCoroutine(DuckBackgroundAudioRoutine(duration, delay));
  }

  /// <summary>
  /// After the delay, the mixer blends fully to "DuckMusic" over 0.25 s, holds for the given
  /// duration, then blends back to "Default". Overlapping calls each run their own timeline.
  /// </summary>
  IEnumerator DuckBackgroundAudioRoutine(float duration, float delay)
  {
    yield return new WaitForSeconds(delay);

    // Assign A to the Default and B to Duck
    AudioMixerSnapshot[] snapshots = new AudioMixerSnapshot[]
    {
      m_mainAudioMixer.FindSnapshot("Default"),
      m_mainAudioMixer.FindSnapshot("DuckMusic")
    };

    // Assign weights to respective snapshots A and B 
    float[] weights = new float[] { 0.0f, 1.0f };

    m_mainAudioMixer.TransitionToSnapshots(snapshots, weights, 0.25f);

    yield return new WaitForSeconds(duration);

    weights[0] = 1.0f;
    weights[1] = 0.0f;

    m_mainAudioMixer.TransitionToSnapshots(snapshots, weights, 0.25f);
  }

  #region Ambient Sounds
  // Ambient

  private VolumeProperties CreateVolumeProperties()
  {
    return new VolumeProperties
    {
      BackgroundVolume = VolumeBackgroundMusic,
      MasterVolume = VolumeMaster
    };
  }

  /// <summary>
  /// Passing Count &gt; 1 as the cancel flag means a newer queued request always cuts short the
  /// transition in progress.
  /// </summary>
  void Update()
  {
    int constTransitions = TransitionBuffer.Count;
    if (constTransitions == 0)
    {
      return;
    }

    if (m_backgroundSoundIndex == 1)
    {
      // With index 1, B is the outgoing primary and A the incoming secondary; the else branch is
      // the reverse.
      TransitionBuffer[0].Update(m_backgroundSoundB, m_backgroundSoundA, constTransitions>1, CreateVolumeProperties());
    }
    else
    {
      TransitionBuffer[0].Update(m_backgroundSoundA, m_backgroundSoundB, constTransitions>1, CreateVolumeProperties());
    }

    switch (TransitionBuffer[0].State)
    {
      case BackgroundTranisionState.NotStarted:
      case BackgroundTranisionState.Running:
      case BackgroundTranisionState.Cancelling:
        // Do Nothing
        break;

      case BackgroundTranisionState.Cancelled:
        // After a cancel, both sources are silenced and their clips unloaded, and the index resets
        // to 1, so the next transition fades A in from silence.
        m_currentBackgroundTrack = string.Empty;
        m_backgroundSoundIndex = 1;
        m_backgroundSoundA.Stop();
        m_backgroundSoundB.Stop();
        StartCoroutine(DeleteClip(m_backgroundSoundA.clip));
        StartCoroutine(DeleteClip(m_backgroundSoundB.clip));
        TransitionBuffer.RemoveAt(0);
        break;

      case BackgroundTranisionState.Finished:
        // Update the current background track
        m_currentBackgroundTrack = TransitionBuffer[0].Path;

        TransitionBuffer.RemoveAt(0);

        if (m_backgroundSoundIndex == 1)
        {
          StartCoroutine(DeleteClip(m_backgroundSoundB.clip));
        }
        else
        {
          StartCoroutine(DeleteClip(m_backgroundSoundA.clip));
        }
        m_backgroundSoundIndex = (m_backgroundSoundIndex + 1) % 2;
        break;
    }

  }

  IEnumerator DeleteClip(AudioClip clip)
  {
    // Waiting a second before unloading keeps the clip from being pulled out from under a source
    // that is still stopping.
    if (clip != null)
    {
      yield return new WaitForSeconds(1);
      Resources.UnloadAsset(clip);
    }
  }

  public void FadeOutBackgroundSound(float fadeTime = 2.0f)
  {
    // Queued and running transitions are dropped; each source's volume is then tweened through its
    // setter, and the tween callback stops the source.
    TransitionBuffer.Clear();
    m_currentBackgroundTrack = string.Empty;

    Tweens.TweenValue(m_backgroundSoundA.volume, 0f, 0f, fadeTime, Tweens.EasingMode.outQuad, SetBackgroundSoundAVolume, m_backgroundSoundA.Stop);
    Tweens.TweenValue(m_backgroundSoundB.volume, 0f, 0f, fadeTime, Tweens.EasingMode.outQuad, SetBackgroundSoundBVolume, m_backgroundSoundB.Stop);
  }

  public void PlayBackgroundSound(string path, float crossFadeTime = 2.0f)
  {
    // A default 2 s cross-fade with no delays.
    if (AlreadyPlaying(path))
    {
      // Don't cross fade to the same sound
      return;
    }

    StartCoroutine(LoadAudioAsync(new BackgroundTransition(path, crossFadeTime)));
  }

  public void PlayBackgroundSound(string path, float crossFadeTime, float delay)
  {
    if (AlreadyPlaying(path))
    {
      // Don't cross fade to the same sound
      return;
    }

    // The same delay applies to both the fade-out and the fade-in.
    StartCoroutine(LoadAudioAsync(new BackgroundTransition(path, delay, crossFadeTime, delay, crossFadeTime)));
  }

  public void PlayBackgroundSound(string path, float delayOut, float fadeTimeOut, float delayIn, float fadeTimeIn)
  {
    if (AlreadyPlaying(path))
    {
      // Don't cross fade to the same sound
      return;
    }

    StartCoroutine(LoadAudioAsync(new BackgroundTransition(path, delayOut, fadeTimeOut, delayIn, fadeTimeIn)));
  }

  bool AlreadyPlaying(string path)
  {
    // True only when nothing is queued and the path matches the current track, so a request made
    // while transitions are pending is always accepted.
    return (TransitionBuffer.Count == 0 && m_currentBackgroundTrack == path);
  }

  IEnumerator LoadAudioAsync(BackgroundTransition transition)
  {
    ResourceRequest req = Resources.LoadAsync<AudioClip>(transition.Path);
    yield return req;

    // Being careful of the race conditions when it comes to checking for repeats
    TransitionBuffer.RemoveAll((t) => t.State == BackgroundTranisionState.NotStarted);
    if (ShouldAddTransition(transition))
    {
      transition.Clip = req.asset as AudioClip;
      TransitionBuffer.Add(transition);
    }
  }

  private bool ShouldAddTransition(BackgroundTransition item)
  {
    // Use this function to see if this transition is even relevant given what is currently happening
    return true;
  }

  public void StopSound(AudioSource source)
  {
    source.Stop();
  }

  private static string FormatUrl(string path)
  {
    switch (Application.platform)
    {
      case RuntimePlatform.Android:
      case RuntimePlatform.LinuxPlayer:
        return string.Format("file:///{0}/{1}", Application.streamingAssetsPath, path);
      case RuntimePlatform.WindowsPlayer:
        return Path.Combine(Application.streamingAssetsPath, path);
      default:
        return "file://" + Path.Combine(Application.streamingAssetsPath, path);
    }
  }
  /// <summary>
  /// Volume setters passed as the tween callbacks in FadeOutBackgroundSound.
  /// </summary>
  private void SetBackgroundSoundAVolume(float volume) { m_backgroundSoundA.volume = volume; }
  private void SetBackgroundSoundBVolume(float volume) { m_backgroundSoundB.volume = volume; }
  #endregion
}
