/*
 * Spawns a character from the "Prefabs/Characters/Mum" resource when the environment manager
 * begins a transition into the kitchen environment, and destroys it when a transition ends
 * anywhere else. A click starts a red screen transition whose callback additively loads the baking
 * scene, moves into that scene's environment and locks it. The activity ends either from the
 * activity UI callback or five seconds after the baking manager reports completion. Ending runs a
 * reverse transition that tears the activity down, goes back to the environment saved at start and
 * unloads the scene, then resets the character animator 0.1 s later. m_previousEnv carries the
 * environment from StartActivity to EndActivity, so EndActivity depends on StartActivity having
 * run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PressableCookActivity : PressableObject 
{
    /// <summary>
    /// Environment that was current just before the activity's move; set in StartActivity and read
    /// back in EndActivity.
    /// </summary>
    private Environment m_previousEnv = null;

    [SerializeField] private string m_backgroundSound = string.Empty;
    [SerializeField] private EnvironmentManager m_environmentManager = null;

    [SerializeField] private Transform m_mumsPosition = null;
    [SerializeField] private Environment m_kitchenEnvironment = null;
    [SerializeField] private AudioClip[] m_mumAudioClips = null;

    /// <summary>
    /// Spawned instance; null means none exists, which the BeginTransition handler checks so it
    /// never spawns a second copy.
    /// </summary>
    private GameObject m_mum = null;

    private void Start()
    {
        m_environmentManager.BeginTransition += (EnvironmentTransitionEventArgs transition) =>
        {
            // Spawns only when the target is the kitchen and no instance is alive, so repeated
            // entries into the kitchen keep a single copy.
            if (transition.Environment == m_kitchenEnvironment && m_mum == null)
            {
                var mumResource = Resources.Load<GameObject>("Prefabs/Characters/Mum");
                m_mum = Instantiate(mumResource);
                m_mum.transform.position = m_mumsPosition.position;
                m_mum.transform.rotation = m_mumsPosition.rotation;

                m_mum.GetComponentInChildren<LookAtOverride>().LookAt(CharacterBehaviour.GetInstance().HeadLookAt.transform);
                // 1.5 s after spawning, MummyIdle may play one random clip.
                Invoke("MummyIdle", 1.5f);
            }
        };

        m_environmentManager.EndTransition += () =>
        {
            // Checked when a transition ends, against the environment that is now current, so
            // leaving the kitchen removes the instance; Unity's null check treats a destroyed
            // object as null, so a later kitchen entry spawns a fresh one.
            if (m_mum != null && m_environmentManager.CurrentEnvirontment != m_kitchenEnvironment)
            {
                Destroy(m_mum);
            }
        };
    } 

    private void MummyIdle()
    {
        // Range(0f, 10f) > 5f gives about an even chance of playing a clip; otherwise the call
        // does nothing.
        if (UnityEngine.Random.Range(0f,10f) > 5f && m_mum != null)
        {
            var audioSource = m_mum.GetComponent<AudioSource>();
            audioSource.clip = m_mumAudioClips[UnityEngine.Random.Range(0, m_mumAudioClips.Length)];
            audioSource.Play();
        }
    }

    private void Update()
    {
        // The 0 key calls Pressed, not Clicked, so it fires OnPressed and child presses but does
        // not start baking.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Alpha0))
        {
            Pressed();
        }
    }

    public override void Clicked()
    {
        Debug.Log("PressableCookActivity::Clicked - Tapped cake to start baking activity");

        base.Clicked();

        ScreenTransitionManager transition = ScreenTransitionManager.Instance;
        // StartActivity is started from the callback handed to the screen transition, so the scene
        // load happens when the transition invokes that callback.
        transition.Transition(0, 1, () => StartCoroutine(StartActivity(transition)), ScreenTransitionManager.TransitionColors.Red, "TransitionBaking");
    }
    
    private IEnumerator StartActivity(ScreenTransitionManager transition)
    {
        Debug.Log("PressableCookActivity::StartActivity - Started coroutine to load baking activity");

        var character = CharacterBehaviour.GetInstance();
        character.SuppressYawn = true;
        
        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Baking.Next(), 0f, 2f, 1.8f, 2f);
        SceneManager.LoadScene("ActivityBaking", LoadSceneMode.Additive);

        // An additive LoadScene finishes on a later frame, so this wait lets FindObjectOfType see
        // the BakingActivityManager from the new scene.
        yield return new WaitForSeconds(0.01f);

        BakingActivityManager activityKitchen = FindObjectOfType<BakingActivityManager>();
        // Completion schedules EndActivity with a delay instead of ending at once.
        activityKitchen.OnBakingComplete += InvokeEndActivity;

        // Captured before the move below, so EndActivity can return to the environment the player
        // came from.
        m_previousEnv = m_environmentManager.CurrentEnvirontment;

        Environment activityEnvironment = activityKitchen.GetComponent<Environment>();
        m_environmentManager.MoveToEnvironment(activityEnvironment);
        // The lock is released in EndActivity before the move back to m_previousEnv.
        m_environmentManager.LockEnvironment(true);

        ActivityUI activityUI = FindObjectOfType<ActivityUI>();
        // EndActivity is the UI's callback, the second way the activity can end.
        activityUI.ShowUI(EndActivity);
    }

    private void InvokeEndActivity()
    {
        // Waits 5 s after baking completes before ending.
        Invoke("EndActivity", 5);
    }

    private void EndActivity()
    {
        // CancelInvoke with no arguments clears every pending Invoke on this component, including
        // a queued EndActivity or MummyIdle, so an end already started from the UI is not repeated
        // by the timer.
        CancelInvoke();

        var character = CharacterBehaviour.GetInstance();
        ScreenTransitionManager transition = FindObjectOfType<ScreenTransitionManager>();
        BakingActivityManager activityKitchen = FindObjectOfType<BakingActivityManager>();
        // Unhooked so a later completion cannot schedule another end.
        activityKitchen.OnBakingComplete -= InvokeEndActivity;
        ActivityUI.GetInstance().ShowButtonCancel(false);
        ActivityUI.GetInstance().ShowButtonNext(false);

        transition.Transition(0, 1, () =>
        {
            AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Environment.Next(), 0f, 2f, 1.8f, 2f);

            // The exit narration only plays after the first tutorial day.
            if (TutorialManager.Instance.CurrentTutorialDay > 1)
            {
                NarratorManager.GetInstance().StartDialog(2f, character.AudioClips.Kitchen.BakingExitActivity.Pick());
            }

            // The manager is told to end before its object is destroyed.
            activityKitchen.EndActivity();
            DestroyImmediate(activityKitchen.gameObject);
            
            character.Idle();

            CameraManager.GetInstance().ReturnToMainCamera();
            // Unlocking comes before the move to m_previousEnv, the same order
            // PressableGoToEnvironment uses around its own move.
            m_environmentManager.LockEnvironment(false);
            character.AllowMovement(true);
            character.GetComponent<Collider>().enabled = true;
            m_environmentManager.MoveToEnvironment(m_previousEnv);

            SceneManager.UnloadScene("ActivityBaking");
            // The animator reset runs 0.1 s after the scene unload is requested.
            Invoke("DefaultController", 0.1f);
        }, ScreenTransitionManager.TransitionColors.Red, "TransitionHouse");
    }

    private void DefaultController()
    {
        Debug.Log("DefaultController");

        CharacterBehaviour.GetInstance().SetAnimator(CharacterBehaviour.AnimatorType.General);
        CharacterBehaviour.GetInstance().Idle();
        
        // Frees assets and memory left over from the unloaded baking scene.
        Resources.UnloadUnusedAssets();
        GC.Collect();

        // If input is still suspended at this point, it is re-enabled so the player is not left
        // without control.
        if (WorldInteractionManager.GetInstance().SuspendInput)
        {
            Debug.Log("Interrupted baking in a weird moment. Input is suspended. Unsuspending it.");
            AllowInput();
        }
    }

    private void AllowInput()
    {
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }
}
