/// <summary>
/// Abstract base for inventory items. The item category is fixed at construction, the consumable
/// and freemium flags are set there, and subclasses override empty serialization hooks and chain to
/// them.
/// </summary>
public abstract class InventoryItem 
{
	public readonly ItemType ItemType;
	public bool Consumable;
	public bool FreemiumLocked;

	public InventoryItem(ItemType type, bool consumable = false)
	{
		ItemType = type;
		Consumable = consumable;
		FreemiumLocked = false;
	}
	
	public virtual void Serialize(IDataWriter writer) {}
	public virtual void Deserialize(IDataReader reader) {}
}

public class NullItem : InventoryItem
{
	/// <summary>
	/// Shared placeholder that the deserializer returns for item types it does not know.
	/// </summary>
	public static readonly NullItem Instance = new NullItem();

    public NullItem() : base(ItemType.Unknown) { }
}
