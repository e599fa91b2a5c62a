using System;
using UnityEngine;

/// <summary>
/// Manages the default font for the application.
/// </summary>
public class FontManager : Singleton<FontManager>
{
    public Font Font;

    /// <summary>
    /// Called when the Font property has changed.
    /// </summary>
    public event Action<Font> FontChanged;

    /// <summary>
    /// Initialization function, called during startup of object.
    /// Used over Awake()/instead of constructor to ensure the Global script object is ready before initializing current object.
    /// </summary>
    protected override void OnInitialize()
    {
        LocalisationManager.Instance.LocaleChanged += Instance_LocaleChanged;
        // Apply the current locale now. The event only reports later changes, so without this call
        // Font stays unset until the first switch.
        Instance_LocaleChanged(LocalisationManager.Instance.CurrentLocale);

        base.OnInitialize();
    }

    /// <summary>
    /// Called when the Locale setting changes.
    /// Used to find a fitting font to display for that locale.
    /// </summary>
    /// <param name="value">The Locale that changed</param>
    private void Instance_LocaleChanged(LocaleSetting value)
    {
        Font = GetFont(value);
        Debug.LogFormat("FontManager::LocaleChanged - Set Font to '{0}'", Font);
        // With no subscribers the event is null, and invoking it would throw.
        if (FontChanged != null)
        {
            FontChanged(Font);
        }
    }

    /// <summary>
    /// Goes through a switch case to get an appropriate font for a certain LocaleSetting.
    /// </summary>
    /// <param name="value">The LocaleSetting to search the font for</param>
    /// <returns>The Font that fits the LocaleSetting, or null if none found</returns>
    public Font GetFont(LocaleSetting value)
    {
        Font resultFont = null;
        // Matching is exact and case-sensitive, so "ja-JP" or "zh-Hant" fall through to the Latin
        // font. Resources.Load returns null when the asset is missing, so even the default case
        // can yield null.
        switch (value.LocaleString)
        {
            case "ja":  // Japanese
                resultFont = Resources.Load<Font>("Fonts/GenJyuuGothicX-Bold");
                break;
            case "ko":  // Korean
                resultFont = Resources.Load<Font>("Fonts/DXRoundB");
                break;
            case "zh-Hans": // Simplified Chinese
                resultFont = Resources.Load<Font>("Fonts/StandardRoundedGBK");
                break;
            default:    // Default / fallback Latin text
                resultFont = Resources.Load<Font>("Fonts/HELVETICAROUNDEDLTSTD BD");
                break;
        }
        return resultFont;
    }
}
