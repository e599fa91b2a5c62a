/*
 * Reads the game's settings once, when the singleton initializes, by deserializing the XML text
 * asset into a Configuration that replaces the default one. Audio and Gameplay then hand out its
 * two sections; before that they give the defaults, which are empty music lists and zero gameplay
 * values.
 */
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The game's settings, read from Resources/Data/GameConfiguration.
/// </summary>
public class GameConfigurationManager : Singleton<GameConfigurationManager>
{
    /// <summary>
    /// Resources paths of the background music of each place and activity.
    /// </summary>
    public class AudioConfiguration
    {
        /// <summary>
        /// [XmlElement] on an array makes each path a repeated element of the field's name, such as
        /// &lt;Environment&gt;, directly under &lt;Audio&gt;, with no wrapping list element.
        /// </summary>
        [XmlElement] public string[] Environment = new string[0];
        [XmlElement] public string[] Toys = new string[0];
        [XmlElement] public string[] Parcel = new string[0];
        [XmlElement] public string[] Baking = new string[0];
        [XmlElement] public string[] Bath = new string[0];
        [XmlElement] public string[] Bed = new string[0];
        [XmlElement] public string[] Garden = new string[0];
        [XmlElement] public string[] Kite = new string[0];
        [XmlElement] public string[] Snuffy = new string[0];
    }

    /// <summary>
    /// Lengths in minutes: of a day, of the bed lock, and of the time each activity spends.
    /// </summary>
    public class GameplayConfiguration
    {
        /// <summary>
        /// Each field maps to a child element of the same name; one missing from the file stays 0.
        /// </summary>
        public float DayLength;
        public float BedUnlockTimer;
        public float BakingActivityModifier;
        public float BathActivityModifier;
        public float DressingActivityModifier;
        public float GardeningActivityModifier;
        public float KiteActivityModifier;
        public float SnuffyActivityModifier;
    }

    [XmlRoot("GameConfiguration")]
    public class Configuration
    {
        /// <summary>
        /// The serializer builds Configuration through its constructor, so a section absent from
        /// the file stays an empty default rather than null.
        /// </summary>
        public AudioConfiguration Audio = new AudioConfiguration();
        public GameplayConfiguration Gameplay = new GameplayConfiguration();
    }

    private Configuration m_configuration = new Configuration();

    public AudioConfiguration Audio { get { return m_configuration.Audio; } }

    public GameplayConfiguration Gameplay { get { return m_configuration.Gameplay; } }

    protected override void OnInitialize()
    {
        TextAsset file = Resources.Load<TextAsset>("Data/GameConfiguration");
        using (StringReader reader = new StringReader(file.text))
        {
            // The whole object is replaced, so a section fetched through Audio or Gameplay before
            // this call keeps pointing at the old defaults.
            m_configuration = (Configuration)new XmlSerializer(typeof(Configuration)).Deserialize(reader);
        }

        base.OnInitialize();
    }
}
