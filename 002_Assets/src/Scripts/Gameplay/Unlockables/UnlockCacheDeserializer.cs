/*
 * Rebuilds the queued unlock list from cache XML: a Cache root holding Expression elements, each
 * naming its concrete class in a Type attribute. Instances are created through the factory shared
 * with UnlockScriptDeserializer and then read their own properties; types not in the factory are
 * logged and dropped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using UnityEngine;

public class UnlockCacheDeserializer
{
    public static List<UnlockItemExpression> Deserialize(StringReader stream)
    {
        using (var xmlReader = XmlReader.Create(stream, XmlExtensions.ReaderSettings))
        {
            return Deserialize(new XmlDataReader(xmlReader));
        }
    }

    static List<UnlockItemExpression> Deserialize(XmlDataReader reader)
    {
        var expressions = new List<UnlockItemExpression>();

        // A missing or self-closing Cache root yields an empty list without reading any further.
        if (reader.Instance.IsStartElement("Cache") == false || reader.Instance.IsEmptyElement)
        {
            return expressions;
        }

        reader.Instance.ReadStartElement("Cache");

        // Every pass must move the reader past one Expression element or the loop would never end;
        // ReadExpression does this on all of its paths.
        while (reader.Instance.IsStartElement("Expression"))
        {
            var expr = ReadExpression(reader);

            if (expr != null)
            {
                expressions.Add(expr);
            }
        }

        reader.Instance.ReadEndElement();

        return expressions;
    }

    /// <summary>
    /// Reads the 'Expression' XML element.
    /// </summary>
    /// <param name="reader">Reader object.</param>
    static UnlockItemExpression ReadExpression(XmlDataReader reader)
    {
        var exprType = reader.Instance.GetAttribute("Type");
        Func<ScriptExpression> func = null;

        if (!UnlockScriptDeserializer.ExpressionFactory.TryGetValue(exprType, out func))
        {
            Debug.LogError(string.Format("UnlockCacheDeserializer::ReadExpression - " +
					"An expression of type '{0}' was encountered but not registered in the ExpressionFactory.", exprType));
            reader.Instance.Skip();
            return null;
        }
        // A registered type that is not an UnlockItemExpression casts to null here; if its element
        // is self-closing, null is returned and the caller drops it.
        var expr = func() as UnlockItemExpression;

        if (!reader.Instance.IsEmptyElement)
        {
            // read 'Expression' element
            reader.Instance.ReadStartElement("Expression");
            // read properties:
            reader.ReadProperties(exprType);
            // read expressions:
            expr.Deserialize(reader);

            reader.Instance.ReadEndElement();
        }
        else
        {
            // Skip steps past a self-closing element so the caller's loop advances; the expression
            // keeps its constructor defaults.
            reader.Instance.Skip();
        }

        return expr;
    }
}
