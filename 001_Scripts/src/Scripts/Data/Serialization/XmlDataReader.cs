using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

/// <summary>
/// Data reader over an XML reader: the properties of an element are its child elements, read by key in any order.
/// </summary>
public class XmlDataReader : IDataReader
{
    private readonly Dictionary<string, string> m_properties = new Dictionary<string, string>();

    public XmlDataReader(XmlReader reader)
    {
        Instance = reader;
    }

    /// <summary>
    /// The underlying XML reader.
    /// </summary>
    public XmlReader Instance { get; private set; }

    /// <summary>
    /// Read every child element up to the end tag of the current element as key and text.
    /// </summary>
    public void ReadProperties(string type)
    {
        m_properties.Clear();
        while (Instance.IsStartElement())
        {
            string key = Instance.Name;
            m_properties[key] = Instance.ReadElementContentAsString();
        }
    }

    public string ReadProperty(string key)
    {
        string value;
        return m_properties.TryGetValue(key, out value) ? value : null;
    }

    public bool ReadProperty(string key, ref bool result)
    {
        bool value;
        if (!bool.TryParse(ReadProperty(key), out value))
            return false;
        result = value;
        return true;
    }

    public bool ReadProperty(string key, ref float result)
    {
        float value;
        if (!float.TryParse(ReadProperty(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            return false;
        result = value;
        return true;
    }

    public bool ReadProperty(string key, ref int result)
    {
        int value;
        if (!int.TryParse(ReadProperty(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
            return false;
        result = value;
        return true;
    }

    public bool ReadProperty(string key, ref DateTime result)
    {
        DateTime value;
        if (!DateTime.TryParseExact(ReadProperty(key), "yyyy'/'MM'/'dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
            return false;
        result = value;
        return true;
    }

    public bool ReadProperty(string key, ref string result)
    {
        string value = ReadProperty(key);
        if (value == null)
            return false;
        result = value;
        return true;
    }

    public void ReadProperty(string key, Action<string> callback)
    {
        string value = ReadProperty(key);
        if (value != null)
            callback(value);
    }
}
