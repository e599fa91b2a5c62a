/*
 * Checks localisation and font selection through the LocalisationManager and FontManager
 * singletons. The locale is chosen when Initialize runs, so each case sets
 * Application.systemLanguage or the stored PlayerPrefs locale before calling it. Setting
 * CurrentLocale then raises LocaleChanged and updates the font, the text and the stored setting
 * together. Voice-over references resolve to a clip and a speaker.
 */
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoreTests : World
    {
        [Fact]
        public void LocaleComesFromPlayerPrefsElseTheSystemLanguage()
        {
            // With no stored locale, a Japanese system language gives the "ja" locale and its
            // title text.
            Application.systemLanguage = SystemLanguage.Japanese;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("ja", LocalisationManager.Instance.CurrentLocale.LocaleString);
            Assert.Equal("ミッフィーの一日", LocalisationManager.Instance.GetText("INTRO/TITLE"));

            // "ko" is stored while the system language is English, and the expected locale is
            // "ko", so a stored setting takes priority over the system language.
            Relaunch();
            PlayerPrefs.SetString(PlayerPrefKeys.CurrentLocaleSettings, "ko");
            Application.systemLanguage = SystemLanguage.English;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("ko", LocalisationManager.Instance.CurrentLocale.LocaleString);

            Relaunch();
            // Chinese maps to the script-tagged "zh-Hans" and not to a bare "zh".
            Application.systemLanguage = SystemLanguage.Chinese;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("zh-Hans", LocalisationManager.Instance.CurrentLocale.LocaleString);

            Relaunch();
            Application.systemLanguage = SystemLanguage.German;
            LocalisationManager.Instance.Initialize();
            // German expects the English title, so a language with no text of its own falls back
            // to English.
            Assert.Equal("Miffy's Day", LocalisationManager.Instance.GetText("INTRO/TITLE"));
            // An unknown key comes back unchanged as its own text and does not throw.
            Assert.Equal("NO/SUCH_KEY", LocalisationManager.Instance.GetText("NO/SUCH_KEY"));
        }

        [Fact]
        public void ChangingLocaleRaisesLocaleChangedAndFontManagerPicksItsFont()
        {
            LocalisationManager.Instance.Initialize();
            FontManager.Instance.Initialize();
            // This is the font before any locale change; the Korean switch below must replace it.
            Assert.Equal("HELVETICAROUNDEDLTSTD BD", FontManager.Instance.Font.name);
            LocaleSetting raised = null;
            // The handler keeps the LocaleSetting it receives, so the assertions can read which
            // locale was raised.
            LocalisationManager.Instance.LocaleChanged += l => raised = l;

            // Only the CurrentLocale setter is called here, yet the event, the font, the text and
            // the stored PlayerPrefs value all change.
            LocalisationManager.Instance.CurrentLocale = LocalisationManager.FromSystemLanguage(SystemLanguage.Korean);

            Assert.Equal("ko", raised.LocaleString);
            Assert.Equal("DXRoundB", FontManager.Instance.Font.name);
            Assert.Equal("미피의 하루", LocalisationManager.Instance.GetText("INTRO/TITLE"));
            Assert.Equal("ko", PlayerPrefs.GetString(PlayerPrefKeys.CurrentLocaleSettings));
        }

        [Fact]
        public void AVoiceOverReferenceYieldsItsClipAndSpeaker()
        {
            LocalisationManager.Instance.Initialize();
            AudioClip clip = null;
            VoiceOverCharacterSource speaker = VoiceOverCharacterSource.Unknown;

            Assert.True(LocalisationManager.Instance.TryLoadVoiceOverClip(new VoiceOverItemReference { Reference = "VO/MUM_BAKING" }, ref clip, ref speaker));
            Assert.Equal("MUM_BAKING", clip.name);
            Assert.Equal(VoiceOverCharacterSource.Mum, speaker);

            // On a miss the call returns false and leaves the speaker at Mum from the previous
            // hit, so ref arguments are not reset on failure.
            Assert.False(LocalisationManager.Instance.TryLoadVoiceOverClip(new VoiceOverItemReference { Reference = "VO/NONE" }, ref clip, ref speaker));
            Assert.Equal(VoiceOverCharacterSource.Mum, speaker);
        }
    }
}
