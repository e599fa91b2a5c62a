/*
 * Plays narrator voice-overs of two kinds: short scooter remarks raised by the character's path
 * changes, and dialogs of up to three clips played one after another with a pause between them. A
 * shared counter, m_dialogIndex, is bumped by every PlayVoice call, every StopDialog call and each
 * new dialog. A running dialog stores the counter's value and checks it before each clip, so any
 * of these calls makes it stop before its next clip. The instance is found lazily through
 * GetInstance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class NarratorManager : MonoBehaviour
{

    private static NarratorManager _instance;

    public static NarratorManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<NarratorManager>();
        }
        return _instance;
    }

    [SerializeField] PressableDressingActivity m_dressingActivityInvoker;
    [SerializeField] DressingManager m_dressingManager;

    CharacterBehaviour m_characterBehaviour;

    public float IntervalLength = 0.25f;

    int m_dialogIndex = 0;
    float m_hurryDialogInterval;
    float m_narratorVOTracker = 0f;

    void Awake()
    {
        m_characterBehaviour = CharacterBehaviour.GetInstance();
        // Getting on the scooter resets the hurry tracker and holds off scooter remarks for 4
        // seconds.
        m_characterBehaviour.JumpedOnScooter += delegate
        {
            m_narratorVOTracker = 0;
            m_hurryDialogInterval = Time.time + 4;
        };

        m_characterBehaviour.OnChangedPath += delegate (Transform n, Vector3 d, bool u)
        {

            if (m_characterBehaviour.UsingScooter())
            {
                if (Time.time > m_hurryDialogInterval)
                {
                    // Each path change that is allowed to speak adds a random 0 to 1 to the
                    // tracker. The hurry line plays once the total reaches 2.2, which takes at
                    // least three additions (for example 0.9 + 0.8 + 0.6 = 2.3). Below that, the
                    // next regular scooter line plays instead.
                    m_narratorVOTracker += UnityEngine.Random.Range(0f, 1f);
                    if (m_narratorVOTracker >= 2.2f)
                    {
                        PlayVoice(m_characterBehaviour.AudioClips.Toys.ScooterHurry.Pick());
                        m_narratorVOTracker = 0;
                    }
                    else PlayVoice(m_characterBehaviour.AudioClips.Toys.Scooter.Next());
                    // After either kind of line, the next remark waits 5 to 8 seconds.
                    m_hurryDialogInterval = Time.time + UnityEngine.Random.Range(5f, 8f);
                }
            }

        };

    }

    private void PlayVoice(VoiceOverItemReference iRef)
    {
        // Bumping the counter stops any dialog running in DialogRoutine before its next clip.
        m_dialogIndex++;
        AudioManager.GetInstance().PlayVoice(iRef);
    }

    public void StopDialog()
    {
        m_dialogIndex++;
        AudioManager.GetInstance().StopVoice(VoiceOverCharacterSource.MainCharacter);
        AudioManager.GetInstance().StopVoice(VoiceOverCharacterSource.Boris);
        AudioManager.GetInstance().StopVoice(VoiceOverCharacterSource.Narrator);
    }

    /// <summary>
    /// The overloads without a delay pass -1, which DialogRoutine treats as no wait. Null clips are
    /// skipped.
    /// </summary>
    public void StartDialog(VoiceOverItemReference firstVoiceOver) { StartDialogRoutine(-1, firstVoiceOver, null, null); }
    public void StartDialog(VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver) { StartDialogRoutine(-1, firstVoiceOver, secondVoiceOver, null); }
    public void StartDialog(VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver, VoiceOverItemReference thirdVoiceOver) { StartDialogRoutine(-1, firstVoiceOver, secondVoiceOver, thirdVoiceOver); }
    public void StartDialog(float delay, VoiceOverItemReference firstVoiceOver) { StartDialogRoutine(delay, firstVoiceOver, null, null); }
    public void StartDialog(float delay, VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver) { StartDialogRoutine(delay, firstVoiceOver, secondVoiceOver, null); }
    public void StartDialog(float delay, VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver, VoiceOverItemReference thirdVoiceOver) { StartDialogRoutine(delay, firstVoiceOver, secondVoiceOver, thirdVoiceOver); }

    void StartDialogRoutine(float delay, VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver, VoiceOverItemReference thirdVoiceOver)
    {
        StartCoroutine(DialogRoutine(delay, firstVoiceOver, secondVoiceOver, thirdVoiceOver));
    }

    IEnumerator DialogRoutine(float delay, VoiceOverItemReference firstVoiceOver, VoiceOverItemReference secondVoiceOver, VoiceOverItemReference thirdVoiceOver)
    {
        // possibly interrupted with another StartDialog
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        
        // The index is taken only after the delay. A StopDialog or a later dialog that comes
        // during the wait therefore does not stop this dialog; only calls made once it starts
        // playing do. This increment also stops any dialog that was already playing.
        m_dialogIndex++;
        int index = m_dialogIndex;
        
        if(firstVoiceOver != null && index == m_dialogIndex)
            yield return StartCoroutine(PlayVoiceRoutine(firstVoiceOver));

        if(secondVoiceOver != null && index == m_dialogIndex)
            yield return StartCoroutine(PlayVoiceRoutine(secondVoiceOver));
        
        if(thirdVoiceOver != null && index == m_dialogIndex)
            yield return StartCoroutine(PlayVoiceRoutine(thirdVoiceOver));
    }

    IEnumerator PlayVoiceRoutine(VoiceOverItemReference voiceOver)
    {
        
        if(voiceOver != null)
        {
            // The value PlayVoice returns is used as the time to wait for the clip. A value of
            // zero or less goes straight to the IntervalLength gap.
            float delay = AudioManager.GetInstance().PlayVoice(voiceOver);

            if (delay > 0f)
            {
                yield return new WaitForSeconds(delay);
            }

            if (IntervalLength > 0f)
            {
                yield return new WaitForSeconds(IntervalLength);
            }
        }
    }
}
