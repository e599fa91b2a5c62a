/*
 * Drives an intro screen: on start it localises and fades in the title, schedules background music
 * four seconds later and enables world input. The first press cancels the music if it has not
 * started yet. It then moves the camera, fades in a cover image and loading label, fades all audio
 * out and loads the next scene once the label fade completes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class IntroSceneScript : PressableObject {
    public Transform m_cameraTransform;
    public Image m_transitionImage;
    public Text m_labelTitle;
    public Text m_labelLoading;
    public AudioManager m_audioManager;
    [SerializeField] private StringItemReference m_titleString = null;
    [SerializeField] private StringItemReference m_loadingString = null;
    
    private bool m_pressed;

    void Start()
    {
        m_transitionImage.gameObject.SetActive(false);
        m_labelLoading.gameObject.SetActive(false);

        SetupLocalisedLabels();

        Tweens.PlayTweenColor(m_labelTitle, Color.white, 0f, 2f, Tweens.EasingMode.inQuad);
        Invoke("PlayMusic", 4f);

        WorldInteractionManager.GetInstance().SuspendInput = false;
    }
    
    void SetupLocalisedLabels()
    {
        m_labelTitle.text = Singleton<LocalisationManager>.Instance.GetText(m_titleString.Reference);

        // English uses a font loaded from Resources; other languages use the font manager's font.
        if (Singleton<LocalisationManager>.Instance.CurrentLocale.SystemLanguage == SystemLanguage.English)
            m_labelTitle.font = Resources.Load<Font>("Fonts/HelveticaRoundedLTStd-Bd - Texture");
        else
            m_labelTitle.font = Singleton<FontManager>.Instance.Font;
        m_labelLoading.text = Singleton<LocalisationManager>.Instance.GetText(m_loadingString.Reference);
        m_labelLoading.font = Singleton<FontManager>.Instance.Font;

        // If this method was registered for Initialized, unsubscribing makes it run once; removing
        // a handler that was never added does nothing.
        Singleton<LocalisationManager>.Instance.Initialized -= SetupLocalisedLabels;
    }
    
    void PlayMusic()
    {
        // Configuration is initialised before its first environment clip is read.
        Singleton<GameConfigurationManager>.Instance.Initialize();
        m_audioManager.PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment[0], 0, 1.5f, 2.5f, 2f);
    }

    public override void Pressed()
    {
        // Only the first press starts the transition, while base.Pressed still runs on every
        // press.
        if (!m_pressed)
        {
            m_pressed = true;
            CancelInvoke("PlayMusic");
            StartCoroutine(IntroRoutine());
        }
        base.Pressed();
    }

    private IEnumerator IntroRoutine()
    {
        m_transitionImage.gameObject.SetActive(true);
        m_labelLoading.gameObject.SetActive(true);
        Tweens.PlayTweenPosition(m_cameraTransform, new Vector3(0f, 3.5f, 50f), 3.1f, Tweens.EasingMode.inQuad);
        yield return new WaitForSeconds(1f);
        Color color = m_transitionImage.color;
        color.a = 1;
        Tweens.PlayTweenColor(m_transitionImage, color, 0f, 2f, Tweens.EasingMode.inQuad);
        Tweens.PlayTweenColor(m_labelLoading, Color.white, 0f, 2f, Tweens.EasingMode.inQuad, delegate()
        {
            // The scene load waits for the loading label's 2-second fade to finish.
            SceneManager.LoadScene("MiffysDay");
        });

        //fade out music
        AudioSource[] audioSources = m_audioManager.GetComponentsInChildren<AudioSource>();
        for (int i = 0; i < audioSources.Length; ++i)
        {
            Tweens.PlayTweenVolume(audioSources[i], 0f, 1.9f, Tweens.EasingMode.outQuad);
        }
    }
}
