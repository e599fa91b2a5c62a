/*
 * When applied, puts the character to sleep, marks the waking-up manager as sleeping, and starts
 * the day after a delay.
 */
using UnityEngine;

public class WakeUpSceneContext : SceneTransitionContext
{
    public override void Apply()
    {
        Debug.Log("WakeUpSceneContext::Apply");
        
        CharacterBehaviour.GetInstance().Sleep();
        GameObject.FindObjectOfType<WakingUpManager>()
            .SetSleepingState(WakingUpManager.SleepingState.Sleeping);

        TimeController.Instance.StartDayDelayed();
    }
}
