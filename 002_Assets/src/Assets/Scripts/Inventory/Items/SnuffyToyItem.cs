/*
 * A snuffy toy item. Its consumable flag follows its type, and its type and material are saved as
 * strings.
 */
using UnityEngine;

public class SnuffyToyItem : InventoryItem
{
    public string SnuffyToyMaterial;

    private SnuffyToyType m_snuffyToyType;
    public SnuffyToyType SnuffyToyType {
        get { 
            return m_snuffyToyType;
        }
        // Setting the type also sets Consumable: Treat makes the item consumable and every other
        // type clears the flag. Because Deserialize assigns through this setter, the flag is
        // restored on load.
        set {
            switch(value) {
                default:
                    Consumable = false;
                    break;
                case SnuffyToyType.Treat:
                    Consumable = true;
                    break;
            }
            m_snuffyToyType = value;
        }
    }

    public SnuffyToyItem() : base(ItemType.SnuffyToy) { }

    public override void Serialize(IDataWriter writer)
	{
        writer.WriteProperty("SnuffyToyType", UnlockSnuffyToy.ToString(SnuffyToyType));
        // A material of NONE is written as an empty string, so a reload yields an empty material
        // rather than NONE.
        writer.WriteProperty("SnuffyToyMaterial", SnuffyToyMaterial == "NONE" ? string.Empty : SnuffyToyMaterial);

        base.Serialize(writer);
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("SnuffyToyType", str => SnuffyToyType = UnlockSnuffyToy.TypeFromString(str));
        reader.ReadProperty("SnuffyToyMaterial", ref SnuffyToyMaterial);

        base.Deserialize(reader);
    }
}
