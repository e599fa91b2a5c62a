using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

/// <summary>
/// Manages the current locale, its texts and its voice-over table, read from Resources/Localisation/{locale}.
/// </summary>
public class LocalisationManager : Singleton<LocalisationManager>
{
    /// <summary>
    /// The locales the game ships, the first being the fallback.
    /// </summary>
    public static readonly LocaleSetting[] Locales =
    {
        new LocaleSetting(SystemLanguage.English, "en", "English"),
        new LocaleSetting(SystemLanguage.Japanese, "ja", "日本語"),
        new LocaleSetting(SystemLanguage.Korean, "ko", "한국어"),
        new LocaleSetting(SystemLanguage.ChineseSimplified, "zh-Hans", "简体中文"),
    };

    private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();
    private readonly Dictionary<string, KeyValuePair<string, VoiceOverCharacterSource>> m_voiceOvers = new Dictionary<string, KeyValuePair<string, VoiceOverCharacterSource>>();
    /// <summary>
    /// Until OnInitialize runs, this is English and both tables are empty, so GetText returns keys
    /// unchanged.
    /// </summary>
    private LocaleSetting m_currentLocale = Locales[0];

    /// <summary>
    /// Called when the current locale has changed and its data is loaded.
    /// </summary>
    public event Action<LocaleSetting> LocaleChanged;

    /// <summary>
    /// The current locale; setting it loads its data, saves it and raises LocaleChanged.
    /// </summary>
    public LocaleSetting CurrentLocale
    {
        get { return m_currentLocale; }
        set
        {
            // The data is loaded and saved before LocaleChanged fires, so handlers read the new
            // texts. A locale with no file still gets saved and announced, with empty tables.
            m_currentLocale = value;
            Load(value);
            PlayerPrefs.SetString(PlayerPrefKeys.CurrentLocaleSettings, value.LocaleString);
            Debug.LogFormat("LocalisationManager::CurrentLocale - {0}", value);
            if (LocaleChanged != null)
            {
                LocaleChanged(value);
            }
        }
    }

    /// <summary>
    /// Takes the saved locale, or else the system language's.
    /// </summary>
    protected override void OnInitialize()
    {
        string saved = PlayerPrefs.GetString(PlayerPrefKeys.CurrentLocaleSettings, string.Empty);
        // An empty or unknown saved string falls back to the system language. The setter then
        // writes the choice back, so the first run stores it too.
        CurrentLocale = Array.Find(Locales, l => l.LocaleString == saved) ?? FromSystemLanguage(Application.systemLanguage);

        base.OnInitialize();
    }

    /// <summary>
    /// The locale of a system language, English where the game has none.
    /// </summary>
    public static LocaleSetting FromSystemLanguage(SystemLanguage language)
    {
        // Plain Chinese is treated as simplified, the only Chinese locale shipped. Traditional
        // Chinese finds no match and gets English.
        if (language == SystemLanguage.Chinese)
        {
            language = SystemLanguage.ChineseSimplified;
        }
        return Array.Find(Locales, l => l.SystemLanguage == language) ?? Locales[0];
    }

    /// <summary>
    /// The text under the key in the current locale, or the key itself where there is none.
    /// </summary>
    public string GetText(string key)
    {
        string text;
        // A null key is not looked up. It logs a warning and returns null.
        if (key != null && m_texts.TryGetValue(key, out text))
        {
            return text;
        }
        Debug.LogWarningFormat("LocalisationManager::GetText - No text for '{0}' in {1}", key, m_currentLocale);
        return key;
    }

    /// <summary>
    /// Loads the clip of a voice-over reference in the current locale, and tells who speaks it.
    /// </summary>
    public bool TryLoadVoiceOverClip(VoiceOverItemReference reference, ref AudioClip clip, ref VoiceOverCharacterSource speaker)
    {
        KeyValuePair<string, VoiceOverCharacterSource> entry;
        if (reference == null || reference.Reference == null || !m_voiceOvers.TryGetValue(reference.Reference, out entry))
        {
            return false;
        }
        // entry.Key is a path under Resources. On any failure both ref arguments are left as the
        // caller passed them.
        AudioClip loaded = Resources.Load<AudioClip>(entry.Key);
        if (loaded == null)
        {
            return false;
        }
        clip = loaded;
        speaker = entry.Value;
        return true;
    }

    private void Load(LocaleSetting locale)
    {
        // Clearing happens before the file lookup, so a missing file leaves both tables empty
        // rather than holding the previous locale.
        m_texts.Clear();
        m_voiceOvers.Clear();

        TextAsset file = Resources.Load<TextAsset>("Localisation/" + locale.LocaleString);
        if (file == null)
        {
            Debug.LogErrorFormat("LocalisationManager::Load - No data for {0}", locale);
            return;
        }

        using (MemoryStream stream = new MemoryStream(file.bytes))
        using (XmlReader reader = XmlReader.Create(stream, XmlExtensions.ReaderSettings))
        {
            // Expects a Localisation root whose child elements each carry a Key. VoiceOver
            // elements give Speaker and Clip attributes; any other element name is read as a text
            // entry. The loop ends at the first node that is not a start element.
            reader.ReadStartElement("Localisation");
            while (reader.IsStartElement())
            {
                // Every element needs a Key, since a null key cannot go into the dictionaries. A
                // repeated key keeps the last value read.
                string key = reader.GetAttribute("Key");
                if (reader.Name == "VoiceOver")
                {
                    // Enum.Parse is case-sensitive and throws on a missing or unknown Speaker
                    // name.
                    VoiceOverCharacterSource speaker = (VoiceOverCharacterSource)Enum.Parse(typeof(VoiceOverCharacterSource), reader.GetAttribute("Speaker"));
                    m_voiceOvers[key] = new KeyValuePair<string, VoiceOverCharacterSource>(reader.GetAttribute("Clip"), speaker);
                    // Skip and ReadElementContentAsString both move the reader past the current
                    // element, which is what advances the loop.
                    reader.Skip();
                }
                else
                {
                    m_texts[key] = reader.ReadElementContentAsString();
                }
            }
        }
    }
}
