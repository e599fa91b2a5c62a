/*
 * A daily delivery box that appears at each day start while the unlock cache holds items, and on
 * click turns one unlocked item into an inventory entry and a presentation. Clicking locks world
 * input, character movement and the environment; PresentItems then fades the screen, builds the
 * item's display object and hands it to a ParcelScreen. When that screen reports it is finished,
 * PresentationFinished tears everything down, unlocks the scene, plays any tutorial voice-over for
 * the day and has the character step forward and nod. Day end closes the lid animation ready for
 * the next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class DeliveryCrate : PressableObject
{
    [SerializeField]
    private EnvironmentManager m_environmentManager;
    [SerializeField]
    private NarratorManager m_narrator;
    [SerializeField]
    private CharacterBehaviour m_character;
    [SerializeField]
    private TutorialManager m_tutorialManager;

    [SerializeField]
    private Transform m_presentationTarget;

    [SerializeField]
    private Animator m_parcelAnimator;
    [SerializeField]
    private GameObject m_closedBox;
    [SerializeField]
    private GameObject m_openBox;

    [SerializeField]
    private Renderer[] m_closedBoxRenderers;
    [SerializeField]
    private Renderer[] m_openBoxRenderers;

    [SerializeField]
    private Color[] m_colorPrimary;
    [SerializeField]
    private Color[] m_colorSecondary;

    /// <summary>
    /// Index into m_colorPrimary chosen by RandomColors; PresentItems reuses it so the parcel
    /// screen's box matches the crate.
    /// </summary>
    private int randomColorIndex;

    /// <summary>
    /// Display objects for the current opening: filled by PresentItems, handed to the parcel screen
    /// and destroyed in PresentationFinished.
    /// </summary>
    private List<GameObject> itemsToPresent = new List<GameObject>();

    [SerializeField]
    private GameObject parcelScreenPrefab;
    GameObject parcelScreenGO;

    [SerializeField]
    private VoiceOverItemReference[] m_genericVoiceOverResponses;

    /// <summary>
    /// Read in pairs per tutorial day by PlayTutorialVO, so it needs at least six entries.
    /// </summary>
    [SerializeField]
    private VoiceOverItemReference[] m_tutorialResponses;

    void Awake()
    {
        // Subscribed in Awake rather than OnEnable so the handlers keep firing while the crate is
        // deactivated; CheckForDelivery is what reactivates it.
        TimeController.Instance.OnDayStarted += CheckForDelivery;
        TimeController.Instance.OnDayEnd += DayEnd;

        // An empty cache hides the crate at load, with its child models left in the opened state.
        if (UnlockManager.Instance.CacheCount <= 0)
        {
            gameObject.SetActive(false);
            m_closedBox.SetActive(false);
            m_openBox.SetActive(true);
        }
    }

    void OnDestroy()
    {
        TimeController.Instance.OnDayStarted -= CheckForDelivery;
        TimeController.Instance.OnDayEnd -= DayEnd;
    }

    void DayEnd(int day)
    {
        // Returns the lid animator to its closed state so the next delivery starts closed.
        m_parcelAnimator.Play("Closed");
        Reset();
    }

    void CheckForDelivery(int day)
    {
        // Runs on every day start: the crate shows a freshly tinted closed box when items are
        // waiting, otherwise it stays hidden.
        if (UnlockManager.Instance.CacheCount > 0)
        {
            gameObject.SetActive(true);
            RandomColors();
            m_closedBox.SetActive(true);
            m_openBox.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
            m_closedBox.SetActive(false);
            m_openBox.SetActive(true);
        }
    }

    private void RandomColors()
    {
        // Random.Range with int bounds excludes the maximum, so the index is 0 to Length − 1 and
        // the array must be non-empty. Renderer.material gives each renderer its own material
        // copy, so the shared asset is not tinted; both renderer sets get the same primary color.
        randomColorIndex = Random.Range(0, m_colorPrimary.Length);

        for (int i = 0; i < m_closedBoxRenderers.Length; i++)
        {
            m_closedBoxRenderers[i].material.color = m_colorPrimary[randomColorIndex];
        }

        for (int i = 0; i < m_openBoxRenderers.Length; i++)
        {
            m_openBoxRenderers[i].material.color = m_colorPrimary[randomColorIndex];
        }
    }

    public override void Clicked()
    {
        Debug.Log("DeliveryCrate - Clicked");

        // The open trigger fires whether or not anything is waiting; only the locking and the
        // presentation depend on the cache.
        if (UnlockManager.Instance.CacheCount > 0)
        {
            AnalyticsManager.Instance.EnvironmentOpenDelivery();            
            // Locking first suspends world input, so further presses are ignored while the
            // coroutine runs.
            SetEnvironment(true);
            StartCoroutine(PresentItems());
        }
        else
        {
            Debug.Log("VO: Narrator - Perhaps you should wait to see if Uncle Pilot brings you more gifts tomorrow.");
        }
        m_parcelAnimator.SetTrigger("Open");

        base.Clicked();
    }

	private IEnumerator PresentItems()
    {
        AudioManager.GetInstance().PlayBackgroundSound(GameConfigurationManager.Instance.Audio.Parcel.Next(), 2);
        itemsToPresent.Clear();

        UnlockItemExpression item = null;
        // At most one item is taken per opening; when none is available itemsToPresent stays empty
        // and the final else branch unlocks the environment again.
        if (UnlockManager.Instance.TryGetItem(out item))
        {
            //Save To Inventory and Create Prefab
            InventoryItem invItem = null;
            // The resource is loaded and instantiated before its type is examined, so items
            // without presentation logic are created and then destroyed below.
            var itemToPresent = Object.Instantiate(Resources.Load(item.Resource) as GameObject);
            bool hasPresentation = true;

            switch (item.ItemType)
            {
                case ItemType.Clothing:
                    var clothing = item as UnlockClothing;
                    invItem = new ClothingItem() { Resource = clothing.Resource, SlotType = clothing.SlotType };
                    break;
                case ItemType.Fish:
                    var fish = item as UnlockFishItem;
                    invItem = new FishActivityItem() { FishItemType = fish.FishItemType };
                    break;
                case ItemType.Toy:
                    var toy = item as UnlockToy;
                    invItem = new ToyItem() { ToyItemType = toy.ToyItemType };
                    break;
                case ItemType.SnuffyToy:
                    var snuffy = item as UnlockSnuffyToy;
                    invItem = new SnuffyToyItem() { SnuffyToyType = snuffy.SnuffyToyType, SnuffyToyMaterial = snuffy.SnuffyToyMaterial };
                    if (!string.IsNullOrEmpty(snuffy.SnuffyToyMaterial) && snuffy.SnuffyToyMaterial != "NONE")
                    {
                        var snuffyMaterial = Resources.Load<Material>(snuffy.SnuffyToyMaterial);
                        itemToPresent.GetComponent<MeshRenderer>().material = snuffyMaterial;
                    }
                    break;
                case ItemType.Bath:
                    // Bath items are told apart by runtime class name, so renaming UnlockBathToy
                    // or UnlockBubbleBath changes which branch runs.
                    switch (item.GetType().Name)
                    {
                        case "UnlockBathToy":
                            var bathtoy = item as UnlockBathToy;
                            invItem = new BathToyItem() {Prefab = bathtoy.Prefab};
                            break;
                        case "UnlockBubbleBath":
                            var bubblebath = item as UnlockBubbleBath;
                            invItem = new BubbleBathItem() { Color = bubblebath.Color };
                            switch (bubblebath.Color)
                            {
                                case BubbleBathColor.White:
                                    itemToPresent.GetComponent<MeshRenderer>().materials[0].color = BrandColors.White;
                                    break;
                                case BubbleBathColor.Red:
                                    itemToPresent.GetComponent<MeshRenderer>().materials[0].color = BrandColors.Red;
                                    break;
                                case BubbleBathColor.Green:
                                    itemToPresent.GetComponent<MeshRenderer>().materials[0].color = BrandColors.Green;
                                    break;
                            }
                            break;
                        default:
                            hasPresentation = false;
                            break;
                    }
                    break;
                case ItemType.Edible:
                    invItem = new EdibleItem() { Name = (item as UnlockEdible).Name };
                    break;
                case ItemType.Seed:
                    var seed = item as UnlockSeed;
                    invItem = new SeedItem() { SeedType = seed.SeedType };
                    // The tint goes on the first material of a SkinnedMeshRenderer, which the seed
                    // prefab must carry; unknown seed types fall back to white.
                    switch (seed.SeedType)
                    {
                        case "Carrot":
                            itemToPresent.GetComponent<SkinnedMeshRenderer>().materials[0].color = BrandColors.Orange;
                            break;
                        case "Sunflower":
                            itemToPresent.GetComponent<SkinnedMeshRenderer>().materials[0].color = BrandColors.Blue;
                            break;
                        case "Tulip":
                            itemToPresent.GetComponent<SkinnedMeshRenderer>().materials[0].color = BrandColors.Red;
                            break;
                        default:
                            itemToPresent.GetComponent<SkinnedMeshRenderer>().materials[0].color = BrandColors.White;
                            break;
                    }
                    // The prefab needs a direct child named exactly after the seed type; that
                    // child is the one switched on.
                    itemToPresent.transform.Find(seed.SeedType).gameObject.SetActive(true);
                    break;
            default:
                    hasPresentation = false;
                break;
            }

            if (hasPresentation)
            {
                // ScaleFactor multiplies the prefab's own scale; the object is kept inactive and
                // only queued for the parcel screen.
                itemToPresent.transform.localScale *= item.ScaleFactor;
                itemToPresent.SetActive(false);
                itemsToPresent.Add(itemToPresent);
            }
            else
            {
                Debug.Log(string.Format("DeliveryCrate::PresentItems - UnlockItemExpression '{0}' has no Presentation Logic defined.", item));
                Object.Destroy(itemToPresent);
            }

            // Inventory and unlock cache are saved right after the item is taken, whether or not a
            // presentation exists.
            InventoryManager.Instance.Add(invItem);
            InventoryManager.Instance.Serialize();
            UnlockManager.Instance.SerializeCache();
            UpdateTutorialFlags();
        }

        if (itemsToPresent.Count > 0)
        {
            VoiceOverItemReference iRef = null;
            // item is non-null here, because itemsToPresent was cleared above and only fills when
            // TryGetItem succeeded. An item's own voice-over wins; otherwise a random generic
            // response is used.
            if (!string.IsNullOrEmpty(item.VoiceOver))
            {
                iRef = new VoiceOverItemReference() { Reference = item.VoiceOver };
            }
            else
            {
                iRef = m_genericVoiceOverResponses[Random.Range(0, m_genericVoiceOverResponses.Length)];
            }
            // The wait matches the fade duration, so the parcel screen is created after the
            // fade-out has run.
            ScreenTransitionManager.Instance.ScreenFadeOut(0.67f, string.Empty);
            yield return new WaitForSeconds(0.67f);

            parcelScreenGO = UnityEngine.Object.Instantiate(parcelScreenPrefab);
            var parcelscreen = parcelScreenGO.GetComponent<ParcelScreen>();
            parcelscreen.itemsToPresent = itemsToPresent;
            parcelscreen.VoiceOver = iRef;
            parcelscreen.SetBoxColor(m_colorPrimary[randomColorIndex]);
            // Control returns through this listener; the crate stays locked until
            // PresentationFinished runs.
            parcelscreen.onPresentationFinished.AddListener(PresentationFinished);
        }
        else
        {
            SetEnvironment(false);
        }
    }

    public void PresentationFinished()
    {
        var parcelscreen = parcelScreenGO.GetComponent<ParcelScreen>();
        parcelscreen.onPresentationFinished.RemoveListener(PresentationFinished);

        Object.Destroy(parcelScreenGO);

        for (int i = 0; i < itemsToPresent.Count; i++)
        {
            if (itemsToPresent[i] != null)
            {
                Object.Destroy(itemsToPresent[i]);
            }
        }

        // Both models and the crate stay hidden until the next day start reactivates it through
        // CheckForDelivery.
        m_closedBox.SetActive(false);
        m_openBox.SetActive(false);

        this.gameObject.SetActive(false);

        ScreenTransitionManager.Instance.ScreenFadeIn(0.67f);

        // The voice-over length, 4 s on tutorial days and 0 otherwise, becomes the delay passed to
        // the ambient-audio release in SetEnvironment.
        var VOLength = PlayTutorialVO();

        SetEnvironment(false, VOLength);

        AudioManager.GetInstance().PlayBackgroundSound(GameConfigurationManager.Instance.Audio.Environment.Next(), 2);

        // The character walks one unit along world forward with interactions blocked;
        // PositiveFeedback fires on arrival.
        CharacterBehaviour.GetInstance().Move(CharacterBehaviour.GetInstance().transform.position + Vector3.forward, false);
        CharacterBehaviour.GetInstance().BlockInteractions(true);
        CharacterBehaviour.GetInstance().OnArrivedAtPosition += PositiveFeedback;
    }

    void PositiveFeedback(Transform nav, Vector3 dest)
    {
        // Unsubscribes itself so only this arrival triggers the nod; interactions are unblocked
        // half a second later.
        CharacterBehaviour.GetInstance().OnArrivedAtPosition -= PositiveFeedback;
        CharacterBehaviour.GetInstance().NodPositive();
        Invoke("UnblockCharacter", 0.5f);
    }

    void UnblockCharacter()
    {
        CharacterBehaviour.GetInstance().BlockInteractions(false);
    }

    private void UpdateTutorialFlags()
    {
        // Only days 1–3 set flags and save; any other day returns before Serialize.
        switch (TimeController.Instance.Day)
        {
            case 1:
                m_tutorialManager.KitchenUnlocked = true;
                m_tutorialManager.DayOneBoxOpened = true;
                break;
            case 2:
                m_tutorialManager.DayTwoBoxOpened = true;
                break;
            case 3:
                m_tutorialManager.DayThreeBoxOpened = true;
                m_tutorialManager.GardenUnlocked = true;
                break;
            default:
                return;
        }

        m_tutorialManager.Serialize();
    }

    private float PlayTutorialVO()
    {
        // Days 1–3 each play a pair from m_tutorialResponses (indices 0–1, 2–3, 4–5) and report 4
        // seconds; other days play nothing and return 0.
        switch (TimeController.Instance.Day)
        {
            case 1:
                m_narrator.StartDialog(m_tutorialResponses[0], m_tutorialResponses[1]);
                break;
            case 2:
                m_tutorialManager.FrontDoorUnlocked = true;
                m_narrator.StartDialog(m_tutorialResponses[2], m_tutorialResponses[3]);
                break;
            case 3:
                m_narrator.StartDialog(m_tutorialResponses[4], m_tutorialResponses[5]);
                break;
            default:
                return 0;
        }
        return 4;
    }

    private void SetEnvironment(bool locked, float delay = 0)
    {
        Debug.Log("Delivery Crate: Locked "+ locked);

        // The delay reaches only the audio suppression; movement, environment lock and world input
        // switch immediately. Passing true blocks WorldInteractionManager input, so no presses
        // reach pressables while locked.
        m_character.SuppressAmbientAudio(locked, delay);
        m_character.AllowMovement(!locked);
        m_environmentManager.LockEnvironment(locked);
        WorldInteractionManager.GetInstance().SuspendInput = locked;
    }
}
