/*
 * Clicking passes this transform to the character's hand-washing routine. Tap triggers the tap
 * animation and fades its sound in. Stop triggers the stop animation and fades the sound out over
 * 0.25 seconds, stopping the source when the fade completes.
 */
using UnityEngine;

public class WashHands : PressableObject 
{
	public Transform m_pivot;
	
	[SerializeField] private Animator m_tapAnimator;
	private CharacterBehaviour m_character;
	[SerializeField] private AudioSource m_tapAudioSource;

	public TransitionCamera transitionCamera;

	void Start()
	{
		m_character = CharacterBehaviour.GetInstance();
	}

	public override void Clicked()
	{
		base.Clicked();
		
		m_character.BathroomGoWashHands(transform);
	}
	
	public void Tap()
	{
		m_tapAnimator.SetTrigger("PourStraight");
		m_tapAudioSource.Play();
		Tweens.PlayTweenVolume(m_tapAudioSource, 1f, 0.25f, Tweens.EasingMode.outQuad, null);
	}

	public void Stop()
	{
		m_tapAnimator.SetTrigger("Stop");
		Tweens.PlayTweenVolume(m_tapAudioSource, 0f, 0.25f, Tweens.EasingMode.outQuad, m_tapAudioSource.Stop);
	}
}
