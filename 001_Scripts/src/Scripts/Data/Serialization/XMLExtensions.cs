/*
 * Adds XmlWriter and XmlReader extension methods that write and read one simple element at a time,
 * plus shared writer and reader settings. Writers emit the value as element text, with enums
 * written by member name and dates as year/month/day. Readers mirror them, each first checking for
 * an empty element, then skipping it and returning a default. Readers expect to sit on the named
 * element and leave the reader past its end tag, so sequential calls consume sibling elements in
 * order.
 */
using System;
using System.Globalization;
using System.Xml;

/// <summary>
/// XML manipulation helpers
/// </summary>
public static class XmlExtensions
{
    /// <summary>
    /// Indents nested elements and forces "\n" line breaks instead of the platform default, so
    /// files written on different systems match.
    /// </summary>
    public readonly static XmlWriterSettings WriterSettings = new XmlWriterSettings()
    {
        Indent = true,
        NewLineChars = "\n"
    };

    /// <summary>
    /// Comments and whitespace-only nodes are dropped while reading, so hand-edited or indented
    /// files read the same as compact ones.
    /// </summary>
    public readonly static XmlReaderSettings ReaderSettings = new XmlReaderSettings()
    {
        IgnoreComments = true,
        IgnoreWhitespace = true
    };

    /// <summary>
    /// Write an element to the XML writer, with the given string attributes.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, Action callback = null, params Attribute[] attributes)
    {
        // Attributes are written before the callback because XmlWriter accepts attributes only
        // while the start tag is still open. Once the callback writes child content, a later
        // attribute would throw.
        writer.WriteStartElement(name);
        foreach(Attribute attribute in attributes)
        {
            writer.WriteAttributeString(attribute.Key, attribute.Value);
        }

        if(callback != null)
        {
            callback();
        }
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and string value.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, string value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and boolean value.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, bool value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and integer value.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, int value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and float value.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, float value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value);
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and evaluation trigger.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, EvaluationTrigger value)
    {
        writer.WriteStartElement(name);
        // Stored as the member name text, which ReadEvaluationTrigger matches by string.
        writer.WriteValue(value.ToString());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and expression operator.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, ExpressionOp value)
    {
        writer.WriteStartElement(name);
        writer.WriteValue(value.ToString());
        writer.WriteEndElement();
    }

    /// <summary>
    /// Write an element with the given name and date.
    /// </summary>
    public static void WriteElement(this XmlWriter writer, string name, DateTime value)
    {
        writer.WriteStartElement(name);
        // Literal slashes and invariant culture give a fixed layout of four-digit year, two-digit
        // month and two-digit day whatever the device locale. The time of day is dropped.
        writer.WriteValue(value.ToString("yyyy'/'MM'/'dd", CultureInfo.InvariantCulture));
        writer.WriteEndElement();
    }

    public static int ReadInt32(this XmlReader reader, string name)
    {
        int value = 0;
        // A self-closing element has no end tag, so ReadStartElement and ReadEndElement cannot be
        // used on it; Skip moves past it and the default 0 is returned. Text that is not an
        // integer also leaves 0, because TryParse fails quietly.
        if(!reader.IsEmptyElement)
        {
            reader.ReadStartElement(name);
            int.TryParse(reader.ReadString(), out value);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }

		return value;
    }

    /// <summary>
    /// Read a single-precision floating point value.
    /// </summary>
    /// <param name="reader">the XML reader</param>
    /// <param name="name">the name of the value</param>
    public static float ReadSingle(this XmlReader reader, string name)
    {
        float value = 0.0f;
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement(name);
            // Invariant culture means "1.5" parses the same on a device whose locale uses a comma
            // as decimal separator.
            float.TryParse(reader.ReadString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }

        return value;
    }

    public static string ReadElement(this XmlReader reader, string name)
    {
        // An empty element yields string.Empty rather than null.
        string value = string.Empty;
        if(!reader.IsEmptyElement)
        {
            reader.ReadStartElement(name);
            value = reader.ReadString();
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }
  
        return value;
    }

    public static bool ReadBoolean(this XmlReader reader, string name)
    {
        bool value = false;
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement(name);
            // bool.TryParse ignores case, so "true" and "True" both read as true. Anything else,
            // such as "1", reads as false.
            bool.TryParse(reader.ReadString(), out value);
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }

        return value;
    }

    public static EvaluationTrigger ReadEvaluationTrigger(this XmlReader reader, string name)
    {
        if(!reader.IsEmptyElement)
        {
            // ReadElement consumes the whole element, and only "StartDay" and "None" are matched.
            // Any other text, empty included, yields EndDay, the same value an empty element gets.
            switch(reader.ReadElement(name))
            {
                case "StartDay": return EvaluationTrigger.StartDay;
                case "None": return EvaluationTrigger.None;
                case "EndDay":
                default: return EvaluationTrigger.EndDay;         
            }
        }
        else
        {
            reader.Skip();
            return EvaluationTrigger.EndDay;
        }
    }

    public static ExpressionOp ReadExpressionOperator(this XmlReader reader, string name)
    {
        if (!reader.IsEmptyElement)
        {
            // Same pattern: any text other than "Greater" or "Less" yields Equals.
            switch (reader.ReadElement(name))
            {
                case "Greater": return ExpressionOp.Greater;
                case "Less": return ExpressionOp.Less;
                case "Equals":
                default: return ExpressionOp.Equals;
            }
        }
        else
        {
            reader.Skip();
            return ExpressionOp.Equals;
        }
    }

    public static DateTime ReadDate(this XmlReader reader, string name)
    {
        DateTime value = new DateTime();
        if (!reader.IsEmptyElement)
        {
            reader.ReadStartElement(name);
            string[] parsed = reader.ReadString().Split('/');
            // Unlike the other readers, this one parses strictly. Fewer than three '/'-separated
            // parts throws IndexOutOfRangeException, and non-numeric parts throw FormatException.
            // An out-of-range month or day throws from the DateTime constructor. An empty element
            // returns default(DateTime).
            value = new DateTime(int.Parse(parsed[0]), int.Parse(parsed[1]), int.Parse(parsed[2]));
            reader.ReadEndElement();
        }
        else
        {
            reader.Skip();
        }

        return value;
    }

    /// <summary>
    /// Inside XmlExtensions this nested type hides System.Attribute, so the Attribute in
    /// WriteElement's params refers to this key/value pair.
    /// </summary>
    public class Attribute
    {
        #region Properties

        public readonly string Key;
        public readonly string Value;

        #endregion

        #region Constructors

        public Attribute(string key, string value)
        {
            Key = key;
            Value = value;
        }

        #endregion
    }
}
