/*
 * Writes unlock scripts to an XML file at a given path, in the UnlockScripts / Item / Expression
 * layout that UnlockScriptDeserializer reads.
 */
using System.Collections.Generic;
using System.Xml;

public class UnlockScriptSerializer
{
    public static void Serialize(List<UnlockScript> scripts, string path)
    {
        // XmlWriter.Create with a path creates or overwrites that file, and the using block
        // flushes and closes it.
        using (var xmlWriter = XmlWriter.Create(path, XmlExtensions.WriterSettings))
        {
            Serialize(scripts, new XmlDataWriter(xmlWriter));
        }
    }

    static void Serialize(List<UnlockScript> scripts, XmlDataWriter writer)
    {
        writer.Instance.WriteElement("UnlockScripts", () =>
        {
            foreach (var item in scripts)
            {
                Serialize(item, writer);
            }
        });
    }

    static void Serialize(UnlockScript item, XmlDataWriter writer)
    {
        writer.Instance.WriteElement("Item", () =>
        {
            // Keep Name, EvaluationTrigger and Expressions in this order, because ReadItem expects
            // them in that sequence.
            writer.Instance.WriteElement("Name", item.Name);
            writer.Instance.WriteElement("EvaluationTrigger", item.EvaluationTrigger);
            writer.Instance.WriteElement("Expressions", () =>
            {
                foreach (var expr in item.Expressions)
                {
                    writer.Instance.WriteElement("Expression", () =>
                    {
                        // The runtime class name must match an ExpressionFactory key for the
                        // expression to be read back.
                        writer.Instance.WriteAttributeString("Type", expr.GetType().Name);
                        expr.Serialize(writer);
                    });
                }
            });
        });
    }
}
