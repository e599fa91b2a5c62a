/*
 * Loads localised notification texts and hands them out in rotation. ReadKeys parses
 * Data/LocalNotificationKeys, an XML list of Item elements under Items, and stores the localised
 * text for each Key attribute. It runs on initialise and again on every locale change, clearing
 * the old list first. GetNotificationString returns the entry at an index kept in PlayerPrefs and
 * advances that index, wrapping at the list length.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System;

public class NotificationManager : Singleton<NotificationManager>
{
    protected override void OnInitialize()
    {
        ReadKeys();
        Singleton<LocalisationManager>.Instance.LocaleChanged += delegate(LocaleSetting locale)
            {
                ReadKeys();
            };
        base.OnInitialize();
    }

    List<string> notificationKeys = new List<string>();

    public const string NotificationStringIndexKey = "NotificationStringIndex";

    void ReadKeys()
    {
        notificationKeys.Clear();

        TextAsset notificationKeysFile = Resources.Load<TextAsset>("Data/LocalNotificationKeys");
        using (MemoryStream memStream = new MemoryStream(notificationKeysFile.bytes))
        {
            using (XmlReader xmlReader = XmlReader.Create(memStream, XmlExtensions.ReaderSettings))
            {
                if (xmlReader.IsStartElement("Items"))
                {
                    // An empty Items element leaves the list empty, and GetNotificationString then
                    // returns its error text.
                    if (!xmlReader.IsEmptyElement)
                    {
                        xmlReader.ReadStartElement("Items");
                        while (xmlReader.IsStartElement("Item"))
                        {
                            string key = xmlReader.GetAttribute("Key");
                            notificationKeys.Add(Singleton<LocalisationManager>.Instance.GetText(key));
                            // Skip moves past the whole Item element, including any children, to
                            // its next sibling.
                            xmlReader.Skip();
                        }
                        xmlReader.ReadEndElement();
                    }
                }
            }
        }
    }

    string GetNotificationString()
    {

        if(notificationKeys.Count == 0) {
            return "(ERROR) No Index Keys";
        }

        int index = PlayerPrefs.GetInt(NotificationStringIndexKey, 0);
        // For example, with 3 texts and a stored index of 2, this returns the third text and
        // stores 0 for the next call.
        PlayerPrefs.SetInt(NotificationStringIndexKey, (index+1)%notificationKeys.Count);
        string result = notificationKeys[index];

        Debug.LogFormat("NotificationManager::GetNotificationString - '{0}'", result);

        return result;

    }

    void OnApplicationPause(bool pause)
    {
        Debug.Log("NotificationManager::OnApplicationPause");
    }
}
