/*
 * Holds the music volume, loading it in Awake from the PlayerPrefs key "VolumeMusic" (default 1).
 * Each real change is saved and raised through MusicVolumeChanged for listeners such as
 * AudioManager.
 */
using System;

using UnityEngine;

public class AudioProperties : Singleton<AudioProperties>
{
  public event Action<float> MusicVolumeChanged;

  private float musicVolume;
  public float MusicVolume
  {
    get
    {
      return musicVolume;
    }

    set
    {
      // Setting an equal value skips both the save and the event.
      if (musicVolume != value)
      {
        musicVolume = value;
        PlayerPrefs.SetFloat("VolumeMusic", value);
        if (MusicVolumeChanged != null)
        {
          MusicVolumeChanged(value);
        }
      }
    }
  }
  void Awake()
  {
    musicVolume = PlayerPrefs.GetFloat("VolumeMusic", 1);
  }

}
