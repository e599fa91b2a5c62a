/*
 * A consumable bath item. Its colour is stored as a string through the UnlockBubbleBath
 * conversions and written before the base item's data.
 */
using UnityEngine;

public class BubbleBathItem : ConsumableItem
{
    public BubbleBathColor Color;
    
    public BubbleBathItem() : base(ItemType.Bath)
    {
        Consumable = true;
    }

	public override void Serialize(IDataWriter writer)
	{
        writer.WriteProperty("Color", UnlockBubbleBath.ToString(Color));

		base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
        reader.ReadProperty("Color", str => Color = UnlockBubbleBath.FromString(str));

		base.Deserialize(reader);
    }
}
