/*
 * Loads a named scene a set number of seconds after start, first showing an optional loading
 * indicator.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class AutoLoadScene : MonoBehaviour
{
	public string sceneName;
	public float delay;

    [SerializeField]
    private GameObject m_loadingFeedback;

	void Start()
	{
		// Invoke finds the method by its name, so renaming LoadScene breaks it.
		Invoke("LoadScene", delay);
	}

	public void LoadScene()
	{
        if(m_loadingFeedback != null)
        {
            m_loadingFeedback.SetActive(true);
        }
		SceneManager.LoadScene(sceneName);
	}
}
