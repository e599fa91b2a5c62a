/*
 * Defines a small rule language for unlocks. Each ScriptExpression subclass evaluates itself
 * against an UnlockManager and saves or loads its own fields as named properties through
 * IDataWriter and IDataReader. The Check classes are predicates on the value stored under a Key,
 * and most of them can be inverted. The Set classes write values and return true. The Unlock
 * classes pass themselves to manager.Unlock unless a matching item or unlock already exists. Every
 * Serialize and Deserialize handles its own fields and then calls base, so a CheckBool writes
 * Value, then Invert, then Key. Enums and operators round-trip as strings through paired ToString
 * and FromString helpers.
 */
using System;
using UnityEngine;


public class CheckAppVersion : CheckExpression
{
    /// <summary>
    /// Ignores the manager, the Key and Invert, so this check always passes.
    /// </summary>
    public override bool Evaluate(UnlockManager manager)
    {
        return true;
    }
}

public class CheckBool : CheckExpression
{
    /// <summary>
    /// Left unassigned, this makes the check pass when the stored boolean is true.
    /// </summary>
    public bool Value = true;
    public override bool Evaluate(UnlockManager manager)
    {
        // Example: stored false and Value false compare equal, so the result is true, or false
        // once Invert is set.
        return InvertValue(manager.GetBoolean(Key) == Value);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Value", ref Value);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Value", this.Value);
        base.Serialize(writer);
    }
}

/// <summary>
/// Derives straight from ScriptExpression, so it has no Key and no Invert and compares only the
/// fixed Date with the current day.
/// </summary>
public class CheckDate : ScriptExpression
{
    public ExpressionOp Operator;
    public DateTime Date;


    /// <summary>
    /// DateTime.Now.Date is today's local midnight. A Date with a time-of-day part therefore never
    /// satisfies Equals, and it counts as Greater on its own day.
    /// </summary>
    public override bool Evaluate(UnlockManager manager)
    {
        switch(Operator)
        {

            case ExpressionOp.Greater:
                    return Date > DateTime.Now.Date;

            case ExpressionOp.Equals:
                return Date == DateTime.Now.Date;

            case ExpressionOp.Less:
                return Date < DateTime.Now.Date;

            default:
                // An unlisted operator fails the check.
                return false;
        }
    }


    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Date", this.Date);
        // The operator is written through a delegate. ScriptExpression.ToString throws
        // NotImplementedException for a value other than the three it knows.
        writer.WriteProperty("Operator", ()=>ScriptExpression.ToString(Operator));
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Date", ref this.Date);
        // ReadOperator runs as the callback with the stored text, and unrecognised text throws in
        // FromString.
        reader.ReadProperty("Operator", ReadOperator);
        base.Deserialize(reader);
    }
    private void ReadOperator(string str)
    {
        this.Operator = ScriptExpression.FromString(str);
    }
}

public class CheckDateRange : CheckExpression
{
    public DateTime StartDate;
    public DateTime EndDate;


    public override bool Evaluate(UnlockManager manager)
    {
        // The range must end on a later calendar day than it starts. Equal or reversed dates
        // return false, and Invert is not applied to that result.
        if(EndDate.Date > StartDate.Date)
        {
            DateTime today = DateTime.Now.Date;

            // Today's midnight is compared with the raw dates, so their time parts count. A
            // StartDate at 09:00 excludes its own day, while an EndDate at 18:00 still includes
            // its day.
            bool between = today >= StartDate && today <= EndDate;
            return InvertValue(between);
        }

        return false;
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("StartDate", ref this.StartDate);
        reader.ReadProperty("EndDate", ref this.EndDate);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("StartDate", this.StartDate);
        writer.WriteProperty("EndDate", this.EndDate);
        base.Serialize(writer);
    }
}

public abstract class CheckExpression : KeyedExpression
{
    /// <summary>
    /// Flips the outcome of subclasses that route their result through InvertValue.
    /// </summary>
    public bool Invert = false;
    protected bool InvertValue(bool value)
    {
        if(Invert)
            return !value;
        
        return value;
    }
    public override void Deserialize(IDataReader reader)
    {
        // Reads Invert and then defers to KeyedExpression, which reads Key.
        reader.ReadProperty("Invert", ref Invert);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Invert", this.Invert);
        base.Serialize(writer);
    }
}

public class CheckInt : CheckExpression
{
    public int Value;
    public ExpressionOp Operator;
    public override bool Evaluate(UnlockManager manager)
    {
        // Example: Value 3 with Greater and a stored 5 gives true, or false with Invert set.
        var intValue = manager.GetInt32(Key);

        switch(Operator)
        {

            case ExpressionOp.Greater:
                    return InvertValue(intValue > Value);

            case ExpressionOp.Equals:
                return InvertValue(intValue == Value);

            case ExpressionOp.Less:
                return InvertValue(intValue < Value);

            default:
                // An unlisted operator returns false even when Invert is set.
                return false;
        }
    }

    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Value", this.Value);
        writer.WriteProperty("Operator", ()=>ScriptExpression.ToString(this.Operator));
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Value", ref Value);
        reader.ReadProperty("Operator", ReadOperator);
        base.Deserialize(reader);
    }
    private void ReadOperator(string str)
    {
        this.Operator = ScriptExpression.FromString(str);
    }
}


public class CheckKeyHasValue : CheckExpression
{
    public override bool Evaluate(UnlockManager manager)
    {
        // A null result and an empty string both count as having no value.
        string value = manager.GetString(Key);
        bool hasValue = !string.IsNullOrEmpty(value);
        return InvertValue(hasValue);
    }
}

public class CheckString : CheckExpression
{
    public string Value;

    public override bool Evaluate(UnlockManager manager)
    {
        // Uses string equality, so the comparison is case-sensitive and a null Value matches only
        // a null result.
        bool value  =  (manager.GetString(Key) == Value);
        // Has the same effect as InvertValue.
        return Invert == true ? !value : value;
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Value", this.Value);
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Value", ref this.Value);
        base.Deserialize(reader);
    }
}

public abstract class KeyedExpression : ScriptExpression
{
    /// <summary>
    /// Names the manager entry that checks read and setters write. It is saved after the subclass
    /// fields.
    /// </summary>
    public string Key;
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Key", ref Key);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Key", Key);
        base.Serialize(writer);
    }
}

public class NullExpression : ScriptExpression
{
    /// <summary>
    /// A single shared instance serves as a placeholder expression.
    /// </summary>
    public static readonly NullExpression Instance = new NullExpression();
    public override bool Evaluate(UnlockManager manager)
    {
        Debug.Log("An attempt was made to Evaluate a NullExpression");
        // Logs the call and then passes, so a placeholder never blocks a rule that uses it as a
        // check.
        return true;
    }
}

public abstract class ScriptExpression
{
    public abstract bool Evaluate(UnlockManager manager);
    public virtual void Serialize(IDataWriter writer)
    {
    }
    public virtual void Deserialize(IDataReader reader)
    {
    }

    public static string ToString(ExpressionOp op)
    {
        switch(op)
        {
            case ExpressionOp.Equals:
                return ("Equals");
            case ExpressionOp.Greater:
                return ("Greater");
            case ExpressionOp.Less:
                return ("Less");
        }

        // Reached only for an operator outside Equals, Greater and Less.
        throw new NotImplementedException();
    }

    public static ExpressionOp FromString(string value)
    {
        switch(value)
        {
            case "Equals": return ExpressionOp.Equals;
            case "Greater": return ExpressionOp.Greater;
            case "Less": return ExpressionOp.Less;
        }

        // The match is exact and case-sensitive, so "equals" throws.
        throw new NotImplementedException();
    }
}

public class SetBool : KeyedExpression
{
    public bool Value;
    public override bool Evaluate(UnlockManager manager)
    {
        // Writes the value and always returns true, so a setter never stops a rule.
        manager.Set(Key, Value);
        return true;
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Value", ref Value);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Value", this.Value);
        base.Serialize(writer);
    }
}

public class SetInt : KeyedExpression
{
    public int Value;
    /// <summary>
    /// Defaults to counting up, so Value is used only when Increment is false.
    /// </summary>
    public bool Increment = true;

    public override bool Evaluate(UnlockManager manager)
    {
        if(Increment)
        {
            // Adds one to the stored integer and ignores Value, so a stored 4 becomes 5.
            manager.Set(this.Key, manager.GetInt32(this.Key)+1);
        }
        else
        {
            manager.Set(this.Key, Value);
        }
        return true;
    }
    
    public override void Deserialize(IDataReader reader)
    {
        // Reads Increment before Value, matching the order Serialize uses.
        reader.ReadProperty("Increment", ref Increment);
        reader.ReadProperty("Value", ref Value);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Increment", this.Increment);
        writer.WriteProperty("Value", this.Value);
        base.Serialize(writer);
    }
}

public class SetString : KeyedExpression
{
    public string Value;

    public override bool Evaluate(UnlockManager manager)
    {
        manager.Set(Key, Value);
        return true;
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Value", this.Value);
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Value", ref this.Value);
        base.Deserialize(reader);
    }
}

public class UnlockBathToy : UnlockItemExpression
{
    public string Prefab;

    /// <summary>
    /// Shares ItemType.Bath with UnlockBubbleBath and adds only a Prefab name.
    /// </summary>
    public UnlockBathToy() : base(ItemType.Bath)
    {}

    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Prefab", this.Prefab);
        base.Serialize(writer);
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Prefab", ref this.Prefab);
        base.Deserialize(reader);
    }
}

public class UnlockBubbleBath : UnlockItemExpression
{
    public BubbleBathColor Color;
    public UnlockBubbleBath() : base(ItemType.Bath) {}
    
    public override bool Evaluate(UnlockManager manager)
    {
        // Any bubble bath already in the inventory, whatever its colour, ends evaluation without
        // an unlock.
        var inventoryBubbleBath = Singleton<InventoryManager>.Instance.First<BubbleBathItem>((BubbleBathItem item) => { return true; });
        if (inventoryBubbleBath != null) //they already have one, we are done.
            return true;

        // When the manager already holds any bubble-bath unlock, that unlock takes this Color and
        // the cache is saved. A repeat therefore recolours the existing entry instead of adding
        // another.
        var unlockBubbleBath = manager.First<UnlockBubbleBath>((UnlockBubbleBath item) => { return true; });
        if(unlockBubbleBath != null)
        {
            unlockBubbleBath.Color = Color;
            manager.SerializeCache();
            return true;
        }
        
        return base.Evaluate(manager);
    }

    public override void Serialize(IDataWriter writer)
    {
        // Colours other than Red and Green are saved as "White", and FromString maps any
        // unrecognised text to White instead of throwing.
        writer.WriteProperty("Color", () => ToString(Color));
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Color", (string str)=> { Color = FromString(str); });
        base.Deserialize(reader);
    }
    public static string ToString(BubbleBathColor value)
    {
        switch(value)
        {
            case BubbleBathColor.Red:
                return "Red";
            case BubbleBathColor.Green:
                return "Green";
            default:
                return "White";
        }
    }
    public static BubbleBathColor FromString(string value)
    {
        switch(value)
        {
            case "Red":
                return BubbleBathColor.Red;
            case "Green":
                return BubbleBathColor.Green;
            default:
                return BubbleBathColor.White;
        }
    }
}

public class UnlockClothing : UnlockItemExpression
{
    public ClothingItemSlotType SlotType;


    public UnlockClothing() : base(ItemType.Clothing) {}


    public override void Serialize(IDataWriter writer)
    {
        // The slot is stored as text through ClothingItem's own conversion helpers.
        writer.WriteProperty("SlotType", ()=>ClothingItem.ToString(SlotType));
        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("SlotType", (string str)=> { SlotType = ClothingItem.FromString(str); });
        base.Deserialize(reader);
    }


    
    
    /// <summary>
    /// Gives a readable description that names the Resource and the slot.
    /// </summary>
    public override string ToString()
    {
        return string.Format("Unlock {0} for Slot: {1}", this.Resource, SlotType);
    }
}

public class UnlockEdible : UnlockItemExpression
{
    public string Name;
    public UnlockEdible() : base(ItemType.Edible) {}


    public override bool Evaluate(UnlockManager manager)
    {
        // Looks for the Name first among inventory items and then among the manager's unlocks. A
        // match on either returns true without unlocking again.
        var inventoryEdible = Singleton<InventoryManager>.Instance.First<EdibleItem>((EdibleItem item) => { return item.Name == this.Name; });
        if (inventoryEdible != null) //they already have one, we are done.
            return true;

        var thingy = manager.First<UnlockEdible>((UnlockEdible item) => { return item.Name == Name; });
        if(thingy != null)
        {
            return true;
        }
        return base.Evaluate(manager);
    }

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

}

public class UnlockFremiumEdible : UnlockEdible
{
    public float Probability;

    public UnlockFremiumEdible()
    {
        // Sets a default Name. UnlockEdible.Deserialize reads "Name", so stored data can replace
        // it.
        this.Name = "Chocolate";
    }

    public override bool Evaluate(UnlockManager manager)
    {
        // UnlockEdible.Evaluate returns true on every path, so this depends only on the roll.
        // Example: with Probability 0.3, a roll of 0.2 runs the unlock and returns false, while a
        // roll of 0.5 skips the unlock and returns true. Range includes both ends, so a roll of
        // exactly 0 passes even with Probability 0.
        if(UnityEngine.Random.Range(0.0f,1.0f) <= Probability && base.Evaluate(manager))
            return false;

        return true;
    }

    public override void Deserialize(IDataReader reader)
    {
        reader.ReadProperty("Probability", ref Probability);
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("Probability", Probability);
        base.Serialize(writer);
    }
}

public class UnlockFishItem : UnlockItemExpression
{
    public FishItemType FishItemType;

    public UnlockFishItem() : base (ItemType.Fish)
    {    }

    public override void Deserialize(IDataReader reader)
    {
        // Any text other than "Bowl" or "Tank" becomes FishItemType.Fish.
        reader.ReadProperty("FishItemType", (string str) => { 
            this.FishItemType = FromString(str); 
        });
        base.Deserialize(reader);
    }
    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("FishItemType", () => ToString(this.FishItemType));
        base.Serialize(writer);
    }

    public static string ToString(FishItemType type)
    {
        switch(type)
        {
            case FishItemType.Bowl:
                return "Bowl";
            case FishItemType.Tank:
                return "Tank";
            default:
                return "Fish";
        }
    }

    public static FishItemType FromString(string value)
    {
        switch(value)
        {
            case "Bowl":
                return FishItemType.Bowl;
            case "Tank":
                return FishItemType.Tank;
            default:
                return FishItemType.Fish;
        }
    }
}

public abstract class UnlockItemExpression : ScriptExpression
{
    /// <summary>
    /// Defaults of priority 5 and scale 1 apply when the fields are not otherwise assigned.
    /// </summary>
    public int Priority = 5;
    public ItemType ItemType;
    public string Resource;
    public float ScaleFactor = 1.0f;
    public string VoiceOver = null;
    public bool PremiumOnly = false;


    /// <summary>
    /// Subclass constructors fix the ItemType, but Deserialize can still replace it from stored
    /// text.
    /// </summary>
    public UnlockItemExpression(ItemType type)
    {
        ItemType = type;
        PremiumOnly = false;
    }


    /// <summary>
    /// In freemium mode, PremiumOnly items are skipped without notice. The method returns true in
    /// every case, so callers cannot tell an unlock from a skip.
    /// </summary>
    public override bool Evaluate(UnlockManager manager)
    {
        if(IAPManager.Freemium)
        {
            if(!PremiumOnly)
                manager.Unlock(this);
        }
        else
        {
            manager.Unlock(this);
        }
        return true;
    }


    public override void Serialize(IDataWriter writer)
    {
        writer.WriteProperty("ItemType", () => ToString(ItemType));
        // A Resource of "NONE" is saved as an empty string, so it loads back as empty rather than
        // "NONE".
        writer.WriteProperty("Resource", this.Resource == "NONE" ? string.Empty : this.Resource);
        writer.WriteProperty("Priority", this.Priority);
        writer.WriteProperty("ScaleFactor", this.ScaleFactor);
        writer.WriteProperty("VoiceOver", this.VoiceOver);
        writer.WriteProperty("PremiumOnly", this.PremiumOnly);

        base.Serialize(writer);
    }
    public override void Deserialize(IDataReader reader)
    {
        // Unrecognised type text becomes ItemType.Unknown instead of throwing.
        reader.ReadProperty("ItemType", (string str) => { this.ItemType = ItemTypeFromString(str); });
        reader.ReadProperty("Resource", ref this.Resource);
        reader.ReadProperty("Priority", ref this.Priority);
        reader.ReadProperty("ScaleFactor", ref this.ScaleFactor);
        reader.ReadProperty("VoiceOver", ref this.VoiceOver);
        reader.ReadProperty("PremiumOnly", ref this.PremiumOnly);

        base.Deserialize(reader);
    }


    
    static private ItemType ItemTypeFromString(string value)
    {
        switch(value)
        {
            case "Clothing": return ItemType.Clothing;
            case "Bath": return ItemType.Bath;
            case "SnuffyToy": return ItemType.SnuffyToy;
            case "Fish": return ItemType.Fish;
            case "Toy": return ItemType.Toy;
            case "Edible": return ItemType.Edible;
            case "Seed": return ItemType.Seed;
            default: return ItemType.Unknown;
        }
    }
    static private string ToString(ItemType value)
    {
        switch (value)
        {
            case ItemType.Clothing: return "Clothing";
            case ItemType.Bath: return "Bath";
            case ItemType.SnuffyToy: return "SnuffyToy";
            case ItemType.Fish: return "Fish";
            case ItemType.Toy: return "Toy";
            case ItemType.Edible: return "Edible";
            case ItemType.Seed: return "Seed";
            default: return "Unknown";
        }
    }
}

public class UnlockSeed : UnlockItemExpression
{
    public string SeedType;
    public UnlockSeed() : base(ItemType.Seed) {}


    public override bool Evaluate(UnlockManager manager)
    {
        // Checks the manager's unlocks before the inventory, the reverse of the edible order,
        // although either match has the same effect.
        var item = manager.First<UnlockSeed>((UnlockSeed seed) => { return seed.SeedType == SeedType; });
        if(item != null)
        {
            return true;
        }

        var inventoryItem = Singleton<InventoryManager>.Instance.First<SeedItem>((SeedItem inventySeedItem) => { return inventySeedItem.SeedType == this.SeedType; });
        if (inventoryItem != null) //they already have one, we are done.
            return true;


        // Reached only when neither an unlock nor an inventory item has this SeedType.
        return base.Evaluate(manager);
    }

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
