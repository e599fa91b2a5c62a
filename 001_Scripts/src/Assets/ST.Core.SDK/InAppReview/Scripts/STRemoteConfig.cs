using System.Collections.Generic;
using System.Xml;
using PriveTec.Core;
using UnityEngine;

/// <summary>
/// The remote config vars, read from the local remoteconfig.xml in Resources.
/// </summary>
public class STRemoteConfig
{
    const string _sConfigPath = "remoteconfig";

    public static STRemoteConfig instance { get { return ServiceContainer.GetService<STRemoteConfig>(); } }

    /// <summary>
    /// True once the config has been read.
    /// </summary>
    public bool isReady { get; private set; }

    /// <summary>
    /// The config vars by key.
    /// </summary>
    public Dictionary<string, string> configVars { get; private set; }

    public STRemoteConfig()
    {
        configVars = new Dictionary<string, string>();

        TextAsset config = Resources.Load<TextAsset>(_sConfigPath);
        if (config == null)
        {
            Debug.LogWarning("STRemoteConfig: no remoteconfig.xml in Resources.");
        }
        else
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(config.text);
            foreach (XmlElement element in document.DocumentElement.GetElementsByTagName("Var"))
            {
                configVars[element.GetAttribute("Key")] = element.InnerText;
            }
        }

        isReady = true;
    }
}
