/*
 * Keeps the unlocked state of the freemium content and plays the unlock sequence after a purchase
 * succeeds. DoPurchaseSuccess raises OnPurchased, may mark the content unlocked and show a success
 * dialog, and then calls UnlockFreemium. UnlockFreemium stores a flag in PlayerPrefs, sets
 * FreemiumUnlocked and starts UnlockFreemiumRoutine. That routine does its work only when
 * m_userUnlockFlag is set and no sequence is already running. It then blocks input, fades out,
 * shows the additive FreemiumUnlock scene for about five seconds, fades back in and restores
 * input.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class IAPKeys
{
    /// <summary>
    /// Store product identifier for unlocking the core content.
    /// </summary>
    public const string UnlockCoreContent = "com.privetec.miffy.unlockcorecontent";
}

/// <summary>
/// Unlocks the freemium content after a purchase.
/// </summary>
public class IAPManager : Singleton<IAPManager>
{
    public delegate void InitializationHandler();

    private bool initializedStore = false;
    public bool InitializedStore { get { return initializedStore; } }
    public static bool IsDeviceBuild = true;

    bool m_userUnlockFlag = false;
    public static bool IsInitiatingPurchase = false;
    /// <summary>
    /// Freemium always reports true. FreemiumUnlocked is static, so every instance shares it, and
    /// it starts false on each launch until something sets it.
    /// </summary>
    public static bool Freemium { get { return true; } }
    public static bool FreemiumUnlocked { get; private set; }

    public void SetFreemiumUnlocked()
    {
        FreemiumUnlocked = true;
    }

    public event System.Action<string> OnPurchased;
    public event System.Action<string> OnPurchasedFailed;
    public event System.Action<string> OnRestoreFailed;
    public event System.Action<string> OnRestorePurchaseFailed;
    public event InitializationHandler OnNoPurchasesToRestore;
    public event InitializationHandler OnInitializedStoreSuccess;
    public event System.Action<string> OnInitializeStoreFailed;
    public event System.Action OnUnlockedFreemium;

    public void DoPurchaseSuccess()
    {
        Debug.Log("IAPManager::ProcessPurchaseSuccessCallback - Validated.");
        if (OnPurchased != null) OnPurchased(string.Empty);

        // The early unlock and dialog happen only when the stored UnlockCoreContent value is 0
        // (GetInt returns 0 for a missing key) and no user-started unlock is pending. The dialog
        // opens only if OnUnlockedFreemium has listeners.
        if (PlayerPrefs.GetInt(PlayerPrefKeys.UnlockCoreContent) == 0 && !m_userUnlockFlag)
        {
            FreemiumUnlocked = true;
            if (OnUnlockedFreemium != null)
            {
                OnUnlockedFreemium();

                InformationDialogManager.GetInstance().OpenDialog(Singleton<LocalisationManager>.Instance.GetText("IAP/RESTORE_PURCHASES_SUCCEEDED_MESSAGE"));

            }
        }

        UnlockFreemium();
    }

    void UnlockFreemium() {

        Debug.LogErrorFormat("IAPManager::ProcessPurchaseSuccessCallback - Unlocking Freemium Content");

        // unlock
        PlayerPrefs.SetInt("ahs87h78h8aw73hihh30r3j3", 1);
        // Save writes the preference to disk right away rather than waiting for a normal
        // application exit.
        PlayerPrefs.Save();
        Debug.LogFormat("IAPManager::UnlockFreemium - UnlockCoreContent Value: {0}", PlayerPrefs.GetInt("ahs87h78h8aw73hihh30r3j3"));
        FreemiumUnlocked = true;

        StartCoroutine(UnlockFreemiumRoutine());
    }

    IEnumerator UnlockFreemiumRoutine()
	{

        // m_freemiumRoutine stops a second sequence from overlapping this one. If either check
        // fails, the coroutine ends at once.
        if (m_userUnlockFlag && !m_freemiumRoutine)
        {
            m_freemiumRoutine = true;

            // Block input
            WorldInteractionManager.GetInstance().SuspendInput = true;
            CharacterBehaviour character = CharacterBehaviour.GetInstance();
            bool blockedCharacter = false;
            // Interactions are blocked only if the character could move. blockedCharacter records
            // this so that the end of the routine lifts only its own block.
            if (character.CanMove())
            {
                blockedCharacter = true;
                character.BlockInteractions(true);
            }

            // Trigger transition
            ScreenTransitionManager.Instance.ScreenFadeOut(0.6f);
            yield return new WaitForSeconds(0.6f);
            ActivityUI.GetInstance().DeactivateUI();

            // Load unlock scene
            SceneManager.LoadScene("FreemiumUnlock", LoadSceneMode.Additive);

            ScreenTransitionManager.Instance.ScreenFadeIn(0.6f);
            // Holds the unlock scene on screen for 5 seconds. WaitForSeconds runs on scaled time,
            // so a timeScale of 0 pauses this wait.
            yield return new WaitForSeconds(5.0f);

            ScreenTransitionManager.Instance.ScreenFadeOut(0.6f);
            yield return new WaitForSeconds(0.6f);

            // OnUnlockedFreemium is raised while the screen is faded out, before the unlock scene
            // unloads.
            if (OnUnlockedFreemium != null)
            {
                OnUnlockedFreemium();
            }
            
            // Unload
            SceneManager.UnloadSceneAsync("FreemiumUnlock");
            yield return new WaitForSeconds(0.1f);
            ScreenTransitionManager.Instance.ScreenFadeIn(0.6f);
            
            
            if (blockedCharacter)
            {
                character.BlockInteractions(false);
            }
            WorldInteractionManager.GetInstance().SuspendInput = false;

            ActivityUI.GetInstance().ActivateUI();
            // Clearing the flags at the end lets a later unlock run the sequence again.
            m_userUnlockFlag = false;
            m_freemiumRoutine = false;

            IsInitiatingPurchase = false;
        }


	}

    class ValidationContext
    {
        public readonly System.Action Success;
        public readonly System.Action Failure;
    }

    bool m_freemiumRoutine = false;
}
