/*
 * Logs a message each time the application resumes after a pause.
 */
using UnityEngine;

public class AndroidPauseBehaviour : MonoBehaviour
{
    [SerializeField]
    private MainMenu mainMenu;

    void OnApplicationPause(bool pause)
    {
        if (!pause)
        {
            Debug.Log("MainMenu::OnApplicationPause");
        }
    }
}
