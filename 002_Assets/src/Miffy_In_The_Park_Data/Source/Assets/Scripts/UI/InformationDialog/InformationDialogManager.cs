/*
 * Shows one modal message panel. OpenDialog sets the text, shows the panel, disables InputHandler
 * and world input, freezes time, optionally pauses audio and listens for Escape. CloseDialog
 * undoes each of those steps and hides the panel. The instance registers itself in Awake, starts
 * hidden and keeps its text font in step with FontManager.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InformationDialogManager : MonoBehaviour
{
    private static InformationDialogManager _instance;

    public event Action Open;
    public event Action Close;
    
    public Text text;
    
    public static InformationDialogManager GetInstance()
    {
        return _instance;
    }

    private void Awake()
    {
        // GetInstance returns whatever was stored here, so it is null until an instance has
        // awakened, and the last instance to wake replaces any earlier one.
        _instance = this;
        
        gameObject.SetActive(false);
        Singleton<FontManager>.Instance.FontChanged += FontManager_FontChanged;
        
        text.font = Singleton<FontManager>.Instance.Font;
    }
    
    private void OnDestroy()
    {
        Singleton<FontManager>.Instance.FontChanged -= FontManager_FontChanged;
        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape -= CloseDialog;
    }

    private void FontManager_FontChanged(Font value)
    {
        text.font = value;
    }
    
    public void OpenDialog(string message, bool pauseAudio = true)
    {
        text.text = message;
        
        // If no font has been set yet, the font for the current locale is used.
        if (text.font == null)
            text.font = Singleton<FontManager>.Instance.GetFont(Singleton<LocalisationManager>.Instance.CurrentLocale);
        
        gameObject.SetActive(true);

        var inputHandler = InputHandler.GetInstance();
        
        if (inputHandler != null)
            inputHandler.enabled = false;
        
        WorldInteractionManager world = WorldInteractionManager.GetInstance();

        if (world != null)
            world.SuspendInput = true;

        // With timeScale at 0, scaled-time waits and deltaTime-driven motion stop. CloseDialog
        // sets the value to 1, not to the value it had before.
        Time.timeScale = 0f;

        AudioListener.pause = pauseAudio;
        // Escape is subscribed on every open and removed on close and on destroy.
        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape += CloseDialog;

        if (Open != null)
            Open();
    }

    public void CloseDialog()
    {
        var inputHandler = InputHandler.GetInstance();
        
        if (inputHandler != null)
            inputHandler.enabled = true;

        WorldInteractionManager world = WorldInteractionManager.GetInstance();

        if (world != null)
            world.SuspendInput = false;

        Time.timeScale = 1f;
        AudioListener.pause = false;
        Singleton<UIGlobalInteractions>.Instance.OnPressedEscape -= CloseDialog;

        gameObject.SetActive(false);

        if (Close != null)
            Close();
    }
}
