/*
 * Keeps a fruit instance on each fruit spot. Empty spots are filled on Start and at the start of
 * every day reported by the TimeController. On an occupied spot, the first child is snapped back
 * to the spot's origin instead.
 */
using UnityEngine;

public class FruitTree : MonoBehaviour {

    [SerializeField]
    private IngredientView m_fruitPrefab;
    [SerializeField]
    private Transform[] m_fruitSpots;
	[SerializeField]
	private AudioSource m_audioSource;


	void Start () 
    {
        GrowFruits();
        Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
	}

    void OnDestroy()
    {
        // Unsubscribes so the singleton stops calling into a destroyed tree.
        Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
    }

    private void DayStarted(int day)
    {
        GrowFruits();
    }

    private void GrowFruits()
    {
        for (int i = 0; i < m_fruitSpots.Length; ++i)
        {
            // A spot counts as empty only when it has no children; a fruit still parented there is
            // reset, not replaced.
            if (m_fruitSpots[i].childCount == 0)
            {
                IngredientView fruit = Instantiate(m_fruitPrefab);
                fruit.transform.parent = m_fruitSpots[i];
                fruit.transform.localPosition = Vector3.zero;
                fruit.transform.localRotation = Quaternion.identity;
				// Per-fruit flag captured by the closure, so the analytics event and the sound
				// fire on the first press only.
				bool picked = false;
                fruit.OnPressed += delegate()
				{
					if(!picked)
					{
						Singleton<AnalyticsManager>.Instance.GardenPickFruit(m_fruitPrefab.ModelId);
						picked=true;
						m_audioSource.Play();
					}
				};
            }
            else
            {
                Transform fruit = m_fruitSpots[i].GetChild(0);
                fruit.transform.localPosition = Vector3.zero;
                fruit.transform.localRotation = Quaternion.identity;
            }
        }
    }
}
