/*
 * Holds the project's layer masks on a singleton and maps the configured interaction type to one
 * of them. GetInstance returns the first instance to wake; later ones only log a warning.
 */
using UnityEngine;

public class LayerMasksDefinitions : MonoBehaviour
{
    /// <summary>
    /// Each value selects one mask in GetInteractionMask.
    /// </summary>
    public enum InteractionMask { ObjectsOnly, CharacterAndObjects, CharacterAndDoors, CharacterAndObjectsButNoDoors };
    public InteractionMask interactionType = InteractionMask.CharacterAndObjects;

    private static LayerMasksDefinitions _instance;

    public LayerMask characterLayerMask;
    public LayerMask furnitureLayerMask;
    public LayerMask characterFurnitureLayerMask;
    public LayerMask environmentLayerMask;
    public LayerMask characterEnvironmentLayerMask;
    public LayerMask wallsLayerMask;
    public LayerMask floorLayerMask;
    public LayerMask interactiveLayerMask;
    public LayerMask interactiveAndCharacterLayerMask;
    public LayerMask characterAndDoorsLayerMask;
    public LayerMask interactiveAndCharacterButNoDoorsLayerMask;
    public LayerMask characterBodyLayerMask;

    public static LayerMasksDefinitions GetInstance()
    {
        return _instance;
    }

    public LayerMask GetInteractionMask()
    {
        switch (interactionType)
        {
            case InteractionMask.ObjectsOnly:
                return interactiveLayerMask;
            case InteractionMask.CharacterAndObjects:
                return interactiveAndCharacterLayerMask;
            case InteractionMask.CharacterAndDoors:
                return characterAndDoorsLayerMask;
            case InteractionMask.CharacterAndObjectsButNoDoors:
                return interactiveAndCharacterButNoDoorsLayerMask;
            default:
                // Unlisted values fall back to the character-and-objects mask, matching the
                // field's default.
                return interactiveAndCharacterLayerMask;
        }
    }

    void Awake()
    {
        // Later instances are ignored, so the first Awake decides which masks every caller sees.
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            Debug.LogWarning("There are multiple instances of LayerMasksDefinitions initializing. Only the first one will be considered.");
        }
    }
}
