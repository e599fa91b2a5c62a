/*
 * Shows, in one environment, only those edible prefabs whose GameObject names match an edible item
 * held in the inventory. Every prefab is hidden on Start. Each BeginTransition into the configured
 * environment then rescans the inventory and reactivates the matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class EdiblesContainerView : MonoBehaviour
{
    [SerializeField]
    private List<GameObject> m_ediblePrefabs;

    [SerializeField]
    private Environment m_Environment;

    private void Start()
    {
        foreach (GameObject edible in m_ediblePrefabs)
        {
            edible.SetActive(false);
        }

        EnvironmentManager.GetInstance().BeginTransition += delegate(EnvironmentTransitionEventArgs tx)
        {
            // Transitions to other environments are ignored; the visible set is rebuilt only when
            // this environment is entered.
            if (tx.Environment == m_Environment)
            {
                LoadModel();
            }
        };
    }

    private void LoadModel()
    {
        // Disable all ediblePrefabs.
        foreach (GameObject edible in m_ediblePrefabs)
        {
            edible.SetActive(false);
        }

        // Matching is by exact name equality: prefabs sharing a matching name all activate, and
        // items with no matching prefab are skipped.
        foreach (EdibleItem edibleItem in Singleton<InventoryManager>.Instance.All<EdibleItem>())
        {
            foreach (GameObject edible in m_ediblePrefabs)
            {
                if (edible.name == edibleItem.Name)
                {
                    edible.SetActive(true);
                }
            }
        }
    }
}
