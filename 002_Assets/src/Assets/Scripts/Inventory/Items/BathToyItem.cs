/*
 * A non-consumable bath item identified by a prefab name. It writes and reads that name under the
 * Prefab property before the base item's data.
 */
using UnityEngine;

public class BathToyItem : InventoryItem
{
	public string Prefab;

	public BathToyItem() : base(ItemType.Bath)
	{
		Consumable = false;
	}

	public override void Serialize(IDataWriter writer) 
	{
		writer.WriteProperty("Prefab", Prefab);

		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		reader.ReadProperty("Prefab", ref Prefab);
		
		base.Deserialize(reader);
	}

	public override string ToString()
	{
		return string.Format("(BathToy) {0}", Prefab);
	}
}
