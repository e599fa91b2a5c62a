using UnityEngine;

/// <summary>
/// Flower vase next to Dad's basket, receiving the plants delivered to him.
/// </summary>
public class Vase : MonoBehaviour
{
    /// <summary>
    /// Plant put in the vase.
    /// </summary>
    private GardenPlant m_plant;

    /// <summary>
    /// Whether a plant is in the vase.
    /// </summary>
    public bool HasPlant
    {
        get { return m_plant != null; }
    }

    /// <summary>
    /// Puts a plant in the vase, replacing the one it held.
    /// </summary>
    /// <param name="plant"></param>
    public void SetPlant(GardenPlant plant)
    {
        m_plant = plant;
    }
}
