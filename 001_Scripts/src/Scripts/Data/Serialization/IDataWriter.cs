using System;

/// <summary>
/// A data writer is a class wrapper to provide an interface between data formats.
/// </summary>
public interface IDataWriter
{
    /// <summary>
    /// Write an integer property to the writer with the given key and value.
    /// </summary>
    void WriteProperty(string key, int value);

    /// <summary>
    /// Write a boolean property to the writer with the given key and value.
    /// </summary>
    void WriteProperty(string key, bool value);

    /// <summary>
    /// Write a string property to the writer with the given key and value.
    /// </summary>
    void WriteProperty(string key, string value);

    /// <summary>
    /// Write a single-point floating property to the writer with the given key and value.
    /// </summary>
    void WriteProperty(string key, float value);

    /// <summary>
    /// Write a date and time property to the writer with the given key and value.
    /// </summary>
    void WriteProperty(string key, DateTime value);

    /// <summary>
    /// Write a string property to the writer with the given key and value through callback.
    /// </summary>
    void WriteProperty(string key, Func<string> callback);
}
