/*
 * An edible item keyed by name. The name is stored under the Name property ahead of the base data
 * and is displayed with an EdibleItem prefix.
 */
using UnityEngine;

public class EdibleItem : InventoryItem
{
	public string Name;

	public EdibleItem() : base(ItemType.Edible) { }

	public override void Serialize(IDataWriter writer)
	{
		writer.WriteProperty("Name", Name);

		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		reader.ReadProperty("Name", ref Name);
		
		base.Deserialize(reader);
	}

	public override string ToString()
	{
		return string.Format("(EdibleItem) {0}", Name);
	}
}
