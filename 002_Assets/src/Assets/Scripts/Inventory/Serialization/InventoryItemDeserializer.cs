/*
 * Rebuilds an inventory list from XML. A registry maps each item's Type attribute to a
 * constructor. Each Item element is then created, filled by that item's own Deserialize, and added
 * to the list. Stream and string inputs both funnel into one XmlDataReader path. An unregistered
 * type is logged and skipped, and the shared NullItem takes its place, so the list keeps one entry
 * per Item element.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;

public class InventoryItemDeserializer
{
	/// <summary>
	/// Keys are class names, matching the Type attribute that the serializer writes from
	/// GetType().Name. An item class missing here cannot be loaded.
	/// </summary>
	public static Dictionary<string, Func<InventoryItem>> InventoryItemFactory;

    static InventoryItemDeserializer() 
	{
		InventoryItemFactory = new Dictionary<string, Func<InventoryItem>>();

        InventoryItemFactory.Add(typeof(ToyItem).Name, 		    () => new ToyItem());
        InventoryItemFactory.Add(typeof(SeedItem).Name, 	    () => new SeedItem());
		InventoryItemFactory.Add(typeof(EdibleItem).Name, 	    () => new EdibleItem());
        InventoryItemFactory.Add(typeof(BathToyItem).Name, 	    () => new BathToyItem());
		InventoryItemFactory.Add(typeof(ClothingItem).Name,     () => new ClothingItem());
		InventoryItemFactory.Add(typeof(SnuffyToyItem).Name,    () => new SnuffyToyItem());
		InventoryItemFactory.Add(typeof(BubbleBathItem).Name,   () => new BubbleBathItem());
		InventoryItemFactory.Add(typeof(FishActivityItem).Name,   () => new FishActivityItem());
	}

	public static List<InventoryItem> Deserialize(Stream stream)
	{
		using (var xmlReader = XmlReader.Create(stream, XmlExtensions.ReaderSettings))
		{
			return Deserialize(new XmlDataReader(xmlReader));
		}
	}
	
	public static List<InventoryItem> Deserialize(StringReader stream)
	{
		using (var xmlReader = XmlReader.Create(stream, XmlExtensions.ReaderSettings))
		{
			return Deserialize(new XmlDataReader(xmlReader));
		}
	}

	private static List<InventoryItem> Deserialize(XmlDataReader reader)
	{
		var items = new List<InventoryItem>();
		
		// A missing or self-closing Inventory element yields an empty list, and Skip moves the
		// reader past it.
		if(reader.Instance.IsStartElement("Inventory") && !reader.Instance.IsEmptyElement) {
			reader.Instance.ReadStartElement("Inventory");

			// Each ReadItem call must consume its whole Item element, otherwise this loop would
			// see the same element again.
			while(reader.Instance.IsStartElement("Item")) {
				items.Add(ReadItem(reader));
			}

			reader.Instance.ReadEndElement();
		} else {
			reader.Instance.Skip();
		}

		return items;
	}
	
	private static InventoryItem ReadItem(XmlDataReader reader)
	{	
		var type = reader.Instance.GetAttribute("Type");
		
		Func<InventoryItem> func = null;
		
		// An unknown type is skipped as a whole element so that the remaining items still load.
		if(!InventoryItemFactory.TryGetValue(type, out func))
		{
			Debug.LogError("InventoryItemDeserializer::ReadItem - An item of type '" + type + "' was encountered but not registered in the InventoryItemFactory");
            reader.Instance.Skip();
			return NullItem.Instance;
		}
		
		var item = func();

        // A self-closing Item has no properties to read, so the new item keeps its constructor
        // defaults.
        if (!reader.Instance.IsEmptyElement)
        {
            reader.Instance.ReadStartElement("Item");
            reader.ReadProperties(type);
            item.Deserialize(reader);
            reader.Instance.ReadEndElement();
        }
        else
        {
            reader.Instance.Skip();
        }

		return item;
	}
}
