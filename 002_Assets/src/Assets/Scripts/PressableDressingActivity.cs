/*
 * Toggles a wardrobe dressing activity: the same Clicked call starts it or ends it, and
 * m_initialized records which. Starting suspends input until the character reaches the activity
 * spot, switches to the activity camera, makes cosmetic colliders that do not use the torso slot
 * clickable, points dragging at the far and near references, loads every inventory item into the
 * dressing manager, raises ActivityStarted and opens the wardrobe 2 s later. OpenDoor hands
 * Clicked to the activity UI, so the UI is what ends the activity. Ending reports equipped outfits
 * to analytics, walks to the exit spot, lerps the camera back, disables cosmetic colliders,
 * restores environment drag references, unloads the model, raises ActivityEnded and closes the
 * door 0.25 s later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PressableDressingActivity : PressableObject 
{
    [SerializeField] private string m_backgroundSound = string.Empty;

    [SerializeField] private Transform m_characterActivitySpot = null;
    [SerializeField] private Transform m_characterActivityExitSpot = null;
    [SerializeField] private WorldInteractionManager m_worldInteractionManager = null;
    [SerializeField] private Camera m_activityCamera = null;

    [SerializeField] private EnvironmentManager m_environmentManager = null;

    [SerializeField] private Transform m_farReference = null;
    [SerializeField] private Transform m_nearReference = null;

    [SerializeField] private DressingManager m_dressingManager = null;

    [SerializeField] private Animator m_wardrobeAnimator = null;
    [SerializeField] private AudioSource m_openAudio = null;
    [SerializeField] private AudioSource m_closeAudio = null;

    /// <summary>
    /// True while the activity runs; Clicked branches on it and flips it in each branch.
    /// </summary>
    private bool m_initialized = false;

    /// <summary>
    /// Reused buffer that is cleared and refilled from the inventory on every start.
    /// </summary>
    private List<ClothingItem> model = new List<ClothingItem>();

    public event Action ActivityStarted;
    public event Action ActivityEnded;

    public override void Clicked()
    {
        var character = CharacterBehaviour.GetInstance();
        var drag = FindObjectOfType<DragManager>();

        // Set means the activity is running, so this click ends it.
        if (m_initialized)
        {
            // Analytics are read before anything is unloaded, while the chosen cosmetics are still
            // equipped.
            UpdateAnalytics();

            character.BlockInteractions(false);
            character.Move(m_characterActivityExitSpot.position, false);
            // Reactivates this object, which the start branch deactivated.
            this.gameObject.SetActive(true);

            LerpCamera lerp = m_activityCamera.GetComponent<LerpCamera>();
            lerp.FromMyPositionToMain();
            // BackToMainCamera hands control back to the main camera once the lerp finishes, and
            // it unsubscribes itself.
            lerp.OnFinished += BackToMainCamera;
            character.HeadLookAt.Stop();
            
            // On exit every cosmetic collider is disabled, including torso items that were never
            // enabled.
            CosmeticEquipment[] eqs = character.GetComponentsInChildren<CosmeticEquipment>();
            for (int i = 0; i < eqs.Length; i++)
            {
                Collider collider = eqs[i].GetComponent<Collider>();
                if (collider != null)
                {
                    collider.enabled = false;
                }
            }

            LayerMasksDefinitions.GetInstance().interactionType = LayerMasksDefinitions.InteractionMask.CharacterAndObjects;

            // Drag references return to the current environment's midground and foreground,
            // replacing the far and near positions set at start.
            drag.SetReferences(m_environmentManager.CurrentEnvirontment.Midground, m_environmentManager.CurrentEnvirontment.Foreground);
            m_initialized = false;
            m_dressingManager.UnloadModel(2.0f);

            if (ActivityEnded != null)
            {
                ActivityEnded();
            }

            character.SuppressYawn = false;

            ActivityUI.GetInstance().ShowButtonCancel(false);
            // Interactions are blocked here and unblocked again by CloseDoor 0.25 s later.
            character.BlockInteractions(true);
            Invoke("CloseDoor", 0.25f);
        }
        else
        {
            Singleton<AnalyticsManager>.Instance.DressingBeginActivity();

            // Input stays suspended until ArrivedAtWardrobe runs on arrival.
            WorldInteractionManager.GetInstance().SuspendInput = true;
            character.SuppressYawn = true;

            // Subscribed before Move so the arrival event is caught.
            character.OnArrivedAtPosition += ArrivedAtWardrobe;
            character.Move(m_characterActivitySpot.position, false);

            character.BlockInteractions(true);
            // Removes any BackToMainCamera still pending from an earlier exit whose lerp had not
            // finished, so it cannot pull the camera back during this start.
            m_activityCamera.GetComponent<LerpCamera>().OnFinished -= BackToMainCamera;
            m_activityCamera.GetComponent<LerpCamera>().FromMainToMyPosition();
            CameraManager.GetInstance().SetCamera(m_activityCamera);
            this.gameObject.SetActive(false);

            CosmeticEquipment[] eqs = character.GetComponentsInChildren<CosmeticEquipment>();
            for (int i = 0; i < eqs.Length; i++)
            {
                // Only cosmetics that do not use the TORSO slot become clickable while dressing.
                if (!eqs[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.TORSO))
                {
                    Collider collider = eqs[i].GetComponent<Collider>();
                    if (collider != null)
                    {
                        collider.enabled = true;
                    }
                }
            }

            LayerMasksDefinitions.GetInstance().interactionType = LayerMasksDefinitions.InteractionMask.ObjectsOnly;

            drag.SetReferences(m_farReference.position, m_nearReference.position);
            // Set here so the next Clicked, whether from the UI or elsewhere, takes the exit
            // branch.
            m_initialized = true;

            model.Clear();
            Singleton<InventoryManager>.Instance.All(model);
            m_dressingManager.LoadModel(model);

            if (ActivityStarted != null)
            {
                ActivityStarted();
            }

            // The door opens 2 s after the start, and OpenDoor is also what shows the UI.
            Invoke("OpenDoor", 2.0f);
        }

        base.Clicked();
    }

    private void OpenDoor()
    {
        m_wardrobeAnimator.Play("WardrobeOpen");
        m_openAudio.Play();
        CharacterBehaviour.GetInstance().BlockInteractions(true);

        // The UI callback calls Clicked, which takes the exit branch because m_initialized is now
        // true.
        ActivityUI.GetInstance().ShowUI(() => Clicked());
        ActivityUI.GetInstance().ShowButtonCancel(true);
    }

    private void CloseDoor()
    {
        m_wardrobeAnimator.Play("WardrobeClose");
        m_closeAudio.Play();
        CharacterBehaviour.GetInstance().BlockInteractions(false);
    }

    private void UpdateAnalytics()
    {
        var character = CharacterBehaviour.GetInstance();
        var equipments = character.GetComponent<CosmeticEquipmentHolder>().GetEquippedCosmetics();
        foreach (var eq in equipments)
        {
            // Strips the "(CosmeticEquipment)" and "(Clone)" suffixes, so "Hat(Clone)" is reported
            // as "Hat".
            var name = eq.name.Replace("(CosmeticEquipment)", string.Empty).Replace("(Clone)", string.Empty);

            var equippedSlots = eq.GetSlotsUsed();
            // Sends one event per slot, so an item covering two slots is reported twice under the
            // same name.
            for (int i = 0; i < equippedSlots.Count; i++)
            {
                Singleton<AnalyticsManager>.Instance.DressingSelectOutfit(GetSlotName(equippedSlots[i]), name);
            }
        }

        // The completion event is sent after all the outfit events.
        Singleton<AnalyticsManager>.Instance.CompleteActivity();
    }

    /// <summary>
    /// Maps a slot to its analytics label; any value not listed falls through to "Unknown".
    /// </summary>
    private static string GetSlotName(CosmeticEquipment.CosmeticEquipmentSlotType type)
    {
        switch (type)
        {
            case CosmeticEquipment.CosmeticEquipmentSlotType.HEAD:
                return "Head";
            case CosmeticEquipment.CosmeticEquipmentSlotType.HAIR:
                return "Hair";
            case CosmeticEquipment.CosmeticEquipmentSlotType.HELMET:
                return "Helmet";
            case CosmeticEquipment.CosmeticEquipmentSlotType.FACIAL_HAIR:
                return "FacialHair";
            case CosmeticEquipment.CosmeticEquipmentSlotType.MOUTH:
                return "Mouth";
            case CosmeticEquipment.CosmeticEquipmentSlotType.EYES:
                return "Eyes";
            case CosmeticEquipment.CosmeticEquipmentSlotType.EARS:
                return "Ears";
            case CosmeticEquipment.CosmeticEquipmentSlotType.TORSO:
                return "Torso";
            case CosmeticEquipment.CosmeticEquipmentSlotType.SHOULDER_LEFT:
                return "ShoulderLeft";
            case CosmeticEquipment.CosmeticEquipmentSlotType.SHOULDER_RIGHT:
                return "ShoulderRight";
            case CosmeticEquipment.CosmeticEquipmentSlotType.BACK:
                return "Back";
            case CosmeticEquipment.CosmeticEquipmentSlotType.ARMS:
                return "Arms";
            case CosmeticEquipment.CosmeticEquipmentSlotType.ELBOW_LEFT:
                return "ElbowLeft";
            case CosmeticEquipment.CosmeticEquipmentSlotType.ELBOW_RIGHT:
                return "ElbowRight";
            case CosmeticEquipment.CosmeticEquipmentSlotType.BRACER_LEFT:
                return "BracerLeft";
            case CosmeticEquipment.CosmeticEquipmentSlotType.BRACER_RIGHT:
                return "BracerRight";
            case CosmeticEquipment.CosmeticEquipmentSlotType.HANDS:
                return "Hands";
            case CosmeticEquipment.CosmeticEquipmentSlotType.WEAPON_LEFT:
                return "WeaponLeft";
            case CosmeticEquipment.CosmeticEquipmentSlotType.WEAPON_RIGHT:
                return "WeaponRight";
            case CosmeticEquipment.CosmeticEquipmentSlotType.WAIST:
                return "Waist";
            case CosmeticEquipment.CosmeticEquipmentSlotType.LEGS:
                return "Legs";
            case CosmeticEquipment.CosmeticEquipmentSlotType.KNEE_LEFT:
                return "KneeLeft";
            case CosmeticEquipment.CosmeticEquipmentSlotType.KNEE_RIGHT:
                return "KneeRight";
            case CosmeticEquipment.CosmeticEquipmentSlotType.FEET:
                return "Feet";
        }

        return "Unknown";
    }

    private void ArrivedAtWardrobe(Transform nav, Vector3 pos)
    {
        // One-shot handler that removes itself so a later arrival does not unsuspend input.
        CharacterBehaviour.GetInstance().OnArrivedAtPosition -= ArrivedAtWardrobe;
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }

    private void BackToMainCamera()
    {
        CameraManager.GetInstance().ReturnToMainCamera();
        m_activityCamera.GetComponent<LerpCamera>().OnFinished -= BackToMainCamera;
    }
}
