/*
 * Serializable record naming a carriable item by ID, category and prefab path, all set by the
 * constructor.
 */
using UnityEngine;

[System.Serializable]
public class CarriableItem
{
    public string ItemID;
    public string ItemCategory;
    public string ItemPrefabPath;

    public CarriableItem(string id, string category, string prefabPath)
    {
        ItemID = id;
        ItemCategory = category;
        ItemPrefabPath = prefabPath;
    }
}
