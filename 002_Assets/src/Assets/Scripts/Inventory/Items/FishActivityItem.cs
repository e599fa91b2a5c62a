/*
 * A fish item whose fish type is saved through UnlockFishItem's string converters. ToString uses
 * the enum's own name instead of those converters.
 */
using UnityEngine;

public class FishActivityItem : InventoryItem {
	public FishItemType FishItemType;
	public FishActivityItem() : base(ItemType.Fish) { }
	public override string ToString() {
		return FishItemType.ToString();
	}
	public override void Serialize(IDataWriter writer)
	{
		writer.WriteProperty("FishItemType", UnlockFishItem.ToString(FishItemType));

		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		reader.ReadProperty("FishItemType", str => {
			FishItemType = UnlockFishItem.FromString(str);
		});
		
		base.Deserialize(reader);
	}
}
