using System;

/// <summary>
/// A reference to a voice-over entry of the localisation data.
/// </summary>
[Serializable]
public class VoiceOverItemReference
{
    public string Reference;
}
