/*
 * A settings asset loaded once from Resources and cached, holding lists of carriable items and
 * cooking ingredients with lookups by ID. Each lookup scans its list in order. The non-Try lookups
 * fall back to the first entry, so callers always get an object back even for an unknown ID.
 * TryGetCookingIngredient instead reports a miss with false and a null result.
 */
using System.Collections.Generic;
using UnityEngine;


public class ItemsDefinitions : ScriptableObject
{
	#region Singleton Setup
	private static ItemsDefinitions _instance;

	#endregion
	#region CarriableItems

	/// <summary>
	/// The carriable and ingredient lists are separate objects, even where the same IDs and paths
	/// appear in both.
	/// </summary>
	public List <CarriableItem> CarriableItemsDefinitions = new List<CarriableItem>() 
	{
		new CarriableItem("Mum","Family","Items/Mum"),
		new CarriableItem("Dad","Family","Items/Dad"),
		new CarriableItem("Apple","Fruits","Items/Ingredients/Apple"),
		new CarriableItem("Pear","Fruits","Items/Ingredients/Pear"),
		new CarriableItem("Orange","Fruits","Items/Ingredients/Orange"),
		new CarriableItem("Carrot","Vegetables","Items/Ingredients/Carrot"),
		new CarriableItem("Tomato","Vegetables","Items/Ingredients/Tomato"),
		new CarriableItem("Flour","Ingredients","Items/Ingredients/Flour"),
		new CarriableItem("Sugar","Ingredients","Items/Ingredients/Sugar"),
		new CarriableItem("Salt","Ingredients","Items/Ingredients/Salt")

	};

	#endregion
	#region CookingIngredients

	public List <Ingredient> CookingIngredientsDefinitions = new List<Ingredient>() 
	{
		new Ingredient("Apple","Fruits","Items/Ingredients/Apple"),
		new Ingredient("Pear","Fruits","Items/Ingredients/Pear"),
		new Ingredient("Orange","Fruits","Items/Ingredients/Orange"),
		new Ingredient("Carrot","Vegetables","Items/Ingredients/Carrot"),
		new Ingredient("Tomato","Vegetables","Items/Ingredients/Tomato"),
		new Ingredient("Flour","Ingredients","Items/Ingredients/Flour"),
		new Ingredient("Sugar","Ingredients","Items/Ingredients/Sugar"),
		new Ingredient("Salt","Ingredients","Items/Ingredients/Salt"),
		new Ingredient("Chocolate","Ingredient","Items/Ingredients/Chocolate")
	};

	#endregion

	#region Interface

	public static ItemsDefinitions GetInstance()
	{
		if( _instance == null )
		{
			// If the asset is missing, Resources.Load returns null, nothing is cached, and the
			// load is tried again on the next call.
			_instance = Resources.Load<ItemsDefinitions>("Settings/ItemsDefinitions");
		}
		
		return _instance;
	}

	public CarriableItem GetCarriableItem(string id) 
	{
		for(int i=0;i<CarriableItemsDefinitions.Count;i++) 
		{
			// IDs are compared exactly and case-sensitively, and a null id matches no entry.
			if(CarriableItemsDefinitions[i].ItemID.Equals(id))
			{
				return CarriableItemsDefinitions[i];
			}    
		}
		
		Debug.LogWarning("Failed To Find CarriableItem for given ID: "+ id);
		// An unknown ID logs a warning and returns the first entry, Mum in the list above, instead
		// of null. With an empty list this index access throws.
		return CarriableItemsDefinitions[0]; 
	}

	public Ingredient GetCookingIngredient(string id) 
	{
		for(int i=0;i<CookingIngredientsDefinitions.Count;i++) 
		{
			
			if(CookingIngredientsDefinitions[i].ItemID.Equals(id))
			{
				return CookingIngredientsDefinitions[i];
			}    
		}
		
		Debug.LogWarning("Failed To Find Cooking Ingredient for given ID: "+ id);
		// The fallback is the first ingredient, Apple in the list above, so a miss cannot be told
		// apart from a real Apple lookup.
		return CookingIngredientsDefinitions[0]; 
	}
	
	/// <summary>
	/// Same scan, but with no warning and no fallback. A miss returns false with a null result,
	/// which lets callers tell it apart from a match on the first entry.
	/// </summary>
	public bool TryGetCookingIngredient(string id, out Ingredient result) 
	{
		result = null;
		
		for(int i=0;i<CookingIngredientsDefinitions.Count;i++) 
		{
	
			if(CookingIngredientsDefinitions[i].ItemID.Equals(id))
			{
				result = CookingIngredientsDefinitions[i];
				return true;
			}    
		}

		return false;
	}

	#endregion

}
