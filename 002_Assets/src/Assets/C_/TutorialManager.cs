/*
 * Keeps named on/off tutorial flags in a dictionary, exposes each as a property, and stores them
 * as XML in PlayerPrefs under the key "TutorialFlags". Start subscribes to the TimeController day
 * events, loads the stored flags, then applies the day-start rule to the current day. Any property
 * assignment updates the dictionary, raises ValueSet and marks the flags dirty. Serialize writes
 * only while dirty and is called at day end, on focus loss and on pause. With no stored data,
 * every listed flag gets the default value and the result is written at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; a later instance only logs an error and leaves this reference
    /// pointing at the first one.
    /// </summary>
    public static TutorialManager Instance;

    /// <summary>
    /// Raised on every property assignment with the key and new value, even when the value is
    /// unchanged; flags loaded from XML do not raise it.
    /// </summary>
    public event Action<string, bool> ValueSet;
    /// <summary>
    /// Keyed by the property name strings; a key that is absent reads as false.
    /// </summary>
    private Dictionary<string, bool> flags = new Dictionary<string, bool>(32);

    #region Tutorial Flags
    /// <summary>
    /// Each property reads and writes under its own name string, which is also the XML Key
    /// attribute, so changing a string orphans the value saved under the old one.
    /// </summary>
    public bool GardenUnlocked
    {
        get { return GetValue("GardenUnlocked"); }
        set { SetValue("GardenUnlocked", value); }
    }

    public bool KitchenUnlocked
    {
        get { return GetValue("KitchenUnlocked"); }
        set { SetValue("KitchenUnlocked", value); }
    }

    public bool FrontDoorUnlocked
    {
        get { return GetValue("FrontDoorUnlocked"); }
        set { SetValue("FrontDoorUnlocked", value); }
    }

    public bool LivingRoomUnlocked
    {
        get { return GetValue("LivingRoomUnlocked"); }
        set { SetValue("LivingRoomUnlocked", value); }
    }

    public bool UnclePilotIntroduced
    {
        get { return GetValue("UnclePilotIntroduced"); }
        set { SetValue("UnclePilotIntroduced", value); }
    }

    public bool DayOneBoxOpened
    {
        get { return GetValue("DayOneBoxOpened"); }
        set { SetValue("DayOneBoxOpened", value); }
    }

    public bool DayOneBrushTeethEncouragement
    {
        get { return GetValue("DayOneBrushTeethEncouragement"); }
        set { SetValue("DayOneBrushTeethEncouragement", value); }
    }

    public bool DayOneAcknowledgeBakingIngredient
    {
        get { return GetValue("DayOneAcknowledgeBakingIngredient"); }
        set { SetValue("DayOneAcknowledgeBakingIngredient", value); }
    }

    public bool DayOneCakeComplete
    {
        get { return GetValue("DayOneCakeComplete"); }
        set { SetValue("DayOneCakeComplete", value); }
    }

    public bool DayOneLivingRoomIntroduced
    {
        get { return GetValue("DayOneLivingRoomIntroduced"); }
        set { SetValue("DayOneLivingRoomIntroduced", value); }
    }

    public bool DayOneKitchenLockedIntroduced
    {
        get { return GetValue("DayOneKitchenLockedIntroduced"); }
        set { SetValue("DayOneKitchenLockedIntroduced", value); }
    }

    public bool DayOneKitchenUnlockedIntroduced
    {
        get { return GetValue("DayOneKitchenUnlockedIntroduced"); }
        set { SetValue("DayOneKitchenUnlockedIntroduced", value); }
    }

    public bool DayOnePromptGotoBed
    {
        get { return GetValue("DayOnePromptGotoBed"); }
        set { SetValue("DayOnePromptGotoBed", value); }
    }

    public bool DayOnePromptBathBeforeBed
    {
        get { return GetValue("DayOnePromptBathBeforeBed"); }
        set { SetValue("DayOnePromptBathBeforeBed", value); }
    }

    public bool DayTwoBoxOpened
    {
        get { return GetValue("DayTwoBoxOpened"); }
        set { SetValue("DayTwoBoxOpened", value); }
    }

    public bool DayTwoLivingRoomIntroduced
    {
        get { return GetValue("DayTwoLivingRoomIntroduced"); }
        set { SetValue("DayTwoLivingRoomIntroduced", value); }
    }

    public bool DayTwoOrchardIntroduced
    {
        get { return GetValue("DayTwoOrchardIntroduced"); }
        set { SetValue("DayTwoOrchardIntroduced", value); }
    }

    public bool DayTwoItemDropBasket
    {
        get { return GetValue("DayTwoItemDropBasket"); }
        set { SetValue("DayTwoItemDropBasket", value); }
    }

    public bool DayTwoGardenLocked
    {
        get { return GetValue("DayTwoGardenLocked"); }
        set { SetValue("DayTwoGardenLocked", value); }
    }

    public bool DayTwoSnuffyIntroduced
    {
        get { return GetValue("DayTwoSnuffyIntroduced"); }
        set { SetValue("DayTwoSnuffyIntroduced", value); }
    }

    public bool DayTwoFirstSnuffyPlay
    {
        get { return GetValue("DayTwoFirstSnuffyPlay"); }
        set { SetValue("DayTwoFirstSnuffyPlay", value); }
    }

    public bool DayThreeBoxOpened
    {
        get { return GetValue("DayThreeBoxOpened"); }
        set { SetValue("DayThreeBoxOpened", value); }
    }
    #endregion

    /// <summary>
    /// Read from TimeController on each access; nothing is cached here.
    /// </summary>
    public int CurrentTutorialDay => Singleton<TimeController>.Instance.Day;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogError("One or more TutorialManager created in the scene.");
        }

        // Starts clean so a run that changes nothing does not rewrite PlayerPrefs.
        m_dirty = false;
    }

    private void Start()
    {
        Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
        Singleton<TimeController>.Instance.OnDayEnd += DayEnded;
        // Subscription happens before loading, and the manual DayStarted call below comes after
        // loading, so the rule sees the stored LivingRoomUnlocked. The manual call covers a day
        // that was already under way, which would not raise OnDayStarted again.
        Deserialize();

        DayStarted(Singleton<TimeController>.Instance.Day);
    }

    private void DayStarted(int day)
    {
        // Once true it stays true: on day 1 it is assigned false, and on day 2 it becomes true.
        // The false assignment still raises ValueSet and sets m_dirty.
        if (!LivingRoomUnlocked)
        {
            LivingRoomUnlocked = day > 1;
        }
    }

    private void DayEnded(int day)
    {
        // Day end is one of the points at which changed flags are persisted.
        Serialize();
    }

    private void OnDestroy()
    {
        // Removes the handlers so the TimeController events no longer call into this destroyed
        // component.
        Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
        Singleton<TimeController>.Instance.OnDayEnd -= DayEnded;
    }

    private void SetValue(string key, bool value = true)
    {
        // Modify the flag
        flags[key] = value;

        // Fire the value set event
        ValueSet?.Invoke(key, value);

        // Mark the serialized flags as dirty
        m_dirty = true;
    }

    /// <summary>
    /// TryGetValue leaves value as false when the key is missing, so an unknown or never-set flag
    /// reads false.
    /// </summary>
    private bool GetValue(string key)
    {
        bool value = false;
        flags.TryGetValue(key, out value);
        return value;
    }

    /// <summary>
    /// Constant true, so first-run defaults are all false.
    /// </summary>
    public bool TutorialActive => true;

    private void Deserialize()
    {
        string data = PlayerPrefs.GetString("TutorialFlags");

        // PlayerPrefs.GetString returns an empty string for a missing key, so a first run takes
        // this branch.
        if (string.IsNullOrEmpty(data))
        {
            // Default to "true" if we have an inactive tutorial, otherwise defaults are "false"
            var defaultFlagValue = !TutorialActive;
            GardenUnlocked = defaultFlagValue;
            KitchenUnlocked = defaultFlagValue;
            FrontDoorUnlocked = defaultFlagValue;
            LivingRoomUnlocked = defaultFlagValue;
            DayOneBoxOpened = defaultFlagValue;
            DayOneCakeComplete = defaultFlagValue;
            UnclePilotIntroduced = defaultFlagValue;
            DayOneLivingRoomIntroduced = defaultFlagValue;
            DayOneBrushTeethEncouragement = defaultFlagValue;
            DayOneAcknowledgeBakingIngredient = defaultFlagValue;
            DayOneKitchenLockedIntroduced = defaultFlagValue;
            DayOneKitchenUnlockedIntroduced = defaultFlagValue;
            DayOnePromptGotoBed = defaultFlagValue;
            DayOnePromptBathBeforeBed = defaultFlagValue;
            DayTwoBoxOpened = defaultFlagValue;
            DayTwoLivingRoomIntroduced = defaultFlagValue;
            DayTwoOrchardIntroduced = defaultFlagValue;
            DayTwoGardenLocked = defaultFlagValue;
            DayTwoSnuffyIntroduced = defaultFlagValue;
            DayTwoFirstSnuffyPlay = defaultFlagValue;
            DayTwoItemDropBasket = defaultFlagValue;
            DayThreeBoxOpened = defaultFlagValue;

            // The assignments above set m_dirty, so this write goes through and the next launch
            // reads XML instead.
            Serialize();
        }
        else
        {
            using (StringReader reader = new StringReader(data))
            using (XmlReader xml = XmlReader.Create(reader, XmlExtensions.ReaderSettings))
            {
                // Expects a Tutorial root holding Flag elements; the loop stops at the first
                // element that is not a Flag, and ReadEndElement then expects the closing Tutorial
                // tag.
                xml.ReadStartElement("Tutorial");

                while (xml.IsStartElement("Flag"))
                {
                    var key = xml.GetAttribute("Key");
                    // Only the exact text "True" gives true, matching what Serialize writes. For
                    // example "true" or a missing attribute gives false.
                    var value = xml.GetAttribute("Value") == "True" ? true : false;
                    xml.ReadElement("Flag");

                    // Writes the dictionary directly, so loading neither raises ValueSet nor sets
                    // m_dirty. Keys that match no property are kept and written back on the next
                    // save.
                    flags[key] = value;
                }

                xml.ReadEndElement();
            }
        }
    }

    public void Serialize()
    {
        // Returns without touching PlayerPrefs when no flag was assigned since the last load or
        // save.
        if (!m_dirty) return;

        using (Utf8StringWriter stream = new Utf8StringWriter())
        {
            Debug.Log("TutorialManager::Serialize - Serializing Tutorial Flags");
            using (XmlWriter writer = XmlWriter.Create(stream, XmlExtensions.WriterSettings))
            {
                writer.WriteElement("Tutorial", () =>
                {
                    foreach (var flag in flags)
                    {
                        // One Flag element per dictionary entry, written as Key and Value
                        // attributes with Value "True" or "False".
                        writer.WriteElement("Flag", null, new XmlExtensions.Attribute("Key", flag.Key),
                            new XmlExtensions.Attribute("Value", flag.Value ? "True" : "False"));
                    }
                });
            }

            PlayerPrefs.SetString("TutorialFlags", stream.ToString());
            // PlayerPrefs.Save flushes the new string to storage rather than waiting for shutdown.
            PlayerPrefs.Save();

            // Cleared only after the string has been stored, so a throw earlier in this block
            // leaves the flags dirty.
            m_dirty = false;
        }
    }

    private bool m_dirty;

    /// <summary>
    /// Losing focus persists pending changes in case the application is then closed.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            Serialize();
        }
    }

    /// <summary>
    /// Pausing persists pending changes; resuming does nothing here.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Serialize();
        }
    }
}
