/*
 * Unlocks a toy item type, saved as a ToyItemType property using four fixed names ahead of the
 * base expression's fields.
 */
using System;

public class UnlockToy : UnlockItemExpression
{
    public ToyItemType ToyItemType;

    public UnlockToy()
        : base(ItemType.Toy)
    {
    }

    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("ToyItemType", ToString(ToyItemType));
        base.Serialize(writer);
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("ToyItemType", str => ToyItemType = ToyTypeFromString(str));
        base.Deserialize(reader);
    }

    /// <summary>
    /// There is no fallback: any other name, including null or a case variant such as "kite",
    /// throws NotImplementedException out of Deserialize.
    /// </summary>
    public static ToyItemType ToyTypeFromString(string value)
    {
        switch (value)
        {
            case "Kite":
                return ToyItemType.Kite;
            case "Blocks":
                return ToyItemType.Blocks;
            case "Scooter":
                return ToyItemType.Scooter;
            case "JackInBox":
                return ToyItemType.JackInBox;
            default:
                throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Throws for any enum value outside the four listed, so a new toy type needs a case here and
    /// in ToyTypeFromString before it can be saved.
    /// </summary>
    public static string ToString(ToyItemType type)
    {
        switch (type)
        {
            case ToyItemType.Kite:
                return "Kite";
            case ToyItemType.Blocks:
                return "Blocks";
            case ToyItemType.Scooter:
                return "Scooter";
            case ToyItemType.JackInBox:
                return "JackInBox";
            default:
                throw new NotImplementedException();
        }
    }
}
