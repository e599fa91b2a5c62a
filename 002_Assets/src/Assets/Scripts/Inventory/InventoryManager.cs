using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

public class InventoryManager : Singleton<InventoryManager>
{
    #region Data Members

    List<InventoryItem> items = new List<InventoryItem>();

    #endregion
    #region Events

    public event Action<InventoryItem> ItemAdded;

    #endregion

    #region Lifecycle

    protected override void OnInitialize() {
        Deserialize();

        base.OnInitialize();
    }

    #endregion

    #region Interface

    public InventoryItem First(Predicate<InventoryItem> predicate)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (predicate(items[i]))
            {
                return items[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Items that are not of type T are skipped; returns null when nothing matches.
    /// </summary>
    public T First<T>(Predicate<T> predicate) where T : InventoryItem
    {
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i] as T;

            if (item != null && predicate(item))
            {
                return item;
            }
        }

        return default(T);
    }

	public void All<T>(List<T> collection) where T : InventoryItem
	{
		for (var i = 0; i < items.Count; i++)
		{
			var item = items[i] as T;

			if (item != null) { 
				collection.Add(item);
			}
		}
    }

    /// <summary>
    /// A null predicate yields every item of type T. The iteration is lazy and reads the list by
    /// index, so changes made during enumeration are not detected.
    /// </summary>
    public IEnumerable<T> All<T>(Predicate<T> predicate = null) where T : InventoryItem
    {
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i] as T;

            if (item == null)
                continue;

            if (predicate != null && predicate(item))
            {
                yield return item;
            }
            else if (predicate == null)
            {
                yield return item;
            }
        }
    }

    public IEnumerable<InventoryItem> All(Predicate<InventoryItem> predicate)
    {
        for (var i = 0; i < items.Count; i++)
        {
            if (predicate(items[i]))
            {
                yield return items[i];
            }
        }
    }
    
    public void Add(InventoryItem item)
    {
        items.Add(item);

        // Only additions raise an event; Remove and RemoveAll raise nothing.
        if (ItemAdded != null)
        {
            ItemAdded(item);
        }
    }

    public bool Remove(InventoryItem item)
    {
        return items.Remove(item);
    }

    public void RemoveAll<T>(Predicate<T> predicate) where T : InventoryItem
    {
        // Walks backwards so that RemoveAt never shifts items not yet visited.
        for (var i = items.Count - 1; i >= 0; i--)
        {
            var item = items[i] as T;

			if (item == null)
				continue;

			if (predicate(item))
			{
				items.RemoveAt(i);
			}
        }
    }

    /// <summary>
    /// The serializer leaves out freemium-locked items, so they never reach PlayerPrefs.
    /// </summary>
    public void Serialize()
	{
		using (var writer = new Utf8StringWriter())
		{
			InventoryItemSerializer.Serialize(items, writer);
			
			PlayerPrefs.SetString("Inventory", writer.ToString());	
		}
	}

    public void Deserialize()
	{
		var str = PlayerPrefs.GetString("Inventory");
		
		// With no saved inventory, the bundled default is loaded and saved at once, so the next
		// launch reads it from PlayerPrefs.
		if(string.IsNullOrEmpty(str)) 
		{
			UnityEngine.Debug.Log("No inventory found - creating default!");
            
            var defaultInventory = Resources.Load<TextAsset>("Data/DefaultInventory");

            using (var stream = new MemoryStream(defaultInventory.bytes))
            {
                items = InventoryItemDeserializer.Deserialize(stream);
            }

			Serialize();	
		} 
		else
		{
			UnityEngine.Debug.Log("Inventory found in PlayerPrefs!");


			using (var reader = new StringReader(str))
			{
    			items = InventoryItemDeserializer.Deserialize(reader);
    		}
		}
		
		// Freemium items are added after either load path. They are never saved, so they are
		// appended again on every load.
		DeserializeFreemium();
    }

    private void DeserializeFreemium()
    {
		// Runs only in freemium mode. Every item in every file under Data/Freemium is marked
		// locked.
		if (!IAPManager.Freemium)
		{
			return;
		}

		var freemiumFiles = Resources.LoadAll<TextAsset>("Data/Freemium");

		foreach (var freemiumFile in freemiumFiles)
		{
			using (var stream = new MemoryStream(freemiumFile.bytes))
			{
				var freemiumItem = InventoryItemDeserializer.Deserialize(stream);

				foreach (var item in freemiumItem)
				{
					item.FreemiumLocked = true;
					items.Add(item);
				}
			}
		}
    }
	
	#endregion

	#region System

	/// <summary>
	/// Calls are compiled out unless DEBUG is defined.
	/// </summary>
	[Conditional("DEBUG")]
	private void OutputInventory()
	{
		var sb = new StringBuilder();
		
		sb.AppendLine(" ==== USER'S INVENTORY  ==== ");
		
		foreach(var item in items)
		{
			if (IAPManager.Freemium)
			{
				sb.AppendLine(string.Format("{0}{1}", (item.FreemiumLocked ? "(Freemium) " : string.Empty), item.ToString()));
			}
			else
			{
				sb.AppendLine(item.ToString());
			}
		}
		sb.AppendLine(" ==== END  ==== ");
		
		UnityEngine.Debug.Log(sb);
	}

    #endregion
	
}
