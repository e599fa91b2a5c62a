/*
 * Spawns a tutorial mother character at this object on day 1, but only while the tutorial runs and
 * the kitchen is still locked. She is removed on any later day, or once KitchenUnlocked is set
 * true. A transition into the environment named MiffyHall turns her behaviour on and points her
 * gaze at the main character, and any other environment turns it off. While her behaviour is on,
 * Update counts down two timers: one fires a Smile trigger when the player is near, and the other
 * plays a random idle variation.
 */
using UnityEngine;

public class MumTutorialBlocker : MonoBehaviour {

    private bool m_behaviourActive;
    private GameObject m_instance;
    private GameObject m_momPrefab;

    [SerializeField] TutorialManager m_tutorialManager;
    [SerializeField] GameObject m_mainCharacter;
    [SerializeField] EnvironmentManager m_environmentManager;

    private Animator m_animator;

    private LookAtOverride m_lookAt;

    private float m_idleVariationTimer;
    private float m_smileTimer;
    const float SmileDelay = 20f;

	void OnDestroy() 
	{
		Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
	}

	void DayStarted(int day)
	{
		// day - 1 == 0 holds only for day 1. The prefab is loaded there even when no instance is
		// then created.
		if (day - 1 == 0)
		{
			m_momPrefab = Resources.Load<GameObject>("Prefabs/Characters/TutorialMum");
			if (m_tutorialManager.TutorialActive && !m_tutorialManager.KitchenUnlocked)
			{
                m_instance = Instantiate(m_momPrefab);
                m_instance.transform.parent = transform;
                m_instance.transform.position = transform.position;
                m_instance.transform.rotation = transform.rotation;
                m_animator = m_instance.GetComponent<Animator>();
                m_lookAt = m_instance.GetComponentInChildren<LookAtOverride>();
            }
		}
		else
		{
            if (m_instance != null) Destroy(m_instance);
            m_instance = null;
            m_lookAt = null;
            m_animator = null;
            m_behaviourActive = false;
        }
	}

    private void Start()
    {
		Singleton<TimeController>.Instance.OnDayStarted += DayStarted;

		m_tutorialManager.ValueSet += delegate(string key, bool value) {
			if (key == "KitchenUnlocked" && value && m_instance != null)
			{
				// Only the instance is destroyed and m_behaviourActive is left as it is. Update
				// still stops, because a destroyed Unity object compares equal to null.
				Destroy(m_instance);
			}
		};
        m_environmentManager.BeginTransition += delegate(EnvironmentTransitionEventArgs t) {

            if (m_instance == null)
            {
                return;
            }

            if (t.Environment.name == "MiffyHall")
            {
                m_smileTimer = 0;
                NextIdleVariation(5f, 10f);
                m_behaviourActive = true;
                m_lookAt.LookAt(m_mainCharacter.transform);
            }
            else
            {
                m_behaviourActive = false;
                m_lookAt.LookAt(null);
            }

        };

    }

    void Update()
    {
        if (m_behaviourActive == false || m_instance == null)
            return;

        m_smileTimer -= Time.deltaTime;
        // The test uses the signed x difference rather than a distance, so it also passes whenever
        // the main character is to the right of this object. For example, with this object at x=5
        // and the player at x=4, the difference is 1, which is below 2, so she smiles. After that,
        // SmileDelay (20) seconds must pass before the next smile.
        if (transform.position.x - m_mainCharacter.transform.position.x < 2 && m_smileTimer <= 0)
        {
            m_animator.SetTrigger("Smile");
            m_smileTimer = SmileDelay;
        }

        m_idleVariationTimer -= Time.deltaTime;
        if (m_idleVariationTimer < 0)
        {
            // The integer Range returns 0 to 99, so 51 to 99 (49 values in 100) pick Idle_A and
            // the rest pick Idle_B.
            if (UnityEngine.Random.Range(0, 100) > 50)
            {
                m_animator.SetTrigger("Idle_A");
            }
            else
            {
                m_animator.SetTrigger("Idle_B");
            }

            // Later variations come every 5 to 25 seconds, while the first one after entering the
            // hall comes within 5 to 10.
            NextIdleVariation(5f, 25f);
        }

    }

    private void NextIdleVariation(float min = 5f, float max = 10f)
    {
        m_idleVariationTimer = UnityEngine.Random.Range(min, max);
    }
}
