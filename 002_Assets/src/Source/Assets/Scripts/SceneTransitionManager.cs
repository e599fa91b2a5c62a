/*
 * Applies a SceneTransitionContext whenever the main scene, MiffysDay, is loaded as a single
 * scene, and once at start if that scene is already active. The context begins as a
 * WakeUpSceneContext and can be replaced through SetContext before the next load.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTransitionManager : Singleton<SceneTransitionManager>
{
    private static readonly string mainScene = "MiffysDay";

    private SceneTransitionContext context;

    private void Start()
    {
        SceneManager.sceneLoaded += LoadedScene;

        context = new WakeUpSceneContext();

        if(SceneManager.GetActiveScene().name == mainScene)
        {
            context.Apply();
        }
    }

    private void LoadedScene(Scene scene, LoadSceneMode mode)
    {
        // Additive loads never apply the context, and a null context is skipped.
        if(mode == LoadSceneMode.Single && scene.name == mainScene)
        {
            if(context != null)
            {
                context.Apply();
            }
        }
    }

    public void SetContext(SceneTransitionContext context)
    {
        Debug.Log("SceneTransitionManager::SetContext - " + context);

        this.context = context;
    }

    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= LoadedScene;
    }
}
