/*
 * Holds the garden plant definitions in a ScriptableObject asset. GetInstance loads the asset from
 * Resources on first use and caches it in a static field, and lookup by ID scans the list in
 * order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlantsDefinitions : ScriptableObject
{
    private static PlantsDefinitions _instance;

    public List<GardenPlant> GardenPlantsDefinitions = new List<GardenPlant>();

    public static PlantsDefinitions GetInstance()
    {
        if (_instance == null)
        {
            _instance = Resources.Load<PlantsDefinitions>("Settings/PlantsDefinitions");
        }

        return _instance;
    }

    public GardenPlant GetGardenPlants(string id)
    {
        for (int i = 0; i < GardenPlantsDefinitions.Count; i++)
        {
            if (GardenPlantsDefinitions[i].ItemID.Equals(id))
                return GardenPlantsDefinitions[i];
        }

        Debug.LogWarning("Failed To Find GardenPlant for given ID: " + id);
        // An unknown ID logs a warning and returns the first entry, so the list needs at least one
        // definition.
        return GardenPlantsDefinitions[0];
    }
}
