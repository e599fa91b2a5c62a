/*
 * Spawns the eating effect: on every call it loads the prefab from Resources, instantiates it at
 * the given position and tints it with two colors.
 */
using UnityEngine;

public class EffectsManager : MonoBehaviour
{
    private static EffectsManager _instance;

    /// <summary>
    /// Finds the scene instance on first use and caches it.
    /// </summary>
    public static EffectsManager GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<EffectsManager>();
        }
        return _instance;
    }

    public void EatingEffect(Vector3 position, Color mainColor, Color detailColor)
    {
        var effectTemplate = Resources.Load<EatEffect>("Effects/EatingEffect");
        var effect = Instantiate(effectTemplate);

        effect.transform.position = position;
        effect.SetColors(mainColor, detailColor);
    }
}
