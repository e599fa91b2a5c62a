/*
 * A toy item whose toy type is converted by UnlockToy both for storage and for display text.
 */
using UnityEngine;

public class ToyItem : InventoryItem
{
	public ToyItemType ToyItemType;
	
	public ToyItem() : base(ItemType.Toy) { }
	
	public override void Serialize(IDataWriter writer)
	{
		writer.WriteProperty("ToyItemType", UnlockToy.ToString(ToyItemType));
		
		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		// Reads the stored value directly and converts it, instead of passing a callback like the
		// other item types do.
		ToyItemType = UnlockToy.ToyTypeFromString(reader.ReadProperty("ToyItemType"));

		base.Deserialize(reader);
    }
	
	
	public override string ToString()
	{
		return UnlockToy.ToString(ToyItemType);
	}
}
