/*
 * Starts the game's singletons once per run by calling each Initialize in a fixed order from a
 * coroutine on the first GameLoader to wake.
 */
using System.Collections;
using UnityEngine;

public class GameLoader : MonoBehaviour
{
    /// <summary>
    /// Static, so the guard outlives scene loads and later GameLoader instances skip
    /// initialization.
    /// </summary>
    private static bool initialized = false;

    void Awake()
    {
        if (!initialized)
        {
            StartCoroutine(InitializeSingletons());
            initialized = true;
        }
    }

	private IEnumerator InitializeSingletons()
	{
        LocalisationManager.Instance.Initialize();
        FontManager.Instance.Initialize();
        InventoryManager.Instance.Initialize();
        UnlockManager.Instance.Initialize();
        GameConfigurationManager.Instance.Initialize();
        NotificationManager.Instance.Initialize();
        AnalyticsManager.Instance.Initialize();
        UIGlobalInteractions.Instance.Initialize();
        IAPManager.Instance.Initialize();
        SceneTransitionManager.Instance.Initialize();
        TimeController.Instance.Initialize();
        SGUSDKCallback.Instance.SGUInitialize();

        // All the calls above run synchronously before this yield; the coroutine just resumes one
        // frame later and ends.
        yield return null;
    }
}
