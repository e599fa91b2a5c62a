/*
 * Base for inventory items whose consumable flag starts out true.
 */
using UnityEngine;

public abstract class ConsumableItem : InventoryItem 
{
	public ConsumableItem(ItemType type) : base(type, true) { }
}
