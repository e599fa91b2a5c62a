/// <summary>
/// Unlocks a snuffy toy of a given type and material, answers early for treats already owned or
/// already queued, and converts the type to and from fixed names for serialization.
/// </summary>
public class UnlockSnuffyToy : UnlockItemExpression
{
    public SnuffyToyType SnuffyToyType;
    public string SnuffyToyMaterial;

    public UnlockSnuffyToy()
        : base(ItemType.SnuffyToy)
    {
    }

    public override bool Evaluate(UnlockManager manager)
    {
        // For Treat, returns true without the base evaluation when the inventory already holds a
        // treat item or the unlock cache already has a queued treat unlock; every other type goes
        // straight to the base evaluation.
        switch (SnuffyToyType)
        {
            case global::SnuffyToyType.Treat:
                if (Singleton<InventoryManager>.Instance.First<SnuffyToyItem>(item => item.SnuffyToyType == SnuffyToyType.Treat) != null)
                {
                    return true;
                }
                if (manager.First<UnlockSnuffyToy>(item => item.SnuffyToyType == SnuffyToyType.Treat) != null)
                {
                    return true;
                }
                break;

            default:
                break;
        }

        return base.Evaluate(manager);
    }

    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("SnuffyToyType", ToString(SnuffyToyType));
        // The value "NONE" is written as an empty string instead.
        writer.WriteProperty("SnuffyToyMaterial", SnuffyToyMaterial == "NONE" ? string.Empty : SnuffyToyMaterial);
        base.Serialize(writer);
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("SnuffyToyType", str => SnuffyToyType = TypeFromString(str));
        reader.ReadProperty("SnuffyToyMaterial", ref SnuffyToyMaterial);
        base.Deserialize(reader);
    }

    /// <summary>
    /// Any unknown name, including null and "Ball", maps to Ball, so a bad value never throws and
    /// instead becomes Ball.
    /// </summary>
    public static SnuffyToyType TypeFromString(string value)
    {
        switch(value)
        {
            case "Bone":
                return SnuffyToyType.Bone;
            case "Stick":
                return SnuffyToyType.Stick;
            case "Treat":
                return SnuffyToyType.Treat;
            default:
                return SnuffyToyType.Ball;
        }
    }

    /// <summary>
    /// Mirror of TypeFromString; any enum value other than Bone, Stick or Treat is written as
    /// "Ball".
    /// </summary>
    public static string ToString(SnuffyToyType value)
    {
        switch (value)
        {
            case SnuffyToyType.Bone:
                return "Bone";
            case SnuffyToyType.Stick:
                return "Stick";
            case SnuffyToyType.Treat:
                return "Treat";
            default:
                return "Ball";
        } 
    }
}
