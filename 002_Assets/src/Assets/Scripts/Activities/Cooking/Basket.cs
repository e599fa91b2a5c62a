/*
 * Keeps a capped list of carried items and raises an event on every addition and removal. When the
 * basket is full, adding a new item first evicts the oldest one, which also fires the removal
 * event.
 */
using System.Collections.Generic;

public class Basket 
{
	#region Delegates
	public 	delegate void BasketItemEventHandler(CarriableItem item);
	public event BasketItemEventHandler OnPutInBasket;
	public event BasketItemEventHandler OnRemovedFromBasket;
	#endregion

	public List <CarriableItem> CarriedItems = new List<CarriableItem>() ;

	/// <summary>
	/// Eviction happens only when the count equals this cap, so with the default of 1 each new item
	/// replaces the one already held.
	/// </summary>
	public int m_maxItems = 1;

	public void PutIn(CarriableItem item)
	{
		// Checking before the add keeps the count at the cap: putting in a second item first
		// removes index 0, then appends the new one.
		if(CarriedItems.Count == m_maxItems) {
			RemoveItem(0);
		}

		CarriedItems.Add(item);

		if(OnPutInBasket != null)
		{
			OnPutInBasket(item);
		}
	}

	public void RemoveItem(int index) 
	{
		var item = CarriedItems[index];

		// Forwards to the item overload so that removing by index also raises OnRemovedFromBasket.
		RemoveItem(item);
	}

	public void RemoveItem(CarriableItem item) 
	{
		CarriedItems.Remove(item);

		if(OnRemovedFromBasket != null) 
		{
			OnRemovedFromBasket(item);
		}
	}
}
