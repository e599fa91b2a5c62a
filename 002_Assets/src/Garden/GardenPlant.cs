/*
 * Holds a plant's growth level and lets listeners react to level changes and to watering.
 * ChangeLevel keeps the level within 0 to LevelLimit-1 and reports the step actually applied.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GardenPlant : CarriableItem
{
    public delegate void LevelHandler(int currentLevel, int diff);
    public event LevelHandler OnLevelChanged;


    public delegate void WaterHandler();
    public event WaterHandler OnWatered;

    public List<string> PrefabName;

    public int Level;
    public int LevelLimit;
    public int HarvestAnimation;

    /// <summary>
    /// HarvestAnimation is not set here and stays 0.
    /// </summary>
    public GardenPlant(string itemId, string category, List<string> prefabName, string carriablePrefab, int level, int maxLevel) : base(itemId, category, carriablePrefab)
	{
		PrefabName = prefabName;
		Level = level;
		LevelLimit = maxLevel;
	}

    /// <summary>
    /// Example: Level 2, LevelLimit 4, amount +5 becomes 1, giving Level 3; Level 1, amount -3
    /// becomes -1. The event fires even when the clamped step is 0.
    /// </summary>
    public void ChangeLevel(int amount)
    {
        if(Level + amount > LevelLimit - 1)
        {
            amount = (LevelLimit - 1) - Level;
        }
        else if(Level + amount < 0)
        {
            amount = - Level;
        }

        Level += amount;

        if (OnLevelChanged != null)
        {
            OnLevelChanged(Level, amount);
        }
    }

    public void Water()
    {
        if (OnWatered != null)
        {
            OnWatered();
        }
    }
}
