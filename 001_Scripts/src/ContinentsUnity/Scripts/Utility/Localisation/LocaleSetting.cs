using UnityEngine;

/// <summary>
/// A locale variable containing the SystemLanguage, locale name and language name.
/// </summary>
public class LocaleSetting
{
    /// <summary>
    /// These readonly fields are assigned only in the constructor, so a LocaleSetting never changes
    /// after creation.
    /// </summary>
    public readonly SystemLanguage SystemLanguage;
    public readonly string Language;
    public readonly string LocaleString;

    /// <summary>
    /// Constructor for LocaleSetting
    /// </summary>
    /// <param name="systemLanguage">The SystemLanguage enum value C# uses</param>
    /// <param name="locale">The short string locale</param>
    /// <param name="language">The language name</param>
    public LocaleSetting(SystemLanguage systemLanguage, string locale, string language)
    {
        SystemLanguage = systemLanguage;
        LocaleString = locale;
        Language = language;
    }

    /// <summary>
    /// Formats the object to a string, showing the Language and LocaleString data.
    /// </summary>
    /// <returns>A string in a format like Language (LocaleString)</returns>
    public override string ToString()
    {
        // For example, Language "Japanese" and LocaleString "ja" give "Japanese (ja)".
        return string.Format("{0} ({1})", Language, LocaleString);
    }
}
