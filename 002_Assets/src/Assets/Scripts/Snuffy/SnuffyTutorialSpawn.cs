/*
 * Spawns the tutorial character on the first transition into the exterior environment named below,
 * provided the day-two introduction has not happened yet, and sends it running when that
 * transition ends. At each transition start, any leftover instance is destroyed. If the flag is
 * unset and the name matches, the prefab is loaded from Resources and placed at this object's
 * position and rotation as its child. At each transition end, a surviving instance is told to run
 * to m_snuffyTarget.
 */
using System;
using UnityEngine;

public class SnuffyTutorialSpawn : MonoBehaviour
{
    private GameObject m_prefab;
    [SerializeField] private EnvironmentManager m_environmentManager;
    [SerializeField] private TutorialManager m_tutorialManager;
    [SerializeField] private Transform m_snuffyTarget;
    private GameObject m_instance;

    private void Start()
    {
        m_environmentManager.BeginTransition += (EnvironmentTransitionEventArgs t) =>
        {
            // just in case it hasn't been destroyed by the end of the tutorial
            if (m_instance != null)
            {
                Destroy(m_instance);
                m_instance = null;
            }

            // only insantiate in the first floor outside
            if (!m_tutorialManager.DayTwoSnuffyIntroduced && t.Environment.name == "MiffyHouseExterior")
            {
                m_prefab = Resources.Load<GameObject>("Prefabs/Characters/TutorialSnuffy");
                m_instance = Instantiate(m_prefab);
                m_instance.transform.position = this.transform.position;
                m_instance.transform.rotation = this.transform.rotation;
                m_instance.transform.parent = transform;

                // Setting the flag here keeps later transitions from spawning the character again.
                m_tutorialManager.DayTwoSnuffyIntroduced = true;
            }
        };

        m_environmentManager.EndTransition += () =>
        {
            // the instance may have been destroyed already
            if (m_instance != null)
            {
                m_instance.GetComponent<SnuffyTutorialBehaviour>().Run(m_snuffyTarget);
            }
        };
    }
}
