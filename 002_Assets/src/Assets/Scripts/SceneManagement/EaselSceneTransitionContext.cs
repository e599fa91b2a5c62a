/*
 * Records at construction whether the toy chest is open. When applied, it restores input and
 * interactions, makes the living-room environment current, idles the character, reopens the chest
 * if it was open, and starts the next toy background track.
 */
using UnityEngine;

public class EaselSceneTransitionContext : SceneTransitionContext
{
    private bool chestOpen;

    public EaselSceneTransitionContext()
    {
        ToyChest chest = GameObject.FindObjectOfType<ToyChest>();
        // The constructor needs a ToyChest in the scene; its open state is captured here and
        // replayed in Apply.
        chestOpen = chest.IsOpen;
    }
    
    public override void Apply()
    {
        Debug.Log("Easel Scene Transition");
        
        Environment environment = GameObject.Find("Environments/FirstFloor/MiffyLivingRoom").GetComponent<Environment>();
        
        WorldInteractionManager.GetInstance().SuspendInput = false;
        CharacterBehaviour.GetInstance().BlockInteractions(false);
        EnvironmentManager.GetInstance().SetCurrentEnvironment(environment);
        CharacterBehaviour.GetInstance().Idle();

        if (chestOpen)
        {
            ToyChest chest = GameObject.FindObjectOfType<ToyChest>();
            chest.OpenChest(false);
        }
        
        AudioManager.GetInstance().PlayBackgroundSound(Singleton<GameConfigurationManager>.Instance.Audio.Toys.Next(), 2.0f);
    }
}
