using System;

/// <summary>
/// A data reader is a class wrapper to provide an interface between data formats.
/// </summary>
public interface IDataReader
{
    /// <summary>
    /// Read a property with the given key.
    /// </summary>
    string ReadProperty(string key);

    /// <summary>
    /// Read a boolean property with the given key.
    /// </summary>
    bool ReadProperty(string key, ref bool result);

    /// <summary>
    /// Read a single-point floating value with the given key.
    /// </summary>
    bool ReadProperty(string key, ref float result);

    /// <summary>
    /// Read an integer property with the given key.
    /// </summary>
    bool ReadProperty(string key, ref int result);

    /// <summary>
    /// Read a date and time property with the given key.
    /// </summary>
    bool ReadProperty(string key, ref DateTime result);

    /// <summary>
    /// Read a string property with the given key.
    /// </summary>
    bool ReadProperty(string key, ref string result);

    /// <summary>
    /// Read a string property with the given key through a callback.
    /// </summary>
    void ReadProperty(string key, Action<string> callback);
}
