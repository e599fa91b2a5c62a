/*
 * Writes an inventory list as XML: one Inventory element holds an Item element per saved item.
 * Each Item is tagged with its class name and filled by the item's own Serialize override.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;

public class InventoryItemSerializer
{
	public static void Serialize(List<InventoryItem> items, Stream stream)
	{
        using (var xmlWriter = XmlWriter.Create(stream, XmlExtensions.WriterSettings))
        {
            Serialize(items, new XmlDataWriter(xmlWriter));
        }
    }

    public static void Serialize(List<InventoryItem> items, StringWriter stream)
    {
        using (var xmlWriter = XmlWriter.Create(stream, XmlExtensions.WriterSettings))
        {
            Serialize(items, new XmlDataWriter(xmlWriter));
        }
    }

	private static void Serialize(List<InventoryItem> items, XmlDataWriter writer)
	{
        writer.Instance.WriteElement("Inventory", () =>
        {
            foreach (var item in items)
            {
                // Freemium-locked items are left out of the output, so the next load does not
                // bring them back.
                if (item.FreemiumLocked)
                    continue;

				Serialize(item, writer);
            }
        });
	}
	
	private static void Serialize(InventoryItem item, XmlDataWriter writer)
	{
		writer.Instance.WriteElement("Item", () =>
		{
			// The class name becomes the key that the deserializer's factory uses to rebuild the
			// item.
			writer.Instance.WriteAttributeString("Type", item.GetType().Name);

			item.Serialize(writer);
		});
	}
}
