/*
 * Tracks one garden bed spot through digging, sowing and watering, raising each slot event only
 * the first time that step happens.
 */
using UnityEngine;


[System.Serializable]
public class GardenSlot{

    public delegate void GardenSlotHandler();
    public event GardenSlotHandler OnDug;
    public event GardenSlotHandler OnWatered;

    public delegate void GardenSowingHandler(GardenPlant seed);
    public event GardenSowingHandler OnSowed;

    public GardenPlant Plant;
    public bool Dug;
    public bool Watered;
    public int index;

    public void Dig()
    {
        if (Dug == false)
        {
            Dug = true;
            if (OnDug != null)
            {
                OnDug();
            }

        }
    }

    /// <summary>
    /// Only an empty slot takes the seed, which is reset to level 0 and reported to analytics; Dug
    /// and Watered are cleared either way, so the slot has to be dug and watered again.
    /// </summary>
    public void Sow(GardenPlant seed)
    {
        if (Plant == null)
        {
            Singleton<AnalyticsManager>.Instance.GardenPlantSeed(seed.ItemID);
            Plant = seed;
            Plant.Level = 0;
            if (OnSowed != null)
            {
                OnSowed(Plant);
            }
        }
        Watered = false;
        Dug = false;
    }

    /// <summary>
    /// Repeated calls do nothing until Sow clears Watered; the plant receives its own Water call.
    /// </summary>
    public void Water()
    {
        if (Watered == false)
        {
            Watered = true;
            if(OnWatered != null)
            {
                OnWatered();
            }
            if (Plant != null)
            {
                Plant.Water();
            }
        }
    }


}
