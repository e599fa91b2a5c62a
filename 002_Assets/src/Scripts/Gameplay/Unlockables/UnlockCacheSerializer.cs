/*
 * Writes the queued unlock list as XML into a UTF-8 string writer, in the Cache / Expression
 * layout UnlockCacheDeserializer reads back.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

public class UnlockCacheSerializer : MonoBehaviour
{
    public static void Serialize(List<UnlockItemExpression> expressions, Utf8StringWriter stream)
    {
        using (var xmlWriter = XmlWriter.Create(stream, XmlExtensions.WriterSettings))
        {
            Serialize(expressions, new XmlDataWriter(xmlWriter));
        }
    }

    static void Serialize(List<UnlockItemExpression> expressions, XmlDataWriter writer)
    {
        writer.Instance.WriteElement("Cache", () =>
        {
            foreach (var expr in expressions)
            {
                writer.Instance.WriteElement("Expression", () =>
                {
                    // The Type attribute is the runtime class name, the key ExpressionFactory
                    // uses, so only registered classes can be read back; it is written before the
                    // expression's own content.
                    writer.Instance.WriteAttributeString("Type", expr.GetType().Name);
                    expr.Serialize(writer);
                });
            }
        });
    }
}
