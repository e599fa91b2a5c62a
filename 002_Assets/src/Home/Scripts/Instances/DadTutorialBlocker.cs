using UnityEngine;

/// <summary>
/// Script controlling the behavior of Dad in the tutorial of day 1.
/// </summary>
public class DadTutorialBlocker : MonoBehaviour {

    #region Variables
    /// <summary>
    /// Instance of the dad visual.
    /// </summary>
    private GameObject m_instance;

    /// <summary>
    /// The prefab to spawn.
    /// </summary>
    private GameObject m_dadPrefab;

    [SerializeField]
    private TutorialManager m_tutorialManager;

    /// <summary>
    /// Array with the objects that would be visible or not.
    /// </summary>
    [SerializeField]
    private GameObject[] m_blockerVisibleObjects;

    /// <summary>
    /// Array with objects that would be active or not depending 
    /// on the state of the visualization of the blocker.
    /// </summary>
    [SerializeField]
    private GameObject[] m_defaultEnvironmentElements;

    /// <summary>
    /// Array with additional objects to modify visualization.
    /// </summary>
    [SerializeField]
    private GameObject[] m_blockerVisibilityObjects;
    #endregion

    #region Execution
    private void Start() {
        // Freemium builds never subscribe, so the blocker never appears. Removing the handler in
        // OnDestroy stays harmless because C# ignores removing a delegate that was never added.
        if (IAPManager.Freemium) {
            return;
        }

        Singleton<TimeController>.Instance.OnDayStarted += DayStarted;
    }

    private void OnDestroy() {
        Singleton<TimeController>.Instance.OnDayStarted -= DayStarted;
    }

    /// <summary>
    /// Spawns or destroys the blocker depending of the day and the state of the tutorial.
    /// </summary>
    /// <param name="day">Number of the day.</param>
    private void DayStarted(int day) {
        // Days are 1-based here, so the first day maps to case 0.
        int dayNumber = day - 1;
        switch (dayNumber) {
            case 0:
                m_dadPrefab = Resources.Load<GameObject>("Prefabs/Characters/TutorialDad");

                // The blocker spawns only while the tutorial runs and the living room is still
                // locked. Otherwise day one leaves the objects as the scene set them.
                if (m_tutorialManager.TutorialActive && !m_tutorialManager.LivingRoomUnlocked) {
                    m_instance = Instantiate<GameObject>(m_dadPrefab);
                    // The blocker is parented to this object and takes its position and rotation.
                    m_instance.transform.parent = this.transform;
                    m_instance.transform.position = this.transform.position;
                    m_instance.transform.rotation = this.transform.rotation;

                    SetActive(m_blockerVisibleObjects, true);
                    SetActive(m_defaultEnvironmentElements, false);
                }

                break;

            // Every later day removes any blocker and restores the default elements, even when no
            // blocker was ever spawned.
            default:
                if (m_instance != null) {
                    GameObject.Destroy(m_instance);
                }

                SetActive(m_blockerVisibleObjects, false);
                SetActive(m_defaultEnvironmentElements, true);
                break;
        }
    }
    #endregion

    #region Utils
    /// <summary>
    /// Set the state of a group of objects.
    /// </summary>
    /// <param name="array">Array with the objects.</param>
    /// <param name="state">State to be set.</param>
    private void SetActive(GameObject[] array, bool state) {
        if (array == null) {
            return;
        }
        // A null array is skipped, but every element inside it must be assigned.
        for (int i = 0; i < array.Length; i++) {
            array[i].SetActive(state);
        }
    }
    #endregion

}
