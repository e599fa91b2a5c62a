/*
 * Drives a full-screen cover Image that fades between transparent and a solid colour to hide scene
 * changes, and keeps a single instance alive across scene loads. Every fade runs as a coroutine
 * that shares the integer fadeID. Each fade increments it and keeps looping only while the value
 * still matches, so a newer fade stops an older one. Transition chains three Invoke calls: fade
 * the cover to opaque, run the caller's action while the screen is covered, then fade the cover
 * away. An optional named child of the cover can be shown during a fade and is dismissed when the
 * cover clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ScreenTransitionManager : MonoBehaviour{

	public static ScreenTransitionManager Instance;

	public enum TransitionColors{
		Red = 0,
		Blue = 1,
		Yellow = 2,
		DarkBlue = 3	
	}

	[SerializeField] private string m_fadeInAnimation;
	[SerializeField] private string m_fadeOutAnimation;
	[SerializeField] private float m_fadeInDuration = 1f;

	[SerializeField] private Image m_screenCover;
	[SerializeField] private Color defaultFadeColor;

	public Image ScreenCover {
		get {
			if (m_screenCover == null) {
				m_screenCover = GameObject.FindGameObjectWithTag("ScreenCover").GetComponent<Image>();
			}
			return m_screenCover;
		}
	}
	/// <summary>
	/// Indexed by the int value of TransitionColors, so it needs an entry for each value passed to
	/// Transition; DarkBlue needs index 3.
	/// </summary>
	public Color[] transitionColors;

	int fadeID = 0;

	// Start is called before the first frame update
	void Start() {
		// Any later copy destroys itself, leaving the first instance as Instance.
		if (Instance != null) {
			Destroy(this.gameObject);
			return;
		}
		Instance = this;
		// DontDestroyOnLoad only works on root objects, so the parent is cleared first.
		this.transform.parent = null;
		DontDestroyOnLoad(this.gameObject);
		ScreenCover.color = defaultFadeColor;
		// The cover starts solid in defaultFadeColor and starts clearing after half a second. It
		// is deactivated at twice m_fadeInDuration, e.g. 2 s for the default 1 s, after that fade
		// has ended at 1.5 s.
		Invoke(nameof(FadeOut),0.5f);
		Invoke(nameof(DisableContent), m_fadeInDuration*2);
	}

	public void ScreenFadeOut(Color targetColor, float duration,string content){
		StartCoroutine(ScreenFadeOutCoroutine(targetColor, duration, content));
	}

	public void ScreenFadeOut(float duration, string content = null){
		StartCoroutine(ScreenFadeOutCoroutine(defaultFadeColor, duration, content));
	}

	public void ScreenFadeIn(float duration) {
		StartCoroutine(ScreenFadeInCoroutine(duration));
	}

	IEnumerator ScreenFadeOutCoroutine(Color targetColor, float duration, string content) {
		fadeID++;
		int internalID = fadeID;
		yield return new WaitForEndOfFrame();
		ScreenCover.gameObject.SetActive(true);
		// Starting from the target colour at zero alpha means this fade always begins fully
		// transparent, whatever colour the cover had.
		Color startColor = new Color(targetColor.r, targetColor.g, targetColor.b, 0f);
		float time = 0;
		if (!string.IsNullOrEmpty(content)) {
			Debug.Log(content);
			TransitionPrefab contentToFind = null;
			// If several children share the name, the last one found wins; an unmatched name shows
			// nothing.
			foreach (Transform child in ScreenCover.transform) {
				if (child.name == content) {
					contentToFind = child.GetComponent<TransitionPrefab>();
				}
			}
			if (contentToFind != null) {
				contentToFind.transform.SetParent(ScreenCover.transform);
				RectTransform rt = contentToFind.GetComponentInParent<RectTransform>();
				rt.sizeDelta = new Vector2(0,0);
				contentToFind.transform.localPosition = Vector3.zero;
				contentToFind.transform.localScale = Vector3.one;
				contentToFind.gameObject.SetActive(true);
			}
		}
		// Color.Lerp clamps t, so the last frame lands exactly on targetColor. With a duration of
		// zero or less the loop never runs and the colour is left unchanged.
		while (time<duration && fadeID == internalID){
			time += Time.deltaTime;
			ScreenCover.color = Color.Lerp(startColor, targetColor, (time/duration));
			yield return null;
		}
	}

	IEnumerator ScreenFadeInCoroutine(float duration) {
		fadeID++;
		int internalID = fadeID;
		yield return new WaitForEndOfFrame();
		
		Color startColor = ScreenCover.color;
		Color targetColor = new Color(startColor.r, startColor.g, startColor.b, 0f);

		float time = 0;

		TransitionPrefab transitionContent = ScreenCover.GetComponentInChildren<TransitionPrefab>();
		if(transitionContent != null) {
			transitionContent.Dismiss();
		}

		while (time<duration && fadeID == internalID){
			time += Time.deltaTime;
			ScreenCover.color = Color.Lerp(startColor, targetColor, (time/duration));
			yield return null;
		}
		// Only a fade that is still current hides the cover; a superseded one leaves the cover to
		// the newer fade.
		if (fadeID == internalID) {
			ScreenCover.gameObject.SetActive(false);
		}
	}

	private string currentTransitionPrefab;
	private TransitionColors currentTransitionColor;

	void ScreenFadeOut() {
		ScreenFadeOut(transitionColors[(int)currentTransitionColor],1f, currentTransitionPrefab);
	}

	Action inbetweenAction;

	void InBetweenAction() {
		if(inbetweenAction != null) {
			inbetweenAction();
			inbetweenAction = null;
		}
	}

	void ScreenFadeIn() {
		ScreenFadeIn(1f);
	}

	/// <summary>
	/// Example: with delayIn 0.5 and delayOut 2, the cover fades to the colour from 0.5 s to 1.5 s,
	/// the action runs at 1.5 s, and clearing starts at 3.5 s. The 1 s offsets match the fixed 1 s
	/// fades used by the private wrappers.
	/// </summary>
	public void Transition(float delayIn,float delayOut, Action inbetweenAction, TransitionColors transitionColor, string transitionPrefab) {
		this.inbetweenAction = inbetweenAction;
		currentTransitionPrefab = transitionPrefab;
		currentTransitionColor = transitionColor;
		Invoke(nameof(ScreenFadeOut), delayIn);
		Invoke(nameof(InBetweenAction), delayIn + 1f);
		Invoke(nameof(ScreenFadeIn), delayIn + 1f + delayOut);
	}

	void DisableContent() {
		EnableContent(false);
	}

	void EnableContent(bool enable = true) {
		ScreenCover.gameObject.SetActive(enable);
	}

	void FadeOut() {
		// Incrementing fadeID stops any running fade before the colour is reset to
		// defaultFadeColor and cleared.
		fadeID++;
		ScreenCover.color = defaultFadeColor;
		StartCoroutine(ScreenFadeInCoroutine(m_fadeInDuration));
	}

}
