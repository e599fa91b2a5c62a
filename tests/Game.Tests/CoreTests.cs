using System.IO;
using System.Xml;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class CoreTests : World
    {
        [Fact]
        public void LocaleComesFromPlayerPrefsElseTheSystemLanguage()
        {
            Application.systemLanguage = SystemLanguage.Japanese;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("ja", LocalisationManager.Instance.CurrentLocale.LocaleString);
            Assert.Equal("ミッフィーの一日", LocalisationManager.Instance.GetText("INTRO/TITLE"));

            Relaunch();
            PlayerPrefs.SetString(PlayerPrefKeys.CurrentLocaleSettings, "ko");
            Application.systemLanguage = SystemLanguage.English;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("ko", LocalisationManager.Instance.CurrentLocale.LocaleString);

            Relaunch();
            Application.systemLanguage = SystemLanguage.Chinese;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("zh-Hans", LocalisationManager.Instance.CurrentLocale.LocaleString);

            Relaunch();
            Application.systemLanguage = SystemLanguage.German;
            LocalisationManager.Instance.Initialize();
            Assert.Equal("Miffy's Day", LocalisationManager.Instance.GetText("INTRO/TITLE"));
            Assert.Equal("NO/SUCH_KEY", LocalisationManager.Instance.GetText("NO/SUCH_KEY"));
        }

        [Fact]
        public void ChangingLocaleRaisesLocaleChangedAndFontManagerPicksItsFont()
        {
            LocalisationManager.Instance.Initialize();
            FontManager.Instance.Initialize();
            Assert.Equal("HELVETICAROUNDEDLTSTD BD", FontManager.Instance.Font.name);
            LocaleSetting raised = null;
            LocalisationManager.Instance.LocaleChanged += l => raised = l;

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

            Assert.False(LocalisationManager.Instance.TryLoadVoiceOverClip(new VoiceOverItemReference { Reference = "VO/NONE" }, ref clip, ref speaker));
            Assert.Equal(VoiceOverCharacterSource.Mum, speaker);
        }

        static XmlDataReader Reader(string xml)
        {
            var reader = new XmlDataReader(XmlReader.Create(new StringReader(xml), XmlExtensions.ReaderSettings));
            reader.Instance.ReadStartElement("Item");
            reader.ReadProperties("Item");
            return reader;
        }

        static string Write(InventoryItem item)
        {
            var text = new StringWriter();
            using (XmlWriter xml = XmlWriter.Create(text, XmlExtensions.WriterSettings))
            {
                xml.WriteElement("Item", () => item.Serialize(new XmlDataWriter(xml)));
            }
            return text.ToString();
        }

        [Fact]
        public void ItemsWriteAndReadBackTheirProperties()
        {
            var clothing = new ClothingItem();
            clothing.Deserialize(Reader(Write(new ClothingItem { Resource = "Items/Clothing/Hat", SlotType = ClothingItemSlotType.Helmet })));
            Assert.Equal("Items/Clothing/Hat", clothing.Resource);
            Assert.Equal(ClothingItemSlotType.Helmet, clothing.SlotType);

            var edible = new EdibleItem();
            edible.Deserialize(Reader(Write(new EdibleItem { Name = "Pear" })));
            Assert.Equal("Pear", edible.Name);

            var seed = new SeedItem();
            seed.Deserialize(Reader(Write(new SeedItem { SeedType = "Tomato" })));
            Assert.Equal("Tomato", seed.SeedType);

            var toy = new BathToyItem();
            toy.Deserialize(Reader(Write(new BathToyItem { Prefab = "Items/BathToys/Boat" })));
            Assert.Equal("Items/BathToys/Boat", toy.Prefab);
        }

        [Fact]
        public void PropertiesReadInAnyOrderAndAMissingKeyKeepsTheDefault()
        {
            var clothing = new ClothingItem { Resource = "Default" };
            clothing.Deserialize(Reader("<Item><SlotType>Back</SlotType><Other>1</Other></Item>"));
            Assert.Equal(ClothingItemSlotType.Back, clothing.SlotType);
            Assert.Equal("Default", clothing.Resource);

            var reader = Reader("<Item><Count>7</Count><On>true</On><Scale>0.5</Scale><Day>2024/12/24</Day></Item>");
            int count = 1, missing = 3;
            bool on = false;
            float scale = 1f;
            System.DateTime day = default(System.DateTime);
            Assert.True(reader.ReadProperty("Count", ref count) && reader.ReadProperty("On", ref on) && reader.ReadProperty("Scale", ref scale) && reader.ReadProperty("Day", ref day));
            Assert.Equal((7, true, 0.5f, new System.DateTime(2024, 12, 24)), (count, on, scale, day));
            Assert.False(reader.ReadProperty("Missing", ref missing));
            Assert.Equal(3, missing);
            Assert.Null(reader.ReadProperty("Missing"));
            reader.ReadProperty("Missing", (string s) => missing = 0);
            Assert.Equal(3, missing);
        }

        [Fact]
        public void GameConfigurationIsReadFromItsFile()
        {
            GameConfigurationManager.Instance.Initialize();
            GameConfigurationManager.GameplayConfiguration gameplay = GameConfigurationManager.Instance.Gameplay;
            Assert.Equal(12f, gameplay.DayLength);
            Assert.Equal(5f, gameplay.BedUnlockTimer);
            Assert.Equal(2f, gameplay.SnuffyActivityModifier);
            Assert.Equal(new[] { "Audio/Music/Environment_01", "Audio/Music/Environment_02" }, GameConfigurationManager.Instance.Audio.Environment);
            Assert.Equal("Audio/Music/Kite", GameConfigurationManager.Instance.Audio.Kite[0]);
        }
    }
}
