/*
 * Pairs one voice-over line with the character source that speaks it and a time value, for
 * building dialogue sequences.
 */
using UnityEngine;

public class DialogSentence
{

    public VoiceOverItemReference sentence;
    public VoiceOverCharacterSource characterSource;
    public float time;
    public DialogSentence(VoiceOverItemReference sentence, VoiceOverCharacterSource characterSource, float time)
    {
        this.sentence = sentence;
        this.characterSource = characterSource;
        this.time = time;
    }



}
