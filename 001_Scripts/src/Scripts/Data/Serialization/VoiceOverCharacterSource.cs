/// <summary>
/// The source of the voiceover.
/// </summary>
public enum VoiceOverCharacterSource
{
    /// <summary>
    /// Entries are numbered by position, so inserting one shifts the values of all later entries.
    /// </summary>
    MainCharacter,
    SecondaryCharacter,
    Narrator,
    Boris,
    Mum,
    MiffyFriends1,
    Unknown
}
