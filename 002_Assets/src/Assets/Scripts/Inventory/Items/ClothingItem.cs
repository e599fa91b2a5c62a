/*
 * A clothing item that pairs a resource name with the body slot it occupies. Static helpers
 * convert the slot to and from fixed strings for storage, and these strings are also used in the
 * XML.
 */
using UnityEngine;

public class ClothingItem : InventoryItem
{
	public string Resource;
    public ClothingItemSlotType SlotType;
    
    public ClothingItem() : base(ItemType.Clothing) { }

	public override void Serialize(IDataWriter writer)
	{
		writer.WriteProperty("Resource", Resource);
        // The argument is a slot type, so this picks the static overload below, not the instance
        // ToString override.
        writer.WriteProperty("SlotType", ToString(SlotType));

        base.Serialize(writer);
	}

	public override void Deserialize(IDataReader reader)
	{
		reader.ReadProperty("Resource", ref Resource);
        reader.ReadProperty("SlotType", str => SlotType = FromString(str));

        base.Deserialize(reader);
	}

	public override string ToString()
	{
        // The slot enum is formatted with its own name here, not through the static converter, so
        // the two texts can differ.
        return string.Format("({0}) {1}", SlotType, Resource);
	}

    /// <summary>
    /// Any slot value without a case of its own falls through to the default and is written as
    /// Torso.
    /// </summary>
    public static string ToString(ClothingItemSlotType type) {
        switch(type) {
            case ClothingItemSlotType.Back:
                return "Back";
            case ClothingItemSlotType.Hair:
                return "Hair";
            case ClothingItemSlotType.Head:
                return "Head";
            case ClothingItemSlotType.Helmet:
                return "Helmet";
            default:
            case ClothingItemSlotType.Torso:
                return "Torso";
        }
    }

    /// <summary>
    /// Matching is case-sensitive. An unknown, empty or null string maps to Torso, so "back" loads
    /// as Torso.
    /// </summary>
    public static ClothingItemSlotType FromString(string type) {
        switch(type) {
            case "Back":
                return ClothingItemSlotType.Back;
            case "Head":
                return ClothingItemSlotType.Head;
            case "Hair":
                return ClothingItemSlotType.Hair;
            case "Helmet":
                return ClothingItemSlotType.Helmet;
            default:
                return ClothingItemSlotType.Torso;
        }
    }
}
