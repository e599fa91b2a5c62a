/*
 * Runs the dressing activity: it fills two clothing carrousels from a list of clothing items, lets
 * the player pick a dress from the closet or pull a worn one off the character, and equips it when
 * it is released over the character. Selection and deselection come from the selection manager,
 * while drag and hold events from the input handler keep the pointer position that the release
 * raycast uses. A successful equip counts an action, hides the piece in the carrousels and
 * suspends world input briefly, and a piece pulled off the character that misses is thrown away
 * with a tween and destroyed. Carrousel 0 holds torso items and carrousel 1 holds head, hair,
 * helmet and back items. LoadModel fills them and UnloadModel clears them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DressingManager : MonoBehaviour
{
    [SerializeField]
    private SelectionManager m_selectionManager;
    [SerializeField]
    private DragManager m_dragManager;
    [SerializeField]
    private InputHandler m_inputHandler;

    // The currently selected dress
    private CosmeticEquipment m_selectedDress;

    // The pointers world space position
    private Vector2 m_pointerPosition;

    // The visual representation of the character's clothes
    [SerializeField]
    private CarrouselGroup m_carrousels;

    // Miffy
    private CharacterBehaviour m_character;

    // Audiosource to play when dressing miffy
    [SerializeField]
    private AudioSource m_equipDressAudio;

    // AudioSource to play when selecting a dress
    [SerializeField]
    private AudioSource m_selectedDressAudio;

    /// <summary>
    /// Number of successful equips since the last LoadModel. UnloadModel reports the end of the
    /// timed activity only when it is above zero.
    /// </summary>
    private int m_actionsPerformed;

    /// <summary>
    /// True between LoadModel and UnloadModel. The freemium unlock handler rebuilds the closet only
    /// while it is set.
    /// </summary>
    private bool loaded;

    /// <summary>
    /// OnSelectedDressable fires for closet picks and OnDeselectedDressable for every release of a
    /// selected dress. OnDressedCharacter and OnUndressedCharacter fire on equipping and on pulling
    /// a piece off the character.
    /// </summary>
    public event DressableSelectionHandler OnSelectedDressable;
    public event DressableSelectionHandler OnDeselectedDressable;
    public event DressableCharacterHandler OnDressedCharacter;
    public event DressableCharacterHandler OnUndressedCharacter;

    // Use this for initialization
    void Start()
    {
        //Subscribe to the events exposed by the input component to keep the pointerPosition updated.
        m_inputHandler.OnDragged += delegate (Vector2 position, Vector2 delta) { UpdatePointer(position); };
        // Hold events also report a position, so a press without movement still leaves a current
        // pointer for the release raycast.
        m_inputHandler.OnHold += UpdatePointer;

        // Subscribe to selectionManager events.
        m_selectionManager.OnSelectedObject += SelectDress;
        m_selectionManager.OnDeselectedObject += DeselectDress;

        m_character = CharacterBehaviour.GetInstance();
        // Whenever the character loses a cosmetic, by unequip or by disable, its view object is
        // shown again in every carrousel.
        m_character.GetComponent<CosmeticEquipmentHolder>().OnUnequippedCosmetic += delegate (CosmeticEquipment cosmetic)
        {
            foreach (var carrousel in m_carrousels.Carrousels)
            {
                carrousel.UnhideViewObject(cosmetic.gameObject);
            }
        };

        m_character.GetComponent<CosmeticEquipmentHolder>().OnDisabledCosmetic += delegate (CosmeticEquipment cosmetic)
        {
            foreach (var carrousel in m_carrousels.Carrousels)
            {
                carrousel.UnhideViewObject(cosmetic.gameObject);
            }
        };

        // The unlock event is only needed while freemium content is still locked.
        if (IAPManager.Freemium && !IAPManager.FreemiumUnlocked)
        {
            IAPManager.Instance.OnUnlockedFreemium += IAPManager_OnUnlockedFreemium;
        }
    }

    private void OnDestroy()
    {
        // Removing a handler that was never added is a no-op for a C# event, so this runs whether
        // or not Start subscribed.
        IAPManager.Instance.OnUnlockedFreemium -= IAPManager_OnUnlockedFreemium;
    }

    private void IAPManager_OnUnlockedFreemium()
    {
        // Rebuilds the closet only while it is open. It clears the carrousels with no delay and
        // reloads every inventory item, so LoadModel sees the new unlocked state.
        if (loaded)
        {
            UnloadModel(0.0f);

            var items = new List<ClothingItem>();
            InventoryManager.Instance.All(items);
            LoadModel(items);
        }
    }

    public delegate void DressableCharacterHandler(CosmeticEquipmentHolder character, CosmeticEquipment dreassableObject);

    public delegate void DressableSelectionHandler(CosmeticEquipment dressable);

    // When selecting a dress
    private void SelectDress(SelectableObject selectable, Vector3 pressedPosition)
    {
        // Objects without a CosmeticEquipment component are ignored entirely.
        CosmeticEquipment dress = selectable.GetComponent<CosmeticEquipment>();

        if (dress != null)
        {
            m_character.HeadLookAt.LookAt(dress.transform);

            CosmeticEquipmentHolder currentHolder = dress.GetCosmeticHolder();
            // A non-null holder means the piece is being worn. It is taken off and dragged
            // straight away instead of being announced as a closet pick.
            if (currentHolder != null)
            {
                // Take off cosmetic from holder
                currentHolder.Unequip(dress);

                m_selectedDress = dress;

                // Drag it
                m_dragManager.DragObject(m_selectedDress.GetComponent<DraggableObject>());

                // The holder is read again after Unequip and passed to listeners together with the
                // dress.
                if (OnUndressedCharacter != null)
                {
                    OnUndressedCharacter(dress.GetCosmeticHolder(), dress);
                }

                foreach (var carrousel in m_carrousels.Carrousels)
                {
                    carrousel.UnhideViewObject(m_selectedDress.gameObject);
                }
            }
            else
            {
                // A closet piece is only recorded and announced here. Equipping happens in
                // DeselectDress when it is released over the character.
                m_selectedDress = dress;

                if (OnSelectedDressable != null)
                {
                    OnSelectedDressable(m_selectedDress);
                }

                // Play audio
                m_selectedDressAudio.Play();
            }
        }
    }

    // When deselecting the currently selected dress
    private void DeselectDress(SelectableObject selectable, Vector3 pressedPosition)
    {
        // Acts only when SelectDress recorded a dress, so releases of other objects have no
        // effect.
        if (m_selectedDress != null)
        {
            m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);
            // The ray starts at the last pointer position from drag or hold events and is cast at
            // most 100 units, against the character layer only.
            Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(m_pointerPosition);
            RaycastHit hit;
            // Captured before equipping, so it tells whether the dress was pulled from the
            // character rather than taken from the closet.
            bool hadActiveHolder = m_selectedDress.GetCosmeticHolder() != null;
            bool hit_cosmetic = false;

            //If the ray hits Miffy
            if (Physics.Raycast(ray, out hit, 100, LayerMasksDefinitions.GetInstance().characterLayerMask))
            {
                //Equip cosmetic on the cosmetic holder
                CosmeticEquipmentHolder cosmeticHolder = hit.transform.GetComponent<CosmeticEquipmentHolder>();
                if (cosmeticHolder != null)
                {
                    // A null result skips the whole equip branch, so the release is handled like a
                    // miss.
                    CosmeticEquipment equipped = cosmeticHolder.EquipCosmetic(m_selectedDress);
                    if (equipped != null)
                    {

                        // Pieces that occupy the torso slot lose their collider once equipped.
                        if (equipped.GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.TORSO))
                        {
                            Collider coll = equipped.GetComponent<Collider>();
                            if (coll != null)
                            {
                                UnityEngine.Object.Destroy(coll);
                            }
                        }

                        // Play effect sound when dressing Miffy
                        m_equipDressAudio.Play();

                        // Counted so that UnloadModel knows the session had at least one real
                        // action.
                        m_actionsPerformed++;
                        // Stop animations
                        Tweens.StopTweens(m_selectedDress.transform);
                        // The dragged object is hidden rather than left in the scene. If it was
                        // pulled from the character, it is destroyed further down.
                        m_selectedDress.gameObject.SetActive(false);

                        hit_cosmetic = true;

                        if (OnDressedCharacter != null)
                        {
                            OnDressedCharacter(cosmeticHolder, m_selectedDress);
                        }

                        // World input stays suspended for 1.2 seconds. Invoke finds the method by
                        // its name string, so renaming UnpauseInput would stop the unpause.
                        PauseInput();

                        Invoke("UnpauseInput", 1.2f);

                        foreach (var carrousel in m_carrousels.Carrousels)
                        {
                            // Carrousels match view objects by name, so the equipped piece
                            // disappears from the closet.
                            carrousel.HideViewObject(m_selectedDress.gameObject.name);
                        }
                    }
                }
            }

            //If the dress still had a holder when released, it is either removed or dropped back to the closet by tweening it a bit in the air.
            if (hadActiveHolder)
            {
                // Closet pieces skip this block and are not destroyed here. Only pieces taken from
                // the character are disposed of.
                if (hit_cosmetic)
                {
                    // Destroy source game object immediately.
                    UnityEngine.Object.DestroyImmediate(m_selectedDress.gameObject, false);
                }
                else
                {
                    // A worn piece released anywhere but on the character is thrown along its
                    // drag. The target is its position plus the drag delta times 50, plus 2 on z.
                    // For example, a delta of (0.1, 0.02, 0) gives an offset of (5, 1, 2). The
                    // object reaches it in 1 second and is then destroyed.
                    var item = m_selectedDress.transform;
                    var draggable = m_selectedDress.GetComponent<DraggableObject>();

                    // Item is destroyed when put back to closet with tween animation
                    Tweens.PlayTweenPositionWithGravity(item, item.position + (draggable.GetDelta() * 50f) + new Vector3(0.0f, 0.0f, 2.0f), 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad, () =>
                    {
                        UnityEngine.Object.DestroyImmediate(item.gameObject, false);
                    });
                }
            }


            // Raised on every release, whether the dress was equipped, thrown away or missed.
            if (OnDeselectedDressable != null)
            {
                OnDeselectedDressable(m_selectedDress);
            }

            // Cleared so that a later deselect without a new selection does nothing.
            m_selectedDress = null;
        }
    }

    private void PauseInput()
    {
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    /// <summary>
    /// Called by name through Invoke from DeselectDress and UnloadModel.
    /// </summary>
    private void UnpauseInput()
    {
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }

    //Updates the pointer's position.
    private void UpdatePointer(Vector2 position)
    {
        m_pointerPosition = position;
    }

    // send in list of clothing items to be tried on
    public void LoadModel(List<ClothingItem> items)
    {
        // In freemium mode, the first locked torso item and the first locked head, hair, helmet or
        // back item get the Locked flag of their loaded resource set to whether freemium is still
        // locked.
        if (IAPManager.Freemium)
        {
            // Index 0 tracks torso and index 1 the head group. For example, locked items Torso A,
            // Torso B and Hair C mark A, skip B, mark C, and then the loop stops because both
            // flags are set.
            var checkedItems = new bool[2];
            var lecked = !IAPManager.FreemiumUnlocked;
            foreach (var item in items)
            {
                if (item.FreemiumLocked)
                {
                    // A continue inside the switch moves on to the next item. Locked items of any
                    // other slot type match no case and have their flag set as well.
                    switch (item.SlotType)
                    {
                        case ClothingItemSlotType.Head:
                        case ClothingItemSlotType.Hair:
                        case ClothingItemSlotType.Helmet:
                        case ClothingItemSlotType.Back:
                            if (checkedItems[1])
                            {
                                continue;
                            }
                            checkedItems[1] = true;
                            break;
                        case ClothingItemSlotType.Torso:
                            if (checkedItems[0])
                            {
                                continue;
                            }
                            checkedItems[0] = true;
                            break;
                    }


                    // Resources.Load returns the loaded asset itself, not a scene instance, so the
                    // flag is set on that asset.
                    var dress = Resources.Load<CosmeticEquipment>(item.Resource);
                    dress.Locked = lecked;

                    if (checkedItems[0] && checkedItems[1])
                    {
                        break;
                    }
                }
            }
        }

        // While freemium is locked, each carrousel gets only one locked item. Later locked items
        // of the same group hit the break, which only leaves the switch, so they are not added.
        var lockedModelLoaded = new bool[2];

        // Starts a fresh action count for this dressing session.
        m_actionsPerformed = 0;

        // Both carrousels are bracketed by BeginUpdateModel and EndUpdateModel around the batch of
        // UpdateModel calls.
        m_carrousels.Carrousels[0].BeginUpdateModel();
        m_carrousels.Carrousels[1].BeginUpdateModel();

        for (var i = 0; i < items.Count; ++i)
        {
            var item = items[i];

            // Each item is wrapped on its own, so a resource that fails is logged while the rest
            // still load and EndUpdateModel still runs.
            try
            {
                switch (item.SlotType)
                {
                    case ClothingItemSlotType.Head:
                    case ClothingItemSlotType.Hair:
                    case ClothingItemSlotType.Helmet:
                    case ClothingItemSlotType.Back:
                        if (item.FreemiumLocked && !IAPManager.FreemiumUnlocked)
                        {
                            if (lockedModelLoaded[1])
                            {
                                break;
                            }
                            lockedModelLoaded[1] = true;
                        }
                        m_carrousels.Carrousels[1].UpdateModel(item.Resource);
                        break;
                    case ClothingItemSlotType.Torso:
                        if (item.FreemiumLocked && !IAPManager.FreemiumUnlocked)
                        {
                            if (lockedModelLoaded[0])
                            {
                                break;
                            }
                            lockedModelLoaded[0] = true;
                        }
                        m_carrousels.Carrousels[0].UpdateModel(item.Resource);
                        break;
                    default:
                        Debug.Log(String.Format("DressingManager::UpdateModel - An unsupported SlotType was encountered '{0}' - Ignoring!", item.SlotType));
                        continue;
                }
            }
            catch (Exception ex)
            {
                Debug.Log(String.Format("DressingManager::UpdateModel - An unhandled exception of type '{0}' occured trying to instantiate '{1}'.", ex.GetType(), item.Resource));
                Debug.LogException(ex);
            }
        }

        m_carrousels.Carrousels[0].EndUpdateModel();
        m_carrousels.Carrousels[1].EndUpdateModel();

        //Hide the currently used cosmetics before starting the dressing process.
        var currentlyUsedClothes = m_character.GetComponent<CosmeticEquipmentHolder>().GetActiveCosmetics();

        var hadTorsoCosmetics = false;

        for (var i = 0; i < currentlyUsedClothes.Count; i++)
        {
            if (currentlyUsedClothes[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.TORSO))
            {
                hadTorsoCosmetics = true;
            }

            // Worn pieces can carry a doubled clone suffix. Collapsing it, for example
            // "Dress(Clone)(Clone)" to "Dress(Clone)", gives the name that is hidden in both
            // carrousels.
            m_carrousels.Carrousels[0].HideViewObject(currentlyUsedClothes[i].name.Replace("(Clone)(Clone)", "(Clone)"));
            m_carrousels.Carrousels[1].HideViewObject(currentlyUsedClothes[i].name.Replace("(Clone)(Clone)", "(Clone)"));
        }

        // If no worn piece uses the torso slot, the standard dress entry is hidden in the torso
        // carrousel instead.
        if (!hadTorsoCosmetics)
        {
            m_carrousels.Carrousels[0].HideViewObject("StandardDress(Clone)");
        }

        loaded = true;
    }

    /**
     * Completely removes all the dresses in the closet.
     */
    public void UnloadModel(float delay)
    {
        // The activity is reported to TimeController only if at least one dress was equipped since
        // LoadModel.
        if (m_actionsPerformed > 0)
        {
            TimeController.Instance.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.DressingActivityModifier);
        }

        for (var i = 0; i < m_carrousels.Carrousels.Count; ++i)
        {
            // Each carrousel clears over the given delay, and input stays suspended for the same
            // time. With the delay of 0 used by the freemium reload, Invoke runs the unpause on a
            // later frame.
            m_carrousels.Carrousels[i].Clear(delay);
        }

        PauseInput();

        Invoke("UnpauseInput", delay);

        loaded = false;
    }
}
