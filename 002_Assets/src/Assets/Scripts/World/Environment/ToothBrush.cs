/*
 * Clicking hands this transform to the character's teeth-brushing routine. BrushTeeth, Tap,
 * StopTap and Stop are public entry points. They drive the brush and tap animators, fade the two
 * audio sources over 0.25 seconds, and move the transition camera in and out.
 */
using UnityEngine;

public class ToothBrush : PressableObject 
{
	public Transform pivot;

	public Animator m_toothbrushAndPasteAnimator;
	public Animator m_tapWaterAnimator;
	private CharacterBehaviour m_character;
	[SerializeField] private AudioSource m_tapAudioSource;
	[SerializeField] private AudioSource m_brushingAudioSource;

	public TransitionCamera transitionCamera;

	void Start()
	{
		m_character = CharacterBehaviour.GetInstance();
	}

	public override void Clicked()
	{
		m_character.BathroomGoBrushTeeth(transform);
		base.Clicked();
	}

	public void BrushTeeth()
	{
        // Brushing audio starts 5 seconds in and stops at 8, giving three seconds of sound; Invoke
        // finds these methods by their exact string names.
        Invoke("StartBrushingTeethAudio", 5.0f);
        Invoke("StoptBrushingTeethAudio", 8.0f);
        m_toothbrushAndPasteAnimator.Play("Brushteeth");
      	Tweens.PlayTweenVolume(m_brushingAudioSource, 1f, 0.25f, Tweens.EasingMode.outQuad, null);
		transitionCamera.ActivateCamera();
	}

    private void StartBrushingTeethAudio()
    {
        m_brushingAudioSource.Play();
    }

    private void StoptBrushingTeethAudio()
    {
        m_brushingAudioSource.Stop();
    }

    public void Tap()
	{
		m_tapWaterAnimator.SetTrigger("PourStraight");
		m_tapAudioSource.Play();
		Tweens.PlayTweenVolume(m_tapAudioSource, 1f, 0.25f, Tweens.EasingMode.outQuad, null);
	}

	public void StopTap()
	{
		m_tapWaterAnimator.SetTrigger("Stop");
		Tweens.PlayTweenVolume(m_tapAudioSource, 0f, 0.25f, Tweens.EasingMode.outQuad, m_tapAudioSource.Stop);
	}

	public void Stop()
	{
		Tweens.PlayTweenVolume(m_brushingAudioSource, 0f, 0.25f, Tweens.EasingMode.outQuad, m_brushingAudioSource.Stop);
		transitionCamera.ReturnToPreviousCamera();
	}
}
