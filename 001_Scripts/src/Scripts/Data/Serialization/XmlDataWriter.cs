using System;
using System.Xml;

/// <summary>
/// Data writer over an XML writer: each property is one child element.
/// </summary>
public class XmlDataWriter : IDataWriter
{
    public XmlDataWriter(XmlWriter writer)
    {
        Instance = writer;
    }

    /// <summary>
    /// The underlying XML writer.
    /// </summary>
    public XmlWriter Instance { get; private set; }

    public void WriteProperty(string key, int value)
    {
        Instance.WriteElement(key, value);
    }

    public void WriteProperty(string key, bool value)
    {
        Instance.WriteElement(key, value);
    }

    public void WriteProperty(string key, string value)
    {
        Instance.WriteElement(key, value ?? string.Empty);
    }

    public void WriteProperty(string key, float value)
    {
        Instance.WriteElement(key, value);
    }

    public void WriteProperty(string key, DateTime value)
    {
        Instance.WriteElement(key, value);
    }

    public void WriteProperty(string key, Func<string> callback)
    {
        Instance.WriteElement(key, callback());
    }
}
