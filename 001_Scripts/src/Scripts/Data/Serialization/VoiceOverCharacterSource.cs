/// <summary>
/// The source of the voiceover.
/// </summary>
public enum VoiceOverCharacterSource
{
    MainCharacter,
    SecondaryCharacter,
    Narrator
}
