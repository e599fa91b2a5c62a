/*
 * Keeps up to three cooking ingredient IDs in PlayerPrefs as a JSON list and rebuilds Ingredient
 * objects from them. SaveIngredient reads the list and ignores an ID that is already present.
 * Otherwise it drops the oldest entry when three are stored, appends the new ID and writes the
 * list back through SaveIngredients.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class Inventory : MonoBehaviour
{

    /// <summary>
    /// The cap on stored IDs. For example, with [a,b,c] saved, saving d leaves [b,c,d].
    /// </summary>
    static readonly int numberIngredientsAllow = 3;

    public static List<Ingredient> GetIngredients()
    {
        string jsonString = PlayerPrefs.GetString("InventoryIngredients");

        List<Ingredient> ingredients = new List<Ingredient>();

        // GetString returns an empty string for a missing key, so an empty list is returned.
        if (string.IsNullOrEmpty(jsonString))
        {
            return ingredients;
        }
        else
        {
            List<string> ingredientsIDs = JsonConvert.DeserializeObject<List<string>>(jsonString);

            for (int i = 0; i < ingredientsIDs.Count; i++)
                ingredients.Add(ItemsDefinitions.GetInstance().GetCookingIngredient(ingredientsIDs[i]));

            return ingredients;
        }
    }

    public static void SaveIngredient(Ingredient ingredient)
    {
        Debug.Log("- Save Ingredients - " + ingredient.ItemID);
        string jsonString = PlayerPrefs.GetString("InventoryIngredients");

        List<string> ingredientIDs;

        if (string.IsNullOrEmpty(jsonString))
        {
            ingredientIDs = new List<string>();
        }
        else
        {
            ingredientIDs = JsonConvert.DeserializeObject<List<string>>(jsonString);
        }

        // A duplicate neither moves to the end of the list nor evicts another entry.
        if (ingredientIDs.Contains(ingredient.ItemID))
        {
            return; // when ingredient already exists, avoid putting more of it
        }

        if (ingredientIDs.Count >= numberIngredientsAllow)
        {
            ingredientIDs.RemoveAt(0);
        }

        ingredientIDs.Add(ingredient.ItemID);
        SaveIngredients(ingredientIDs);
    }

    public static void SaveIngredients(List<string> ingredients)
    {
        Debug.Log("Save Ingredients:");
        Debug.Log(ingredients);

        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.TypeNameHandling = TypeNameHandling.All;
        settings.Formatting = Formatting.Indented;

        string ingredientsJsonString = JsonConvert.SerializeObject(ingredients, settings);
        PlayerPrefs.SetString("InventoryIngredients", ingredientsJsonString);
        PlayerPrefs.Save();
    }
}
