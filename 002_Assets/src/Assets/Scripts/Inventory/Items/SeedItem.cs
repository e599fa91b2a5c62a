/*
 * A seed item whose seed type string is written and read under the SeedType property before the
 * base item's data.
 */
using UnityEngine;

public class SeedItem : InventoryItem
{
	public string SeedType;
	
	public SeedItem() : base(ItemType.Seed) { }

	public override void Serialize(IDataWriter writer)
	{
		writer.WriteProperty("SeedType", SeedType);
		
		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		reader.ReadProperty("SeedType", ref SeedType);
		
		base.Deserialize(reader);
	}
}
