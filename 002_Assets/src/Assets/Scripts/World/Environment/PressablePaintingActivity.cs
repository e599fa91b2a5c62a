/*
 * Launches the painting scene when clicked. A guard flag lets StartActivity run only once until
 * EndActivity clears it. Each run saves tutorial state, moves and locks the character, suspends
 * world input and fades the background sound. It then loads the scene inside the transition's
 * callback.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class PressablePaintingActivity : PressableObject
{
    public override void Clicked()
    {
        base.Clicked();
        StartActivity();
    }

    bool activityStarted;
    public void StartActivity()
    {
        if (!activityStarted)
        {
            activityStarted = true;
            if (TutorialManager.Instance != null)
                TutorialManager.Instance.Serialize();

            var transitionManager = ScreenTransitionManager.Instance;
            var character = CharacterBehaviour.GetInstance();
            // The target is two units along the object's forward axis, e.g. an easel at (1,0,0)
            // facing +Z sends the character to (1,0,2).
            character.Move(transform.position + (transform.forward * 2), false); 
            character.BlockInteractions(true);
            WorldInteractionManager.GetInstance().SuspendInput = true;

            AudioManager.GetInstance().FadeOutBackgroundSound(2);

            transitionManager.Transition(2, 0.25f, delegate ()
            {				
				 Singleton<SceneTransitionManager>.Instance.SetContext(new EaselSceneTransitionContext());
				 SceneManager.LoadScene("PaintingActivity");
            }, ScreenTransitionManager.TransitionColors.Blue, "TransitionEasel");
        }       
    }

    public void EndActivity()
    {
        activityStarted = false;
    }
    
}
