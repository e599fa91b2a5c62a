/*
 * Lets a click start one round of the jack-in-the-box. It mutes ambient audio, starts the
 * character's play, and after a random 4 to 10 seconds calls either Pop or Fail. Each outcome
 * stops the winding sound and starts the character's matching end animation. Finished then waits
 * three seconds and plays a picked narrator line. Last, it clears m_playing, restores ambient
 * audio and lets world input back in. The m_playing flag alone keeps rounds from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class JackInTheBox : PressableObject {
    public Transform m_pivot;

    private CharacterBehaviour m_character;
    private AudioManager m_audio;

    private bool m_playing;

    [SerializeField]
    private AudioSource m_windingSource;
    [SerializeField]
    private AudioSource m_popSource;

    private void Start()
    {
        m_character = CharacterBehaviour.GetInstance();
        m_audio = AudioManager.GetInstance();

        // The winding sound starts one second after the character raises its begin event, not on
        // the click itself.
        m_character.BeginJackInBoxEvent += delegate
        {
            m_windingSource.PlayDelayed(1);
        };
    }

    public override void Clicked()
    {
        if (!m_playing)
        {
            m_character.SuppressAmbientAudio(true, 0);
            
            m_playing = true;

            m_character.PlayJackInTheBox(transform);
            
            Animator animator = GetComponent<Animator>();
            animator.ResetTrigger("Pop");
            animator.ResetTrigger("Fail");

            float time = UnityEngine.Random.Range(4f, 10f);

            // The integer Range excludes its upper bound and gives 0 to 9, so 0, 1 and 2 fail: a 3
            // in 10 chance.
            int fail = UnityEngine.Random.Range(0, 10);

            if (fail <= 2)
            {
                // Invoke finds the method by its name string, so Pop and Fail must keep these
                // names.
                Invoke("Fail", time);
            }
            else
            {
                Invoke("Pop", time);
            }
            
            base.Clicked();
        }
    }

    private void Pop()
    {
        m_windingSource.Stop();

        m_popSource.PlayDelayed(0.25f);
        
        m_character.PlayJackInTheBoxEnd();
        StartCoroutine(Finished());
    }
    private void Fail()
    {
        m_windingSource.Stop();
        
        m_character.PlayJackInTheBoxFail();
        StartCoroutine(Finished(true));
    }

    private IEnumerator Finished(bool failed = false)
    {
        yield return new WaitForSeconds(3f);
        if (!failed)
        {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Toys.JackPop.Pick());
        }
        else
        {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Toys.JackFail.Pick());
        }
        m_playing = false;
        m_character.SuppressAmbientAudio(false, 0f);
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }
}
