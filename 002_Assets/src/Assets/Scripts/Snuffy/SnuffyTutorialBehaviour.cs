/*
 * Sends a tutorial character running toward a target and holds player control while it runs. Run
 * stores the target and starts a coroutine. After the end of the frame, the coroutine points the
 * player character's head at it, queues two randomly picked barks, blocks character interactions
 * and suspends world input. Update moves toward the target each frame at m_speed. Once the lock is
 * in place and the character is within 0.01 units, Unlock releases the head look, interactions and
 * input.
 */
using System;
using System.Collections;
using UnityEngine;

public class SnuffyTutorialBehaviour : MonoBehaviour
{
    [SerializeField] private float m_speed;
    [SerializeField] private Animator m_animator;
    [SerializeField] private AudioSource m_audioSource;
    [SerializeField] private AudioClip[] m_barks;

    private Transform m_target;
    private bool m_locked;

    public void Run(Transform target)
    {
        m_target = target;
        StartCoroutine(Lock());
    }

    void Update()
    {
        if (m_target == null)
            return;

        transform.position = Vector3.MoveTowards(transform.position, m_target.position, m_speed * Time.deltaTime);
        // This check runs every frame, so arriving before the lock coroutine has run still unlocks
        // on the following frame.
        if (m_locked && Vector3.Distance(transform.position, m_target.position) < 0.01f)
        {
            // The target stays set after unlocking, so Update keeps holding the character at the
            // target.
            Unlock();
        }
    }

    private IEnumerator Lock()
    {
        yield return new WaitForEndOfFrame(); // wait the character to enter the scene, prevent conflicts
        Debug.LogFormat("SnuffyTutorialBehaviour::Update - Locking Environment at {0}", DateTime.Now);
        CharacterBehaviour.GetInstance().HeadLookAt.LookAt(this.transform);
        AudioManager.GetInstance().PlayVoice(m_barks.Pick(), 0.5f, VoiceOverCharacterSource.MiffyFriends1);
        AudioManager.GetInstance().PlayVoice(m_barks.Pick(), 2.5f, VoiceOverCharacterSource.MiffyFriends1);
        CharacterBehaviour.GetInstance().BlockInteractions(true);
        WorldInteractionManager.GetInstance().SuspendInput = true;
        m_locked = true;
    }

    private void Unlock()
    {
        Debug.LogFormat("SnuffyTutorialBehaviour::Update - Unlocking Environment at {0}", DateTime.Now);
        CharacterBehaviour.GetInstance().HeadLookAt.Stop();
        CharacterBehaviour.GetInstance().BlockInteractions(false);
        WorldInteractionManager.GetInstance().SuspendInput = false;
        m_locked = false;
    }
}
