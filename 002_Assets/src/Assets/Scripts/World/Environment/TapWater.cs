/*
 * On click, triggers a quick tap animation and the loop sound. Two seconds later, Finish triggers
 * the stop animation, stops the loop and plays the finish sound.
 */
using UnityEngine;

public class TapWater : PressableObjectInterval
{
    [SerializeField] private Animator m_animator;
    [SerializeField] private AudioSource m_tapLoopAudio;
    [SerializeField] private AudioSource m_tapFinishAudio;

    public override void Clicked()
    {
        m_animator.SetTrigger("QuickTap");
        m_tapLoopAudio.Play();      
        Invoke("Finish", 2);

        base.Clicked();
    }

    void Finish()
    {
        m_animator.SetTrigger("Stop");
        m_tapLoopAudio.Stop();
        m_tapFinishAudio.Play();
    }
}
