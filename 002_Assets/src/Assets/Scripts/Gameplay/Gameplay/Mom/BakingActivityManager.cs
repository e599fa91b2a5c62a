/*
 * Runs a kitchen baking minigame as a sequence of BakingState stages. The player drops eggs, milk,
 * flour and optional cocoa or inventory extras into a bowl, the character stirs and pours the mix
 * into a tin, Mum bakes it in a scripted sequence, and then the cake is iced, topped, sliced and
 * eaten. Start attaches closures to every draggable and recipient in the scene. DroppedInBowl is
 * the hub: it records each ingredient, recolours renderers, and moves from DroppingIngredients to
 * Mixing once the main-ingredient bit field is full. Later stages chain through Invoke timers and
 * coroutines, with m_state gating what the handlers do. EndActivity must be called to cancel
 * pending timers and coroutines, detach input handlers, restore the character and update inventory
 * and time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class BakingActivityManager : MonoBehaviour {

    /// <summary>
    /// Bit flags combined with |= as each main ingredient lands, so the order of adding them does
    /// not matter and repeats change nothing. For example, Eggs then Flour gives 1|4 = 5, and
    /// adding Milk gives 7, which equals All and starts mixing.
    /// </summary>
    [Flags]
    private enum MainIngredients {
        None = (0 << 0),
        Eggs = (1 << 0), // 1
        Milk = (1 << 1), // 2
        Flour = (1 << 2), // 4
        All = (Eggs | Milk | Flour) // 7
    }
    /// <summary>
    /// Stages advance in declaration order: Mixing, PostMixingRoutine, PrepareToDropMixtureInTin,
    /// Bake, the PrepareIcing tween callback, FinishCakeButton and Serve each write the next value
    /// into m_state.
    /// </summary>
    public enum BakingState {
        DroppingIngredients,
        Mixing,
        PostMixing,
        DroppingMixture,
        Baking,
        Icing,
        Toppings,
        Served
    }

    /// <summary>
    /// Raised by EatSlice once the remaining-slice counter reaches zero or below.
    /// </summary>
    public event Action OnBakingComplete;

    private float m_mixingDuration = 10.0f;
    /// <summary>
    /// Minimum seconds between accepted taps, enforced by CanTapOnIngredient; the timestamp below
    /// is shared by every ingredient, so a tap on one item also blocks taps on the others for this
    /// long.
    /// </summary>
    private float m_tapOnIngredientInterval = 0.5f;
    private float m_lastTapOnIngredient;
    /// <summary>
    /// Index into m_eggs of the egg currently held, or -1; PostMixingRoutine uses it to force that
    /// egg to be released when mixing ends.
    /// </summary>
    private int m_currentDraggableEggIndex = -1;

    private MainIngredients m_ingredients; // bit field containing the main ingredients
    private Ingredient m_usedToppingIngredient;

    public Color m_standardCakeColor;
    public Color m_chocolateCakeColor;
    /// <summary>
    /// Current batter colour, switched to chocolate by SetChocolateCake and used as the fallback
    /// fill colour in UpdateFillPieces.
    /// </summary>
    private Color m_cakeColor;

    public Recipient m_bowlRecipient;
    public Animator m_bowlAnimator;
    public Animator m_mixturelAnimator;

    public Recipient m_cakeRecipient;

    private CharacterBehaviour m_character;

    public List<Renderer> m_cakeRenderers;
    public List<Renderer> m_wholeCakeIcingRenderers;
    public List<Renderer> m_icingRenderers;
    public List<Renderer> m_fillPiecesRenderers;

    public Transform m_mixtureGroup;
    public Transform m_decorationGroup;
    public Transform m_icingGroup;
    public Transform m_toppingGroup;

    public Transform m_chairPosition;
    public Transform m_chairClimbPosition;

    public Transform m_tinTransform;
    public Transform m_ovenTransform;
    public Transform m_ovenDoorTransform;
    public Transform m_plateTransform;
    public Transform m_platePosition;

    public Transform m_mixtureTransform;
    public Transform m_tinMixturePosition;
    public Transform m_tinPickUpPosition;
    public Transform m_tinPouringPosition;

    public Transform m_raisingDough;

    public Camera m_tableCamera;
    public Camera m_ovenCamera;

    /// <summary>
    /// Number of icing passes applied so far; its parity chooses which whole-cake icing renderer to
    /// recolour and which re-icing animation to play.
    /// </summary>
    private int m_icedCake;

    /// <summary>
    /// Pouring input state, written by the PouringMixture input handlers and read every frame by
    /// PouringOnTinRoutine; pouringProgress is clamped to 0..1.
    /// </summary>
    private Vector2 pouringPressPosition;
    private Vector2 pouringDragPosition;
    private bool pouringInput;
    private float pouringProgress;

    private InputHandler m_inputHandler;

    public DraggableObject m_flourBag;
    public Animator m_flourBagAnimator;
    public ParticleSystem[] m_flourParticles;
    public Transform m_flourPouringPosition;

    public DraggableObject m_cocoaBag;
    public Animator m_cocoaBagAnimator;
    public ParticleSystem[] m_cocoaParticles;
    public Transform m_cocoaPouringPosition;

    public DraggableObject m_milkBox;
    public ParticleSystem[] m_milkParticles;
    public Transform m_milkPouringPosition;
    public Animator m_milkFlowAnimator;

    private int m_eggCount;
    public Transform m_eggBox;
    public IngredientView[] m_eggs;

    public GameObject m_cakeWhole;
    public GameObject m_cakeSliced;
    public DraggableObject[] m_slices;
    public Animator m_cakeWholeAnimator;

    public Renderer[] m_sliceRenderers;
    public DraggableObject[] m_icings;

    public Color[] m_icingColors;
    /// <summary>
    /// Overwritten in Start with each piping bag's resting local position, parallel to m_icings;
    /// m_icingColors is indexed the same way.
    /// </summary>
    public Vector3[] m_icingPositions;

    public Transform m_spoon;
    /// <summary>
    /// Overwritten in Start with the spoon's world position and angles, used as the spoon's resting
    /// pose when stirring stops.
    /// </summary>
    public Vector3 m_spoonPosition;
    public Vector3 m_spoonEuler;

    public Animator m_mumAnimator;
    private Transform m_mumTransform;
    public Transform m_mumFaceTransform;
    public Transform m_mumHand;
    private LookAtOverride m_mumLookAt;

    public Transform m_mumPickTrayPosition;
    public Transform m_mumPutInOvenPosition;

    public Transform[] m_extraIngredientPivots;
    public Transform m_extraIngredientsGroup;
    public Transform[] m_toppingIngredientsPivots;
    public Transform[] m_cakeToppingPivots;

    public Transform m_rubishPosition;

    /// <summary>
    /// Unique list of every ingredient that reached the bowl; it drives the mixing-complete count,
    /// analytics in Serve and inventory removal in EndActivity.
    /// </summary>
    public List<Ingredient> m_usedIngredients = new List<Ingredient>();
    public List<Ingredient> m_standardCakeIngredients = new List<Ingredient>();
    /// <summary>
    /// Filled in Start from the player's inventory; an ingredient marked both as filling and as
    /// topping lands in both lists.
    /// </summary>
    public List<Ingredient> m_extraIngredients = new List<Ingredient>();
    public List<Ingredient> m_toppingIngredients = new List<Ingredient>();

    // Sounds for all actions
    public AudioClip[] m_eggCrackAudio;
    public AudioClip m_icingBagAudio;
    public AudioClip m_milkPouringAudio;
    public AudioClip m_flourPouringAudio;
    public AudioClip m_ovenSequenceAudio;
    public AudioClip m_stirringAudio;
    public AudioClip m_putCakeTinDownAudio;
    public AudioClip m_itemsAppearAudio;
    public AudioClip m_itemPlaceInBowlAudio;
    public AudioClip m_itemPlaceOnCake;
    public AudioClip m_pouringMixAudio;
    public AudioClip[] m_mumHummingAudio;
    public AudioClip[] m_mumAcknowledgeAudio;
    /// <summary>
    /// Sources 0 and 1 alternate for one-shot effects via (m_audioSourceIndex + 1) % 2, while
    /// source 2 carries the looping stirring and icing sounds, so at least three sources must be
    /// assigned.
    /// </summary>
    public AudioSource[] m_audioSources;

    private int m_audioSourceIndex;
    private Vector3 m_extraIngredientsGroupPosition;
    private Ingredient flourIngredient;
    private Ingredient cocoaIngredient;
    private Ingredient milkIngredient;

    private bool m_icingCake;

    [SerializeField]
    private GameObject[] m_ovenGloves;

    /// <summary>
    /// Time.time at which milk started pouring, used to delay DiscardMilk so the box finishes
    /// pouring before it flies away.
    /// </summary>
    private float m_pouredMilkTime;
    private bool m_pouredMilk;
    private bool m_pouredFlour;
    private int m_slicesRemaining;
    /// <summary>
    /// Counts player actions (pours, cracked eggs, cocoa); EndActivity only charges activity time
    /// through TimeController when this is above zero, except on the first tutorial day.
    /// </summary>
    private int m_actionsPerformed;

    /// <summary>
    /// Set by Serve; EndActivity removes used ingredients from the inventory only when this is
    /// true.
    /// </summary>
    private bool m_updateInventory;
    private ActivityUI m_activityUI;

    [SerializeField]
    private EatEffect m_icingEffectPrefab;

    [SerializeField]
    private Renderer[] m_mumHandsRenderers;

    public BakingState m_state;

    private bool m_playToppingChime;
    private bool m_analyticsTracked;

    /// <summary>
    /// Runs before Start and resets every cake renderer to the standard colour, so a chocolate tint
    /// from an earlier pass does not carry over; the mixing props are shown and the decoration
    /// props hidden.
    /// </summary>
    void Awake() {
        m_inputHandler = InputHandler.GetInstance();
        m_character = CharacterBehaviour.GetInstance();

        for (int i = 0; i < m_cakeRenderers.Count; ++i) {
            m_cakeRenderers[i].material.color = m_standardCakeColor;
        }

        m_mixtureGroup.gameObject.SetActive(true);
        m_decorationGroup.gameObject.SetActive(false);
    }

    // Use this for initialization
    void Start() {
        Singleton<AnalyticsManager>.Instance.BakingBeginActivity();

        m_character.SetAnimator(CharacterBehaviour.AnimatorType.Baking);

        // Clearing the bit field here means mixing only starts after all three main ingredients
        // are dropped in this session.
        m_ingredients = MainIngredients.None;

        m_eggCount = 0;

        m_activityUI = ActivityUI.GetInstance();
        m_activityUI.ShowButtonNext(false);
        m_activityUI.ShowButtonCancel(false);

        m_updateInventory = false;

        m_extraIngredientsGroupPosition = m_extraIngredientsGroup.position;
        // Hides the extra-ingredient tray 1 unit down and 5 units back; Mixing tweens it back to
        // the saved position on the first mixing pass.
        m_extraIngredientsGroup.position = m_extraIngredientsGroupPosition + new Vector3(0, -1, 5);

        flourIngredient = ItemsDefinitions.GetInstance().GetCookingIngredient("Flour");
        cocoaIngredient = ItemsDefinitions.GetInstance().GetCookingIngredient("Chocolate");
        milkIngredient = ItemsDefinitions.GetInstance().GetCookingIngredient("Milk");

        // Starting positions captured here are the targets the release closures below return the
        // props to.
        Vector3 flourPosition = m_flourBag.transform.position; // default position of the bag of flour
        Vector3 cocoaPosition = m_cocoaBag.transform.position; // default position of the cocoa box
        Vector3 milkPosition = m_milkBox.transform.position; // default position of the milk box

        // Unlike flour and milk, the cocoa-poured flag lives only in this closure; PourCocoa has
        // no guard of its own, so every call site must check this flag.
        bool pouredCocoa = false;

        m_flourBag.OnPressed += delegate () {
            m_character.HeadLookAt.LookAt(m_flourBag.Target);
        };

        // Once flour has been poured, letting go sends the bag to the rubbish point; otherwise it
        // returns to its shelf position over half a second.
        m_flourBag.OnReleased += delegate () {
            if (m_pouredFlour) {
                Tweens.PlayTweenPosition(m_flourBag.transform, m_rubishPosition.position, 0.0f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_flourBag.transform, Vector3.zero, 1.0f, Tweens.EasingMode.outQuad);
            } else {
                Tweens.PlayTweenPosition(m_flourBag.transform, flourPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_flourBag.transform, Vector3.zero, 0.5f, Tweens.EasingMode.outQuad);
            }

            m_character.HeadLookAt.Stop();
        };

        // A tap pours straight away; the throw to the rubbish point is delayed 1.1 seconds so the
        // pouring pose set by PourFlour plays first.
        m_flourBag.OnClicked += () => {
            if (!m_pouredFlour) {
                if (CanTapOnIngredient()) {
                    Tweens.StopTweens(m_flourBag.transform);
                    PourFlour();
                    Tweens.PlayTweenPosition(m_flourBag.transform, m_rubishPosition.position, 1.1f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                    Tweens.PlayTweenLocalRotation(m_flourBag.transform, Vector3.zero, 1.1f, 1.0f, Tweens.EasingMode.outQuad);
                }
            }
        };

        // Frame time spent dragging the bag after flour is poured; past one second the drag is
        // forcibly released, which sends the bag to the rubbish point. The timer is not reset.
        float flourDragTimer = 0.0f;

        m_flourBag.OnDragged += (Vector3 p, Vector3 d) => {
            if (m_pouredFlour) {
                flourDragTimer += Time.deltaTime;

                if (flourDragTimer > 1.0f) {
                    m_flourBag.Released();
                }
            }
        };

        // The cocoa box lid half-opens while held and closes on release; PourCocoa triggers it
        // fully open.
        m_cocoaBag.OnPressed += () => {
            m_cocoaBagAnimator.SetTrigger("HalfOpen");
            m_character.HeadLookAt.LookAt(m_cocoaBag.Target);
        };

        m_cocoaBag.OnReleased += () => {
            m_cocoaBagAnimator.SetTrigger("Close");
            if (pouredCocoa) {
                Tweens.PlayTweenPosition(m_cocoaBag.transform, m_rubishPosition.position, 0.0f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_cocoaBag.transform, Vector3.zero, 1.0f, Tweens.EasingMode.outQuad);
            } else {
                Tweens.PlayTweenPosition(m_cocoaBag.transform, cocoaPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_cocoaBag.transform, Vector3.zero, 0.5f, Tweens.EasingMode.outQuad);
            }

            m_character.HeadLookAt.Stop();
        };

        m_cocoaBag.OnClicked += () => {
            if (!pouredCocoa && CanTapOnIngredient()) {
                Tweens.StopTweens(m_cocoaBag.transform);
                PourCocoa();
                pouredCocoa = true;
                Tweens.PlayTweenPosition(m_cocoaBag.transform, m_rubishPosition.position, 1.1f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_cocoaBag.transform, Vector3.zero, 1.1f, 1.0f, Tweens.EasingMode.outQuad);
            }
        };

        m_milkBox.OnPressed += () => {
            m_character.HeadLookAt.LookAt(m_milkBox.Target);
        };

        // Discarding is delayed by clamp(1.2 - seconds since pouring, 0, 1.1). For example, a
        // release 0.3 seconds after pouring waits 0.9 seconds, and a release 2 seconds after waits
        // 0.
        m_milkBox.OnReleased += () => {
            if (m_pouredMilk) {
                Invoke("DiscardMilk", Mathf.Clamp((1.2f - (Time.time - m_pouredMilkTime)), 0.0f, 1.1f));
            } else {
                Tweens.PlayTweenPosition(m_milkBox.transform, milkPosition, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenLocalRotation(m_milkBox.transform, Vector3.zero, 0.5f, Tweens.EasingMode.outQuad);
            }

            m_character.HeadLookAt.Stop();
        };

        // The milk flow animator is stopped one second after a tap, because a tapped box is never
        // dragged and so never reaches the drag timeout below.
        m_milkBox.OnClicked += () => {
            if (!m_pouredMilk) {
                if (CanTapOnIngredient()) {
                    Tweens.StopTweens(m_milkBox.transform);
                    PourMilk();
                    Tweens.PlayTweenPosition(m_milkBox.transform, m_rubishPosition.position, 1.1f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                    Tweens.PlayTweenLocalRotation(m_milkBox.transform, Vector3.zero, 1.1f, 1.0f, Tweens.EasingMode.outQuad);
                    Invoke("StopPouringMilkAnimator", 1.0f);
                }
            }
        };

        float milkDragTimer = 0.0f;

        // After milk is poured, two seconds of accumulated drag time release the box and stop the
        // flow.
        m_milkBox.OnDragged += (Vector3 p, Vector3 d) => {
            if (m_pouredMilk) {
                milkDragTimer += Time.deltaTime;
                if (milkDragTimer > 2.0f) {
                    m_milkBox.Released();
                    StopPouringMilkAnimator();
                }
            }
        };

        // Flour and milk pour as soon as they hover over the bowl, not on drop; eggs and extra
        // ingredients add their own hover handlers further down.
        m_bowlRecipient.OnHoverEnter += delegate (DraggableObject draggable) {
            if (!m_pouredFlour && draggable == m_flourBag) {
                PourFlour();
            } else if (!m_pouredMilk && draggable == m_milkBox) {
                PourMilk();
            }
        };

        // Only counts the dropped object while in DroppingIngredients or Mixing, and only if it
        // carries an IngredientView.
        m_bowlRecipient.OnDroppedObject += delegate (DraggableObject draggable) {
            DroppedInBowl(draggable);
        };

        // Records each piping bag's resting local position so release and the icing routines can
        // tween the bag back to it.
        m_icingPositions = new Vector3[m_icings.Length];

        for (int i = 0; i < m_icings.Length; ++i) {
            m_icingPositions[i] = m_icings[i].Target.localPosition;
        }

        for (int i = 0; i < m_icings.Length; ++i) {

            // A per-iteration copy of i, so each closure captures its own bag index instead of the
            // shared loop variable.
            int index = i;
            m_icings[index].LerpToZOffset = true;

            m_icings[index].OnPressed += () => {
                m_character.HeadLookAt.LookAt(m_icings[index].Target);
            };

            m_icings[index].OnReleased += () => {
                Tweens.PlayTweenLocalPosition(m_icings[index].Target, m_icingPositions[index], 0.1f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                m_character.HeadLookAt.Stop();
            };

            m_icings[index].OnClicked += () => {
                CheckIcing(m_icings[index], false);
            };
        }

        // Places the character five units left of the chair and walks it there; movement is
        // enabled only around the Move call, and arrival fires ClimbChair.
        m_character.transform.position = m_chairPosition.position + new Vector3(-5, 0, 0);
        m_character.AllowMovement(true);
        m_character.Move(new Vector3[] { m_chairPosition.position });
        m_character.AllowMovement(false);

        m_character.OnArrivedAtPosition += ClimbChair;
        m_cakeColor = m_standardCakeColor;

        m_mumTransform = m_mumAnimator.transform;

        // Dropping a piping bag onto the cake runs the scripted icing path with the bag moving on
        // its own.
        m_cakeRecipient.OnDroppedObject += delegate (DraggableObject d) {
            CheckIcing(d, false);
        };

        // Dropping a piping bag on the character's mouth recipient makes the character hold the
        // bag and ice the cake.
        Recipient characterMouthRecipient = m_character.GetComponentInChildren<Recipient>();

        characterMouthRecipient.OnDroppedObject += CheckIcingCharacter;

        m_spoonPosition = m_spoon.position;
        m_spoonEuler = m_spoon.eulerAngles;

        // Hovering a piping bag over the cake starts interactive icing driven by the pointer,
        // unless an icing pass is already running.
        m_cakeRecipient.OnHoverEnter += delegate (DraggableObject d) {
            if (!m_icingCake) {
                for (int i = 0; i < m_icings.Length; ++i) {
                    if (m_icings[i] == d) {
                        StartCoroutine(UserIceCake(i));
                        break;
                    }
                }
            }
        };

        // Maps each edible inventory item to a cooking ingredient by name and sorts it into the
        // topping and/or filling lists; names with no ingredient definition are logged and
        // skipped.
        IEnumerable<EdibleItem> items = Singleton<InventoryManager>.Instance.All<EdibleItem>();

        foreach (EdibleItem item in items) {
            Ingredient ingredientFromInventoryItem = null;
            if (ItemsDefinitions.GetInstance().TryGetCookingIngredient(item.Name, out ingredientFromInventoryItem)) {
                if (ingredientFromInventoryItem.isTopping) {
                    m_toppingIngredients.Add(ingredientFromInventoryItem);
                }

                if (ingredientFromInventoryItem.isFilling) {
                    m_extraIngredients.Add(ingredientFromInventoryItem);
                }
            }
            else {
                Debug.LogWarning(string.Format("BakingActivityManager::Start - Could not find the Ingredient '{0}' in the ItemDefinitions data set.", item.Name));
            }
        }

        // Only as many toppings as there are pivots get a view, but PlaceTopping picks from the
        // whole topping list.
        int toppingsCount = Mathf.Min(m_toppingIngredients.Count, m_toppingIngredientsPivots.Length);


        for (int i = 0; i < toppingsCount; ++i) {

            // The loaded prefab, not the spawned view, is what AddTopping copies onto the cake.
            IngredientView ingredientViewPrefab = Resources.Load<IngredientView>(m_toppingIngredients[i].ItemPrefabPath);
            IngredientView ingredientView = Instantiate<IngredientView>(ingredientViewPrefab);
            ingredientView.AddSpecifiedRecipient(m_cakeRecipient);
            ingredientView.PreventFromCarrying = true;

            int index = i;
            ingredientView.transform.parent = m_toppingIngredientsPivots[i];
            ingredientView.transform.localPosition = Vector3.zero;
            ingredientView.transform.localRotation = Quaternion.identity;

            ingredientView.LerpToZOffset = true;

            ingredientView.OnPressed += () => {
                m_character.HeadLookAt.LookAt(ingredientView.Target);
            };

            ingredientView.OnReleased += () => {
                Tweens.PlayTweenPosition(ingredientView.transform, m_toppingIngredientsPivots[index].position, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                m_character.HeadLookAt.Stop();
            };

            ingredientView.OnClicked += () => {
                AddTopping(ingredientViewPrefab);
            };

            // Every topping view adds its own handler to the same cake recipient, so each drop
            // runs all of them; the view comparison picks the matching one, which adds the topping
            // and snaps the view back to its pivot.
            m_cakeRecipient.OnDroppedObject += delegate (DraggableObject draggable) {
                if (ingredientView == draggable.GetComponent<IngredientView>()) {
                    AddTopping(ingredientViewPrefab);
                    Tweens.StopTweens(ingredientView.Target);
                    ingredientView.transform.position = m_toppingIngredientsPivots[index].position;
                    ingredientView.transform.rotation = m_toppingIngredientsPivots[index].rotation;
                }
            };

            // The DraggableGravity component is destroyed when present, for topping and
            // extra-ingredient views alike.
            DraggableGravity draggableGravity = ingredientView.GetComponent<DraggableGravity>();

            if (draggableGravity != null) {
                Destroy(draggableGravity);
            }
        }

        if (m_extraIngredients.Count != 0) {

            // Shown extras are capped by the pivot count, while the mixing-complete threshold in
            // DroppedInBowl uses the full extra-ingredient count.
            int count = Mathf.Min(m_extraIngredients.Count, m_extraIngredientPivots.Length);

            for (int i = 0; i < count; ++i) {

                // Per-view flag set once the ingredient is committed to the bowl; afterwards
                // press, release, click and hover do nothing for it.
                bool dropped = false;
                Transform position = m_extraIngredientPivots[i];
                IngredientView ingredient = Resources.Load<IngredientView>(m_extraIngredients[i].ItemPrefabPath);
                IngredientView ingredientView = Instantiate<IngredientView>(ingredient);

                ingredientView.transform.parent = m_extraIngredientPivots[i];
                ingredientView.transform.localPosition = Vector3.zero;
                ingredientView.transform.localRotation = Quaternion.identity;

                ingredientView.LerpToZOffset = true;

                ingredientView.OnPressed += () => {
                    if (!dropped) {
                        Tweens.StopTweens(ingredientView.Target);
                        m_character.HeadLookAt.LookAt(ingredientView.Target);
                    }
                };

                ingredientView.OnReleased += () => {
                    if (!dropped) {
                        Tweens.PlayTweenPosition(ingredientView.Target, position, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                        Tweens.PlayTweenLocalRotation(ingredientView.Target, Vector3.zero, 0.0f, 0.5f, Tweens.EasingMode.outQuad);
                        m_character.HeadLookAt.Stop();
                    }
                };

                // A tap lifts the ingredient one unit above the bowl over 0.5 seconds, then after
                // a 0.5-second delay drops it in, recording it and destroying the view when the
                // drop finishes.
                ingredientView.OnClicked += () => {
                    if (!dropped) {
                        if (CanTapOnIngredient()) {
                            Tweens.StopTweens(ingredientView.Target);
                            Tweens.PlayTweenPosition(ingredientView.Target, m_bowlRecipient.transform.position + Vector3.up, 0.5f, Tweens.EasingMode.outQuad);
                            Tweens.PlayTweenPosition(ingredientView.Target, m_bowlRecipient.transform.position, 0.5f, 0.5f, Tweens.EasingMode.inQuad,
                            delegate () {
                                DroppedInBowl(ingredientView.Model);
                                Destroy(ingredientView.Target.gameObject);
                            });
                            dropped = true;
                        }
                    }
                };

                // On hover the ingredient is recorded at once and its collider removed, then it
                // tweens to the bowl pivot and down into the bowl. Calling Released and then
                // restoring the position keeps the drag system from snapping it elsewhere.
                m_bowlRecipient.OnHoverEnter += delegate (DraggableObject draggable) {
                    if (!dropped && ingredientView != null && ingredientView == draggable.GetComponent<IngredientView>()) {
                        DroppedInBowl(ingredientView.Model);
                        Destroy(ingredientView.GetComponent<Collider>());

                        Tweens.PlayTweenPosition(ingredientView.Target, m_bowlRecipient.GetPivotPosition(draggable), 0.0f, 0.25f, Tweens.EasingMode.outQuad,
                        delegate () {
                            Tweens.PlayTweenPosition(ingredientView.Target, m_bowlRecipient.transform.position, 0.0f, 0.5f, Tweens.EasingMode.inQuad,
                            delegate () {
                                Destroy(ingredientView.Target.gameObject);
                                Tweens.StopTweens(ingredientView.Target);
                            });
                        });

                        dropped = true;
                        Vector3 p = draggable.Target.position;
                        draggable.Released();
                        draggable.Target.position = p;
                    }
                };

                DraggableGravity draggableGravity = ingredientView.GetComponent<DraggableGravity>();

                if (draggableGravity != null) {
                    Destroy(draggableGravity);
                }
            }
        }

        // Resting position and angles for each egg, captured before any closure moves it.
        for (int i = 0; i < m_eggs.Length; ++i) {
            Vector3 p = m_eggs[i].Target.position;
            Vector3 a = m_eggs[i].Target.eulerAngles;
            int index = i;

            bool cracked = false;

            m_eggs[index].OnPressed += () => {
                m_currentDraggableEggIndex = index;
                Tweens.StopTweens(m_eggs[index].Target);
                m_character.HeadLookAt.LookAt(m_eggs[index].Target);
            };

            // Before and during mixing an uncracked egg returns to its rest pose; in later stages
            // it goes to a point one unit lower and one unit back.
            m_eggs[index].OnReleased += () => {
                if (!cracked) {
                    m_currentDraggableEggIndex = -1;
                    switch (m_state) {
                        case BakingState.DroppingIngredients:
                            Tweens.PlayTweenPosition(m_eggs[index].Target, p, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                            Tweens.PlayTweenRotation(m_eggs[index].Target, a, 0.0f, 0.5f, Tweens.EasingMode.outQuad);
                            break;
                        case BakingState.Mixing:
                            Tweens.PlayTweenPosition(m_eggs[index].Target, p, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                            Tweens.PlayTweenRotation(m_eggs[index].Target, a, 0.0f, 0.5f, Tweens.EasingMode.outQuad);
                            break;
                        default:
                            Tweens.PlayTweenPosition(m_eggs[index].Target, p + new Vector3(0, -1, 1), 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                            Tweens.PlayTweenRotation(m_eggs[index].Target, a, 0.0f, 0.5f, Tweens.EasingMode.outQuad);
                            break;
                    }
                    m_character.HeadLookAt.Stop();
                }
            };

            // A tap counts as an action and moves the egg to the bowl pivot with random sideways
            // jitter of up to 0.22 units. On arrival it plays a crack sound and the Split trigger,
            // then after 0.8 seconds falls into the bowl over 1.5 seconds, where it is recorded
            // and destroyed.
            m_eggs[index].OnClicked += () => {
                if (!cracked) {
                    if (CanTapOnIngredient()) {
                        m_actionsPerformed++;
                        Tweens.StopTweens(m_eggs[index].Target);
                        Tweens.PlayTweenPosition(m_eggs[index].Target, m_bowlRecipient.GetPivotPosition(m_eggs[index]) + Vector3.right * UnityEngine.Random.Range(-0.22f, 0.22f), 0.0f, 0.5f, Tweens.EasingMode.outQuad,
                        delegate () {
                            m_audioSourceIndex = PlaySound(m_eggCrackAudio, (m_audioSourceIndex + 1) % 2);
                            m_eggs[index].GetComponent<Animator>().SetTrigger("Split");
                        });
                        Tweens.PlayTweenPosition(m_eggs[index].Target, m_bowlRecipient.transform.position, 0.8f, 1.5f, Tweens.EasingMode.inQuad,
                        delegate () {
                            DroppedInBowl(m_eggs[index].Model);
                            Destroy(m_eggs[index].Target.gameObject);
                        });
                        m_currentDraggableEggIndex = -1;
                        cracked = true;
                    }
                }
            };

            // Hovering an egg over the bowl reuses the tap path, so it is still subject to the tap
            // interval; the position is restored after the forced release so the egg is not pulled
            // away.
            m_bowlRecipient.OnHoverEnter += delegate (DraggableObject draggable) {
                if (!cracked) {
                    IngredientView ingredientView = draggable.GetComponent<IngredientView>();
                    if (ingredientView != null && ingredientView == m_eggs[index]) {
                        Vector3 p2 = m_eggs[index].Target.position;
                        m_eggs[index].Clicked();
                        m_eggs[index].Released();
                        m_eggs[index].Target.position = p2;
                    }
                }
            };
        }

        // Slice material slots hold icing at 0, batter at 1 and filling at 2; this sets the batter
        // slot and the edible colour to standard.
        for (int i = 0; i < m_sliceRenderers.Length; ++i) {
            m_sliceRenderers[i].materials[1].color = m_standardCakeColor;
            EdibleObject edibleObject = m_sliceRenderers[i].GetComponent<EdibleObject>();
            if (edibleObject != null) {
                edibleObject.mainColor = m_standardCakeColor;
            }
        }

        // Back-slot cosmetics are hidden for the activity; EndActivity shows them again, including
        // inactive ones.
        CosmeticEquipment[] cosmetics = m_character.GetComponentsInChildren<CosmeticEquipment>();

        for (int i = 0; i < cosmetics.Length; ++i) {
            if (cosmetics[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.BACK)) {
                cosmetics[i].gameObject.SetActive(false);
            }
        }

        m_character.GetComponent<CosmeticEquipmentHolder>().UpdateBackpack();

        for (int i = 0; i < m_ovenGloves.Length; ++i) {
            m_ovenGloves[i].SetActive(false);
        }

        // Each slice returns to its starting pose when released without being eaten.
        for (int i = 0; i < m_slices.Length; ++i) {
            DraggableObject slice = m_slices[i];
            slice.LerpToZOffset = true;

            Vector3 p = slice.Target.position;
            Vector3 e = slice.Target.eulerAngles;

            slice.OnReleased += () => {
                Tweens.PlayTweenPosition(slice.Target, p, 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
                Tweens.PlayTweenRotation(slice.Target, e, 0.5f, Tweens.EasingMode.outQuad);
            };
        }

        m_character.GetComponent<Holder>().Drop();

        // Restricts interaction to objects; PrepareIcing later widens it to the character too, so
        // piping bags can be dropped on them.
        LayerMasksDefinitions.GetInstance().interactionType = LayerMasksDefinitions.InteractionMask.ObjectsOnly;

        // The switch to the table camera is deferred by 0.1 seconds.
        Invoke("TableCamera", 0.1f);
    }

    private void TableCamera() {
        CameraManager.GetInstance().SetCamera(m_tableCamera);
    }

    /// <summary>
    /// Reparents the flow animator to this object before stopping it, so the flow no longer follows
    /// the milk box as it flies away.
    /// </summary>
    private void StopPouringMilkAnimator() {
        m_milkFlowAnimator.transform.parent = transform;
        m_milkFlowAnimator.SetTrigger("Stop");
    }

    /// <summary>
    /// Replaces any topping already at each pivot with a fresh copy, using the prefab's
    /// toppingPrefab when set. The copy's collider is destroyed so the decoration cannot be
    /// grabbed. The last topping added is the one reported to analytics, and a random roll above
    /// 0.65 (about 35%) plays a line.
    /// </summary>
    private void AddTopping(IngredientView ingredientViewPrefab) {
        for (int i = 0; i < m_cakeToppingPivots.Length; ++i) {
            if (m_cakeToppingPivots[i].childCount > 0) {
                Destroy(m_cakeToppingPivots[i].GetChild(0).gameObject);
            }
            GameObject topping = Instantiate<GameObject>(ingredientViewPrefab.toppingPrefab == null ? ingredientViewPrefab.gameObject : ingredientViewPrefab.toppingPrefab);
            Collider toppingCollider = topping.GetComponentInChildren<Collider>();
            Destroy(toppingCollider);
            topping.transform.parent = m_cakeToppingPivots[i];
            topping.transform.localPosition = Vector3.zero;
            topping.transform.localRotation = Quaternion.identity;
        }
        m_usedToppingIngredient = ingredientViewPrefab.Model;
        m_audioSourceIndex = PlaySound(m_itemPlaceOnCake, (m_audioSourceIndex + 1) % 2);
        if (UnityEngine.Random.Range(0.0f, 1.0f) > 0.65f) {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingAddToppings.Next());
        }
    }

    private void CheckIcingCharacter(DraggableObject draggable) {
        CheckIcing(draggable, true);
    }

    /// <summary>
    /// Ignored while an icing pass runs; otherwise starts the scripted IceCake coroutine for the
    /// matching piping bag, and objects that are not piping bags do nothing.
    /// </summary>
    private void CheckIcing(DraggableObject draggable, bool character) {
        if (m_icingCake)
            return;

        for (int i = 0; i < m_icings.Length; ++i) {
            if (m_icings[i] == draggable) {
                Tweens.StopTweens(m_icings[i].Target);

                StartCoroutine(IceCake(i, character));
                break;
            }
        }
    }

    /// <summary>
    /// Click and bowl hover can both reach this, so the flag makes the second call a no-op.
    /// </summary>
    private void PourFlour() {
        if (m_pouredFlour) {
            return;
        }

        m_pouredFlour = true;
        m_actionsPerformed++;

        m_flourBagAnimator.SetTrigger("Open");

        Tweens.PlayTweenPosition(m_flourBag.transform, m_flourPouringPosition.position, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(m_flourBag.transform, new Vector3(0.0f, 0.0f, 130.0f), 0.5f, Tweens.EasingMode.outQuad);

        for (int i = 0; i < m_flourParticles.Length; ++i) {
            m_flourParticles[i].Play();
        }

        DroppedInBowl(flourIngredient);
        m_audioSourceIndex = PlaySound(m_flourPouringAudio, (m_audioSourceIndex + 1) % 2);

        // Disabling the collider stops the emptied bag from being picked up or poured again.
        Collider flourBagCollider = m_flourBag.GetComponentInChildren<Collider>();

        if (flourBagCollider != null) {
            flourBagCollider.enabled = false;
        }
    }

    /// <summary>
    /// Adds cocoa without a guard; callers must ensure it runs once. It recolours the cake before
    /// the ingredient is recorded.
    /// </summary>
    private void PourCocoa() {
        m_cocoaBagAnimator.SetTrigger("Open");
        m_actionsPerformed++;

        Tweens.PlayTweenPosition(m_cocoaBag.transform, m_cocoaPouringPosition.position, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(m_cocoaBag.transform, new Vector3(0.0f, 0.0f, 130.0f), 0.5f, Tweens.EasingMode.outQuad);

        for (int i = 0; i < m_cocoaParticles.Length; ++i) {
            m_cocoaParticles[i].Play();
        }

        SetChocolateCake();
        DroppedInBowl(cocoaIngredient);
    }

    /// <summary>
    /// Sets the batter colour on the whole cake and on slot 1 of every slice, and updates the
    /// edible colour used when slices are eaten.
    /// </summary>
    private void SetChocolateCake() {
        m_cakeColor = m_chocolateCakeColor;
        for (int i = 0; i < m_cakeRenderers.Count; ++i) {
            m_cakeRenderers[i].material.color = m_chocolateCakeColor;
        }
        for (int i = 0; i < m_sliceRenderers.Length; ++i) {
            m_sliceRenderers[i].materials[1].color = m_chocolateCakeColor;
            EdibleObject edibleObject = m_sliceRenderers[i].GetComponent<EdibleObject>();
            if (edibleObject != null) {
                edibleObject.mainColor = m_cakeColor;
            }
        }
    }

    private void DiscardMilk() {
        Tweens.PlayTweenPosition(m_milkBox.transform, m_rubishPosition.position, 0.0f, 1.0f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(m_milkBox.transform, Vector3.zero, 1.0f, Tweens.EasingMode.outQuad);

        StopPouringMilkAnimator();
    }

    /// <summary>
    /// Suppresses dragging so the box stays in its pouring pose; it leaves only through the release
    /// or timeout paths.
    /// </summary>
    private void PourMilk() {
        if (m_pouredMilk) {
            return;
        }

        m_pouredMilk = true;
        m_actionsPerformed++;

        m_milkBox.SupressDrag = true;

        Tweens.PlayTweenPosition(m_milkBox.transform, m_milkPouringPosition.position, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenLocalRotation(m_milkBox.transform, new Vector3(0.0f, 0.0f, 130.0f), 0.5f, Tweens.EasingMode.outQuad);

        for (int i = 0; i < m_milkParticles.Length; ++i) {
            m_milkParticles[i].Play();
        }

        m_milkFlowAnimator.SetTrigger("PourCurved");

        m_audioSourceIndex = PlaySound(m_milkPouringAudio, (m_audioSourceIndex + 1) % 2);
        DroppedInBowl(milkIngredient);

        m_pouredMilkTime = Time.time;
    }

    /// <summary>
    /// Unsubscribes itself so later arrivals do not climb again, and shows the exit button after
    /// three seconds. The opening line is skipped on the first tutorial day until the day-one cake
    /// is done.
    /// </summary>
    private void ClimbChair(Transform nav, Vector3 pos) {
        m_character.OnArrivedAtPosition -= ClimbChair;
        m_character.ClimbChair(m_chairClimbPosition.position);

        Invoke("ShowExitButton", 3);

        if (TutorialManager.Instance.CurrentTutorialDay > 1 || TutorialManager.Instance.DayOneCakeComplete) {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingStart.Pick());
        }
    }

    private void ShowExitButton() {
        m_activityUI.ShowButtonCancel(true);
    }

    /// <summary>
    /// Adapter for drops coming from the recipient; it only accepts them while ingredients can
    /// still go into the bowl.
    /// </summary>
    private void DroppedInBowl(DraggableObject draggable) {
        if (m_state == BakingState.DroppingIngredients || m_state == BakingState.Mixing) {
            IngredientView ingredientView = draggable.GetComponent<IngredientView>();
            if (ingredientView != null) {
                DroppedInBowl(ingredientView.Model);
            }
        }
    }

    /// <summary>
    /// Records an ingredient once, updates cake colours, sets the main-ingredient bit for egg, milk
    /// or flour, and plays the generic drop sound for anything else. In Mixing, reaching extras + 3
    /// distinct ingredients ends mixing: for example, with 2 extras, eggs, milk, flour and both
    /// extras make 5. Cocoa also counts toward that total.
    /// </summary>
    private void DroppedInBowl(Ingredient ingredient) {
        if (!m_usedIngredients.Contains(ingredient)) {
            m_usedIngredients.Add(ingredient);
        }
        if (ingredient == cocoaIngredient) {
            SetChocolateCake();
        }

        if (ingredient.isFilling) {
            UpdateFillPieces();
        }

        switch (ingredient.ItemID) {
            case "Egg":
                m_ingredients |= MainIngredients.Eggs;
                break;
            case "Milk":
                m_ingredients |= MainIngredients.Milk;
                break;
            case "Flour":
                m_ingredients |= MainIngredients.Flour;
                break;
            default:
                m_audioSourceIndex = PlaySound(m_itemPlaceInBowlAudio, (m_audioSourceIndex + 1) % 2);
                break;
        }

        if (m_state == BakingState.Mixing) {
            // Completion cancels the pending Next button, restarts stirring once more, and moves
            // on to PostMixing three seconds later.
            if (m_usedIngredients.Count >= m_extraIngredients.Count + 3) {
                CancelInvoke("FinishMixingButton");
                ActivityUI.GetInstance().ShowButtonNext(false);
                ContinueMixing();
                Invoke("PostMixing", 3.0f);
            } else {
                ContinueMixing();
            }
        }

        // Mixing starts on the drop that completes the bit field. Otherwise Range(0, 10) yields 0
        // to 9: above 5 gives a 40% giggle, and failing that a second roll above 4 gives the egg
        // hint about 30% of the time overall.
        if (m_state == BakingState.DroppingIngredients) {
            if (m_ingredients == MainIngredients.All) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingMixing.Pick());
                Mixing();
            }
            else if (UnityEngine.Random.Range(0, 10) > 5) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.VoiceGiggles.Next());
                m_character.BakingGiggle();
            }
            else if (UnityEngine.Random.Range(0, 10) > 4) {
                NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingAddEggs.Next());
            }
        }
    }

    /// <summary>
    /// The filling colour is the mixing colour of the most recently added extra ingredient, found
    /// by scanning the used list backwards; with none, it falls back to the batter colour. Fill
    /// renderers are enabled and slice slot 2 is tinted.
    /// </summary>
    private void UpdateFillPieces() {
        Color color = m_cakeColor;

        if (m_usedIngredients.Contains(cocoaIngredient)) {
            SetChocolateCake();
        }

        for (int i = m_usedIngredients.Count - 1; i >= 0; --i) {
            if (m_extraIngredients.Contains(m_usedIngredients[i])) {
                color = m_usedIngredients[i].mixingColor;
                break;
            }
        }
        for (int i = 0; i < m_fillPiecesRenderers.Count; ++i) {
            m_fillPiecesRenderers[i].enabled = true;
            m_fillPiecesRenderers[i].material.color = color;
        }
        for (int i = 0; i < m_sliceRenderers.Length; ++i) {
            m_sliceRenderers[i].materials[2].color = color;
        }
    }

    /// <summary>
    /// Called on entering Mixing and again on every ContinueMixing; each call restarts stirring and
    /// moves the spoon into the right hand in 0.29 seconds, with GrabSpoon at 0.3.
    /// </summary>
    private void Mixing() {

        m_character.BakingMix();
        Tweens.PlayTweenPosition(m_spoon, CharacterBehaviour.GetInstance().HandPivotRight, 0.0f, 0.29f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Invoke("GrabSpoon", 0.3f);

        // Only on the first entry, the extras tray slides in after 3 seconds over 0.75 seconds,
        // and input is blocked for exactly that window.
        if (m_state != BakingState.Mixing) {
            Invoke("BlockInput", 3.0f);
            Invoke("AllowInput", 3.75f);

            Tweens.PlayTweenPosition(m_extraIngredientsGroup, m_extraIngredientsGroupPosition, 3, 0.75f, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad,
            delegate () {
                m_audioSourceIndex = PlaySound(m_itemsAppearAudio, (m_audioSourceIndex + 1) % 2);
            });
        }

        PlaySound(m_stirringAudio, 2, true);

        // Restarts the stage timers: the Next button appears 4 seconds after the latest
        // ingredient, and stirring idles after 8 seconds if nothing new arrives.
        Invoke("FinishMixingButton", 4.0f);
        Invoke("StopMixing", 8.0f);

        m_state = BakingState.Mixing;
    }

    private void BlockInput() {
        WorldInteractionManager.GetInstance().SuspendInput = true;
    }

    private void AllowInput() {
        WorldInteractionManager.GetInstance().SuspendInput = false;
    }

    /// <summary>
    /// Stops the stirring loop and puts the spoon back, but the state stays Mixing, so a later
    /// ingredient resumes stirring through ContinueMixing.
    /// </summary>
    private void StopMixing() {
        m_audioSources[2].Stop();
        Debug.Log("Stop Mixing");
        StartCoroutine("StopMixingBehaviour");
    }

    /// <summary>
    /// Started by name so ContinueMixing and PostMixing can stop it by the same string.
    /// </summary>
    private IEnumerator StopMixingBehaviour() {
        Animator animator = m_character.GetComponentInChildren<Animator>();

        animator.ResetTrigger("BeginStirring");
        animator.SetTrigger("StopStirring");

        yield return new WaitForSeconds(1.0f);

        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);

        m_spoon.parent = m_bowlAnimator.transform;
        Tweens.PlayTweenPosition(m_spoon, m_spoonPosition, 0.0f, 0.4f, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_spoon, m_spoonEuler, 0.0f, 0.3f, Tweens.EasingMode.outQuad);
    }

    /// <summary>
    /// Cancels a pending or running stop of stirring before starting stirring again.
    /// </summary>
    private void ContinueMixing() {
        StopCoroutine("StopMixingBehaviour");
        Debug.Log("Continue Mixing");
        CancelInvoke("StopMixing");
        m_character.HeadLookAt.Stop();
        Mixing();
    }

    /// <summary>
    /// Reached from the Next button, from FinishMixing, or three seconds after all ingredients are
    /// in; it cancels every pending mixing timer so none fires once the next stage has begun.
    /// </summary>
    private void PostMixing() {
        Debug.Log("Post Cleaning");
        StopCoroutine("StopMixingBehaviour");
        m_character.GetComponentInChildren<Animator>().ResetTrigger("BeginStirring");
        CancelInvoke("PostMixing");
        CancelInvoke("StopMixing");
        CancelInvoke("FinishMixing");
        CancelInvoke("FinishMixingButton");
        m_audioSources[2].Stop();
        StartCoroutine(PostMixingRoutine());
    }

    /// <summary>
    /// Shows Next in every case; when every ingredient is already in, mixing also ends on its own
    /// two seconds later.
    /// </summary>
    private void FinishMixingButton() {
        CancelInvoke("FinishMixingButton");

        if (m_usedIngredients.Count >= m_extraIngredients.Count + 3) {
            Invoke("FinishMixing", 2.0f);
        }

        m_activityUI.SetButtonNextAction(PostMixing);
        m_activityUI.ShowButtonNext(true);
    }

    private void FinishMixing() {
        ActivityUI.GetInstance().ShowButtonNext(false);
        PostMixing();
    }

    /// <summary>
    /// Leaving Mixing makes bowl drops ignored and forces a held egg to be released before the egg
    /// box drops away. Mum then walks over with the tin at a fixed hand pose and sets it down after
    /// 0.4, 1.0 and 1.2 second waits, before the tin moves to the pouring spot.
    /// </summary>
    private IEnumerator PostMixingRoutine() {
        m_activityUI.ShowButtonNext(false);

        m_character.GetComponentInChildren<Holder>().Drop();

        m_spoon.parent = m_bowlAnimator.transform;
        Tweens.PlayTweenPosition(m_spoon, m_spoonPosition + new Vector3(0, -1, 2), 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_spoon, m_spoonEuler, 0.0f, 0.4f, Tweens.EasingMode.outQuad);

        m_state = BakingState.PostMixing;

        if (m_currentDraggableEggIndex >= 0) {
            m_eggs[m_currentDraggableEggIndex].Released();
        }

        Tweens.PlayTweenPosition(m_eggBox, m_eggBox.position + new Vector3(0, -1, 3), 0.0f, 0.75f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);

        m_character.BakingIdle();

        m_tinTransform.parent = m_mumHand;
        m_tinTransform.localPosition = new Vector3(0.5763298f, 0.5013972f, -0.3489302f);
        m_tinTransform.localRotation = Quaternion.Euler(-112.53f, -15.58398f, 29.85399f);

        m_mumAnimator.SetTrigger("Walk");
        Tweens.PlayTweenPosition(m_mumTransform, m_mumPickTrayPosition.position, 0.6f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_mumTransform, m_mumPickTrayPosition.eulerAngles, 0.6f, Tweens.EasingMode.inQuad);
        m_mumAnimator.SetTrigger("ArmsHoldTray");

        Tweens.PlayTweenPosition(m_extraIngredientsGroup, m_extraIngredientsGroupPosition + new Vector3(0, -1, 5), 0.0f, 0.75f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.4f);

        m_mumAnimator.SetTrigger("PutDownCake");
        Tweens.PlayTweenLocalPosition(m_tinTransform, new Vector3(0.437f, 0.217f, 0.019f), 0.2f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(1.0f);

        AudioManager.GetInstance().PlayVoice(m_mumAcknowledgeAudio[0], 0.0f, VoiceOverCharacterSource.Mum);

        yield return new WaitForSeconds(1.2f);

        m_audioSourceIndex = PlaySound(m_putCakeTinDownAudio, (m_audioSourceIndex + 1) % 2);

        m_tinTransform.parent = m_mixtureGroup;

        Tweens.PlayTweenPosition(m_tinTransform, m_tinPouringPosition.position, 0.3f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_tinTransform, Vector3.zero, 0.3f, Tweens.EasingMode.outQuad);

        PrepareToDropMixtureInTin();
    }

    private void PrepareToDropMixtureInTin() {
        m_state = BakingState.DroppingMixture;

        m_character.BakingPreparePourMixture();
        m_character.HeadLookAt.LookAt(CameraManager.GetInstance().GetActiveCamera().transform);

        StartCoroutine(PouringOnTinRoutine());
    }

    /// <summary>
    /// Tweens animator layer 1's weight from its current value to the target over one second after
    /// the given delay; it is used to blend Mum's tray-holding arms in and out.
    /// </summary>
    void SetMumsArmsValue(float value, float delay) {
        float start = m_mumAnimator.GetLayerWeight(1);
        Tweens.TweenValue(start, value, delay, 1.0f, Tweens.EasingMode.outQuad, delegate (float w) {
            m_mumAnimator.SetLayerWeight(1, w);
        });
    }

    /// <summary>
    /// Fills pouringProgress until it reaches 1, driving the same float on the character, bowl and
    /// mixture animators. Tapping the bowl switches to automatic pouring at 3 per second, about a
    /// third of a second in all. Otherwise a horizontal drag sets progress directly, and with no
    /// press held it drains at 1 per second.
    /// </summary>
    private IEnumerator PouringOnTinRoutine() {
        Animator animator = m_character.GetComponentInChildren<Animator>();

        m_inputHandler.OnPressed += PouringMixtureInputPress;
        m_inputHandler.OnReleased += PouringMixtureInputRelease;
        m_inputHandler.OnDragged += PouringMixtureInputDrag;

        bool autoPourMixture = false;

        PressableObject pressableBowl = m_bowlRecipient.GetComponent<PressableObject>();

        pressableBowl.OnClicked += delegate () {
            autoPourMixture = true;
        };

        while (pouringProgress < 1) {
            if (autoPourMixture) {
                pouringProgress += Time.deltaTime * 3.0f;
            } else {
                if (!pouringInput) {
                    pouringProgress -= Time.deltaTime;
                } else {
                    // Progress comes from total drag distance, not accumulated, as a fraction of
                    // 30% of screen height. On a 1080-pixel-tall screen a 324-pixel rightward drag
                    // fills it, and leftward drags clamp to 0.
                    pouringProgress = (pouringDragPosition.x - pouringPressPosition.x) / (Screen.height * 0.3f);
                }
            }

            pouringProgress = Mathf.Clamp01(pouringProgress);

            animator.SetFloat("PouringMixture", pouringProgress);
            m_bowlAnimator.SetFloat("PouringMixture", pouringProgress);
            m_mixturelAnimator.SetFloat("PouringMixture", pouringProgress);
            // Yielding 0 waits one frame, so progress updates once per frame.
            yield return 0;
        }

        m_audioSourceIndex = PlaySound(m_pouringMixAudio, (m_audioSourceIndex + 1) % 2);

        m_inputHandler.OnPressed -= PouringMixtureInputPress;
        m_inputHandler.OnReleased -= PouringMixtureInputRelease;
        m_inputHandler.OnDragged -= PouringMixtureInputDrag;

        m_bowlAnimator.SetTrigger("PouringEnd");
        m_mixturelAnimator.SetTrigger("PouringEnd");

        m_character.BakingDropMixture();

        // Slides the bowl aside after a 1.5-second delay; the mixture counts as in the tin two
        // seconds after pouring ends.
        Tweens.PlayTweenPosition(m_bowlAnimator.transform, m_bowlAnimator.transform.position + new Vector3(0.75f, 0.0f, 0.5f), 1.5f, 1.0f, Tweens.EasingMode.outQuad);

        Invoke("DroppedMixtureInTin", 2.0f);
    }

    private void PouringMixtureInputPress(Vector2 position) {
        pouringInput = true;
        pouringPressPosition = position;
        pouringDragPosition = position;
        m_character.HeadLookAt.Stop();
    }

    /// <summary>
    /// Releasing only clears the input flag, after which the loop drains progress.
    /// </summary>
    private void PouringMixtureInputRelease(Vector2 position) {
        pouringInput = false;
        pouringPressPosition = position;
    }

    private void PouringMixtureInputDrag(Vector2 position, Vector2 delta) {
        pouringDragPosition = position;
    }

    /// <summary>
    /// Parents the mixture to the tin so it travels with the tin through the oven sequence.
    /// </summary>
    private void DroppedMixtureInTin() {
        m_mixturelAnimator.transform.parent = m_tinMixturePosition;
        Bake();
    }

    private void Bake() {
        m_state = BakingState.Baking;
        StartCoroutine(BakingRoutine());
    }

    /// <summary>
    /// Scripted oven sequence on fixed waits. The tin passes from Mum to the character's left hand
    /// and back; the mixture is swapped for rising dough; Mum, shown in oven gloves, puts the tin
    /// in the oven, and the dough grows for about six seconds. Then she brings out the cake on a
    /// plate, which the character sets on the table before icing is prepared.
    /// </summary>
    private IEnumerator BakingRoutine() {
        for (int i = 0; i < m_ovenGloves.Length; ++i) {
            m_ovenGloves[i].SetActive(false);
        }

        m_mumAnimator.SetTrigger("Walk");
        Tweens.PlayTweenPosition(m_mumTransform, m_mumPickTrayPosition.position, 0.5f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_mumTransform, m_mumPickTrayPosition.eulerAngles, 0.5f, Tweens.EasingMode.inQuad);

        yield return new WaitForSeconds(0.5f);

        m_character.Expressions.SetExpression(0.0f, CharacterExpressions.Expressions.Smiling, 3.0f);
        m_character.PickUpTray();
        // A coin flip picks one of two two-part lines, so BakingHandTrayToMum needs at least four
        // clips.
        if (UnityEngine.Random.Range(0.0f, 1.0f) <= 0.5f) {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingHandTrayToMum[0], m_character.AudioClips.Kitchen.BakingHandTrayToMum[1]);
        }
        else {
            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingHandTrayToMum[2], m_character.AudioClips.Kitchen.BakingHandTrayToMum[3]);
        }
        m_mumAnimator.SetTrigger("PickCake");

        yield return new WaitForSeconds(0.72f);

        m_character.HeadLookAt.LookAt(m_mumFaceTransform);

        m_tinTransform.parent = m_character.HandPivotLeft;
        Tweens.PlayTweenLocalPosition(m_tinTransform, new Vector3(-0.204f, -0.308f, -0.132f), 0.6f, Tweens.EasingMode.outQuad);
        m_mumAnimator.SetTrigger("Smile");

        yield return new WaitForSeconds(1.28f);

        AudioManager.GetInstance().PlayVoice(m_mumAcknowledgeAudio[1], 0.0f, VoiceOverCharacterSource.Mum);

        m_tinTransform.parent = m_mumHand;
        Tweens.PlayTweenLocalPosition(m_tinTransform, new Vector3(0.437f, 0.217f, 0.019f), 0.2f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(1.88f);

        m_mixtureTransform.gameObject.SetActive(false);
        m_raisingDough.gameObject.SetActive(true);

        m_tinTransform.localPosition = new Vector3(0.5763298f, 0.5013972f, -0.3489302f);
        m_tinTransform.localRotation = Quaternion.Euler(-112.53f, -15.58398f, 29.85399f);

        for (int i = 0; i < m_ovenGloves.Length; ++i) {
            m_ovenGloves[i].SetActive(true);
        }

        // Mum's bare hand renderers are hidden while the oven gloves are shown, and both are
        // switched back once the cake is out.
        for (int i = 0; i < m_mumHandsRenderers.Length; ++i) {
            m_mumHandsRenderers[i].enabled = false;
        }

        CameraManager.GetInstance().SetCamera(m_ovenCamera);

        m_audioSourceIndex = PlaySound(m_ovenSequenceAudio, (m_audioSourceIndex + 1) % 2);
        m_mumAnimator.SetTrigger("ArmsHoldTray");
        SetMumsArmsValue(1.0f, 0.0f);
        m_mumAnimator.SetTrigger("Walk");
        Tweens.PlayTweenRotation(m_mumTransform, m_mumPutInOvenPosition.eulerAngles, 0.2f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(m_mumTransform, m_mumPutInOvenPosition.position, 0.0f, 1.0f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(1.0f);

        m_mumAnimator.SetTrigger("PutCakeInOven");
        SetMumsArmsValue(0.0f, 1.0f);

        AudioManager.GetInstance().PlayVoice(m_mumHummingAudio[0], 0.0f, VoiceOverCharacterSource.Mum);

        yield return new WaitForSeconds(0.44f);

        Tweens.PlayTweenRotation(m_ovenDoorTransform, new Vector3(90.0f, 0.0f, 0.0f), 0.44f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.44f);

        m_tinTransform.parent = m_ovenTransform;

        Tweens.PlayTweenPosition(m_tinTransform, m_ovenTransform.position, 0.0f, 0.3f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_tinTransform, m_ovenTransform.eulerAngles, 0.0f, 0.3f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.52f);

        Tweens.PlayTweenRotation(m_ovenDoorTransform, new Vector3(0.0f, 0.0f, 0.0f), 0.44f, Tweens.EasingMode.outQuad);

        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingIntoOven.Next());

        yield return new WaitForSeconds(0.34f);

        Tweens.PlayTweenLocalScale(m_raisingDough, Vector3.one, 5.0f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(3.0f);

        AudioManager.GetInstance().PlayVoice(m_mumHummingAudio[1], 0.0f, VoiceOverCharacterSource.Mum);

        yield return new WaitForSeconds(3);

        m_mumAnimator.SetTrigger("GetCakeFromOven");

        yield return new WaitForSeconds(0.54f);

        Tweens.PlayTweenRotation(m_ovenDoorTransform, new Vector3(90.0f, 0.0f, 0.0f), 0.44f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.92f);

        m_tinTransform.parent = m_mumHand;

        Tweens.PlayTweenLocalPosition(m_tinTransform, new Vector3(0.437f, 0.217f, 0.019f), 0.30f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.27f);

        m_mumAnimator.SetTrigger("ArmsHoldTray");
        SetMumsArmsValue(1.0f, 0.0f);
        m_mumAnimator.SetTrigger("Walk");
        Tweens.PlayTweenPosition(m_mumTransform, m_mumPickTrayPosition.position, 1.0f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_mumTransform, m_mumPickTrayPosition.eulerAngles, 0.5f, Tweens.EasingMode.inQuad);

        // Swaps the mixing props for the decoration props while the oven camera is still active.
        m_mixtureGroup.gameObject.SetActive(false);
        m_decorationGroup.gameObject.SetActive(true);

        // Pushes the icing and topping trays down and back, off the table; PrepareIcing and
        // FinishCakeButton tween them to the decoration group's position.
        m_icingGroup.position += new Vector3(0.0f, -2.0f, 5.0f);
        m_toppingGroup.position += new Vector3(0.0f, -1.0f, 2.0f);

        m_cakeWhole.gameObject.SetActive(true);
        m_cakeSliced.gameObject.SetActive(false);

        for (int i = 0; i < m_ovenGloves.Length; ++i) {
            m_ovenGloves[i].SetActive(false);
        }

        for (int i = 0; i < m_mumHandsRenderers.Length; ++i) {
            m_mumHandsRenderers[i].enabled = true;
        }

        CameraManager.GetInstance().SetCamera(m_tableCamera);

        m_tinTransform.localPosition = new Vector3(0.437f, 0.217f, 0.019f);
        m_tinTransform.localRotation = Quaternion.Euler(-96.565f, 14.176f, -31.13f);

        m_plateTransform.parent = m_mumHand;
        m_plateTransform.localPosition = new Vector3(0.382f, 0.203f, -0.146f);

        Tweens.PlayTweenRotation(m_plateTransform, Vector3.zero, 2.0f, Tweens.EasingMode.outQuad);

        // The tin is hidden from here on, and only the plate with the whole cake is shown.
        m_tinTransform.gameObject.SetActive(false);

        yield return new WaitForSeconds(0.8f);

        Tweens.PlayTweenLocalPosition(m_plateTransform, new Vector3(0.368f, 0.266f, -0.018f), 0.3f, 0.3f, Tweens.EasingMode.inQuad);

        AudioManager.GetInstance().PlayVoice(m_mumAcknowledgeAudio[0], 0.0f, VoiceOverCharacterSource.Mum);

        m_mumAnimator.SetTrigger("PutDownCake");
        SetMumsArmsValue(0.0f, 0.3f);
        m_character.PutDownTray();
        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingOutOfOven.Pick());

        yield return new WaitForSeconds(1.7f);

        m_character.Expressions.SetExpression(0.0f, CharacterExpressions.Expressions.Smiling, 2.0f);
        m_plateTransform.parent = m_character.HandPivotLeft;
        Tweens.PlayTweenLocalPosition(m_plateTransform, new Vector3(-0.204f, -0.308f, -0.132f), 0.2f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.8f);

        m_character.HeadLookAt.LookAt(m_cakeWhole.transform);

        m_audioSourceIndex = PlaySound(m_putCakeTinDownAudio, (m_audioSourceIndex + 1) % 2);

        m_plateTransform.parent = m_decorationGroup;
        Tweens.PlayTweenPosition(m_plateTransform, m_platePosition.position, 0.3f, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_plateTransform, m_platePosition.eulerAngles, 0.4f, Tweens.EasingMode.outQuad);

        FinishedBaking();

        // Piping bags are enabled only after the plate is placed, so the cake cannot be iced
        // mid-animation.
        yield return new WaitForSeconds(1.2f);
        Debug.Log("Enabling piping bags");
        m_character.HeadLookAt.Stop();
        //Enabling ice bags
        DraggableObject[] pipingBagDraggables = m_icingGroup.GetComponentsInChildren<DraggableObject>();
        if (pipingBagDraggables != null) {
            for (int i = 0; i < pipingBagDraggables.Length; i++) {
                pipingBagDraggables[i].enabled = true;
            }
        }
    }

    private void FinishedBaking() {
        PrepareIcing();
    }

    /// <summary>
    /// Slides the icing tray in over one second after a 0.5-second delay. On arrival the state
    /// becomes Icing, the character joins the interaction mask so bags can be dropped on them, and
    /// tapping the whole cake ices it with a random bag.
    /// </summary>
    private void PrepareIcing() {
        Tweens.PlayTweenPosition(m_icingGroup, m_decorationGroup.position, 0.5f, 1.0f, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad,
        delegate () {
            m_audioSourceIndex = PlaySound(m_itemsAppearAudio, (m_audioSourceIndex + 1) % 2);
            m_state = BakingState.Icing;

            LayerMasksDefinitions.GetInstance().interactionType = LayerMasksDefinitions.InteractionMask.CharacterAndObjects;

            m_cakeWhole.GetComponent<PressableObject>().OnClicked += IceCake;
        });
    }

    /// <summary>
    /// Runs at the end of each icing pass and does nothing after serving. It arms Next to serve and
    /// slides the topping tray in, with the chime played only the first time. When the player owns
    /// toppings, cake taps switch from icing to placing a random topping.
    /// </summary>
    private void FinishCakeButton() {
        if (m_state == BakingState.Served) {
            return;
        }

        m_activityUI.SetButtonNextAction(Serve);
        m_activityUI.ShowButtonNext(true);

        Tweens.PlayTweenPosition(m_toppingGroup, m_decorationGroup.position, 0.0f, 0.5f, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad,
        delegate () {
            if (!m_playToppingChime) {
                m_audioSourceIndex = PlaySound(m_itemsAppearAudio, (m_audioSourceIndex + 1) % 2);
                m_playToppingChime = true;
            }
        });
        m_state = BakingState.Toppings;

        if (m_toppingIngredients.Count > 0) {
            PressableObject pressableObject = m_cakeWhole.GetComponent<PressableObject>();
            pressableObject.OnClicked -= IceCake;
            pressableObject.OnClicked += PlaceTopping;
        }
    }
    /// <summary>
    /// Picks uniformly from every owned topping, including ones without a tray pivot.
    /// </summary>
    private void PlaceTopping() {
        if (m_toppingIngredients.Count > 0) {
            IngredientView ingredientViewPrefab = Resources.Load<IngredientView>(m_toppingIngredients[UnityEngine.Random.Range(0, m_toppingIngredients.Count)].ItemPrefabPath);
            AddTopping(ingredientViewPrefab);
        }
    }

    /// <summary>
    /// Cake-tap entry point; a random bag colour is chosen and ignored while an icing pass runs.
    /// </summary>
    private void IceCake() {
        if (!m_icingCake) {
            StartCoroutine(IceCake(UnityEngine.Random.Range(0, m_icings.Length), false));
        }
    }

    /// <summary>
    /// Scripted icing pass. With the character flag, all character colliders are disabled and the
    /// character holds the bag for two seconds; otherwise the bag moves to the cake and animates
    /// itself. Either way the icing is recoloured, the icing sound loops on source 2 for 6.5
    /// seconds, and then the bag returns to its rest pose and FinishCakeButton runs, even when the
    /// call found a pass already running.
    /// </summary>
    private IEnumerator IceCake(int icingIndex, bool character) {
        Vector3 icingAngles = m_icings[icingIndex].Target.eulerAngles;

        if (!m_icingCake) {
            m_icingCake = true;
            Color color = m_icingColors[icingIndex];
            Holder holder = m_character.GetComponentInChildren<Holder>();

            if (character) {
                Collider[] colliders = m_character.GetComponentsInChildren<Collider>();

                for (int i = 0; i < colliders.Length; ++i) {
                    colliders[i].enabled = false;
                }

                m_character.BakingIcing();
                holder.Hold(m_icings[icingIndex].Target);
                yield return new WaitForSeconds(2.0f);
            } else {
                m_character.BakingGiggle();
                Tweens.PlayTweenPosition(m_icings[icingIndex].Target, m_cakeRecipient.GetPivotPosition(m_icings[icingIndex]), 0.5f, Tweens.EasingMode.outQuad);
                m_icings[icingIndex].GetComponent<Animator>().SetTrigger("Play");
            }

            // Alternates between the two whole-cake icing renderers by parity: the first pass
            // plays CakeIcing, then passes alternate between CakeReIcing1 and CakeReIcing2. For
            // example, a count of 1 gives 1 + 2 % 2 = 1, and a count of 2 gives 1 + 3 % 2 = 2.
            m_wholeCakeIcingRenderers[m_icedCake % 2].material.color = color;
            for (int i = 0; i < m_icingRenderers.Count; ++i) {
                m_icingRenderers[i].material.color = color;
            }
            if (m_icedCake == 0) {
                m_cakeWholeAnimator.Play("CakeIcing");
            } else {
                m_cakeWholeAnimator.Play("CakeReIcing" + (1 + (m_icedCake + 1) % 2));
            }
            m_icedCake++;
            // Slice slot 0 and the edible detail colour carry the icing colour into the sliced
            // cake.
            for (int i = 0; i < m_sliceRenderers.Length; ++i) {
                m_sliceRenderers[i].materials[0].color = color;
                EdibleObject edibleObject = m_sliceRenderers[i].GetComponent<EdibleObject>();
                if (edibleObject != null) {
                    edibleObject.detailColor = color;
                }
            }

            int audioSourceIndex = PlaySound(m_icingBagAudio, 2, true);

            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingIcing.Pick());

            yield return new WaitForSeconds(6.5f);

            NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingIcingComplete.Pick());

            if (character) {
                holder.Drop();
                Collider[] colliders = m_character.GetComponentsInChildren<Collider>();

                for (int i = 0; i < colliders.Length; ++i) {
                    colliders[i].enabled = true;
                }
            }

            m_icingCake = false;

            m_audioSources[audioSourceIndex].Stop();
            yield return null;
        }

        Tweens.PlayTweenLocalPosition(m_icings[icingIndex].Target, m_icingPositions[icingIndex], 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenRotation(m_icings[icingIndex].Target, icingAngles, 0.0f, 0.5f, Tweens.EasingMode.outQuad);

        FinishCakeButton();
    }

    /// <summary>
    /// Latest pointer position, fed by UpdatePointer while UserIceCake is subscribed to drags.
    /// </summary>
    Vector2 pointerPosition = new Vector2();

    private void UpdatePointer(Vector2 position, Vector2 delta) {
        pointerPosition = position;
    }

    /// <summary>
    /// Cleared by the input release handler, which ends UserIceCake's follow loop early.
    /// </summary>
    bool draggingIcingBag = false;

    private void Released(Vector2 position) {
        draggingIcingBag = false;
    }

    /// <summary>
    /// Interactive icing. For up to six seconds, or until release, the bag follows the pointer over
    /// the plate while its animator is disabled and it is reparented to this object, away from the
    /// drag pivot. The icing colour and animation are applied up front, exactly as in the scripted
    /// pass.
    /// </summary>
    private IEnumerator UserIceCake(int index) {
        Debug.Log("User Ice Cake");
        m_icingCake = true;

        DraggableObject icing = m_icings[index];
        Vector3 icingAngles = icing.Target.eulerAngles;
        draggingIcingBag = true;

        icing.Target.parent = transform;

        m_inputHandler.OnDragged += UpdatePointer;
        m_inputHandler.OnReleased += Released;

        float duration = 6.0f;
        float startTime = Time.time;
        float effectTime = Time.time;

        icing.GetComponent<Animator>().enabled = false;

        Color color = m_icingColors[index];
        m_wholeCakeIcingRenderers[m_icedCake % 2].material.color = color;
        for (int i = 0; i < m_icingRenderers.Count; ++i) {
            m_icingRenderers[i].material.color = color;
        }
        if (m_icedCake == 0) {
            m_cakeWholeAnimator.Play("CakeIcing");
        } else {
            m_cakeWholeAnimator.Play("CakeReIcing" + (1 + (m_icedCake + 1) % 2));
        }
        m_icedCake++;
        for (int i = 0; i < m_sliceRenderers.Length; ++i) {
            m_sliceRenderers[i].materials[0].color = color;
            EdibleObject edibleObject = m_sliceRenderers[i].GetComponent<EdibleObject>();
            if (edibleObject != null) {
                edibleObject.detailColor = color;
            }
        }

        int audioSourceIndex = PlaySound(m_icingBagAudio, 2, true);

        while (Time.time - startTime < duration && draggingIcingBag) {
            // Projects the pointer to the plate's depth, pins the height to 0.6 above the plate,
            // and pushes z back by 0.1 plus the clamped ±0.5 gap between that height and the
            // pointer's height.
            Vector3 position = Mathematiks.FindPointInScreenBasedOnDepth(m_plateTransform.position.z - CameraManager.GetInstance().GetActiveCamera().transform.position.z, pointerPosition);
            float fullHeight = position.y;
            position.y = m_plateTransform.position.y + 0.6f;
            position.z += 0.1f + Mathf.Clamp(position.y - fullHeight, -0.5f, 0.5f);

            // maxDistance is the distance with x set equal to the plate's x, so relative is 0 at
            // the plate's x and grows as the bag moves sideways (x clamped to ±0.5). That lowers
            // the bag by half of relative toward the plate's edges.
            float maxDistance = Vector3.Distance(new Vector3(m_plateTransform.position.x, position.y, position.z), m_plateTransform.position);

            position.x = Mathf.Clamp(position.x, m_plateTransform.position.x - 0.5f,
                                                 m_plateTransform.position.x + 0.5f);

            float distance = Vector3.Distance(position, m_plateTransform.position);

            float relative = (distance / maxDistance) - 1.0f;

            position.y -= relative / 2.0f;

            icing.Target.position = position;

            Vector3 direction = (position - m_platePosition.position).normalized;

            // Points the bag's up axis away from the plate position, so its tip faces the cake.
            icing.Target.up = direction;

            // At most once a second, spawns an icing splash 0.27 units below the bag along its
            // axis, facing horizontally away from the bag's vertical line and tinted with the
            // icing colour.
            if (Time.time - effectTime > 1.0f) {

                Vector3 point = icing.Target.position - icing.Target.up * 0.27f;

                Vector3 newDirection = point - new Vector3(icing.Target.position.x, point.y, icing.Target.position.z);
                newDirection.Normalize();

                EatEffect eatEffect = Instantiate(m_icingEffectPrefab);
                eatEffect.transform.position = point;
                eatEffect.transform.forward = newDirection;
                eatEffect.SetColors(color, color);

                effectTime = Time.time;
            }

            yield return null;
        }

        // A bag still held when time runs out goes back to the drag pivot so the player keeps
        // dragging it.
        if (draggingIcingBag) {
            icing.Target.parent = DragManager.GetInstance().DragPivot;
            Tweens.PlayTweenLocalPosition(icing.Target, Vector3.zero, 0.2f, Tweens.EasingMode.outQuad);
        }

        m_inputHandler.OnReleased -= Released;
        m_inputHandler.OnDragged -= UpdatePointer;

        m_audioSources[audioSourceIndex].Stop();

        // The Next button appears right away, while the icing flag stays set for another 1.5
        // seconds, until the bag's animator is re-enabled.
        FinishCakeButton();

        Tweens.PlayTweenRotation(icing.Target, icingAngles, 0.3f, Tweens.EasingMode.outQuad);

        yield return new WaitForSeconds(0.5f);
        icing.GetComponent<Animator>().enabled = true;

        yield return new WaitForSeconds(1.0f);
        m_icingCake = false;
    }

    /// <summary>
    /// Sends analytics only once: each used ingredient other than flour, milk and egg is reported,
    /// or None when there are none. The last topping placed, or None, is reported as well. It then
    /// marks the inventory for update, slides the trays away, swaps in the sliced cake and listens
    /// for slices eaten by the character or Mum.
    /// </summary>
    private void Serve() {
        Debug.Log("BakingActivityManager::Serve");
        if(!m_analyticsTracked) {
            if (m_usedIngredients == null || m_usedIngredients.Count == 0) {
                Singleton<AnalyticsManager>.Instance.BakingAddIngredient("None");
            }
            else {

                int numIngredientsAdded = 0;

                foreach (Ingredient ingredient in m_usedIngredients) {
                    switch (ingredient.ItemID) {
                        case "Flour":
                        case "Milk":
                        case "Egg":
                            break;
                        default:
                            Singleton<AnalyticsManager>.Instance.BakingAddIngredient(ingredient.ItemID);
                            numIngredientsAdded++;
                            break;
                    }
                }
                if (numIngredientsAdded == 0) {
                    Singleton<AnalyticsManager>.Instance.BakingAddIngredient("None");
                }
            }

            if (m_usedToppingIngredient != null) {
                Singleton<AnalyticsManager>.Instance.BakingSetTopping(m_usedToppingIngredient.ItemID);
            } else {
                Singleton<AnalyticsManager>.Instance.BakingSetTopping("None");
            }

            Singleton<AnalyticsManager>.Instance.CompleteActivity();

            m_analyticsTracked = true;
        }

        m_updateInventory = true;

        // Every slice must be eaten, by either eater, before completion fires.
        m_slicesRemaining = m_slices.Length;

        Tweens.PlayTweenPosition(m_icingGroup, m_icingGroup.position + new Vector3(0, -1, 5), 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        Tweens.PlayTweenPosition(m_toppingGroup, m_toppingGroup.position + new Vector3(0, -1, 5), 0.0f, 0.5f, Tweens.EasingMode.outQuad, Tweens.EasingMode.inQuad, Tweens.EasingMode.outQuad);
        m_state = BakingState.Served;

        m_cakeWhole.gameObject.SetActive(false);
        m_cakeSliced.gameObject.SetActive(true);

        m_character.Cheer();
        m_mumAnimator.SetTrigger("Smile");
        m_mumAnimator.SetTrigger("Cheer");
        m_character.GetComponentInChildren<CharacterRecipient>().OnAteFood += EatSlice;
        m_mumAnimator.GetComponentInChildren<CharacterRecipient>().OnAteFood += delegate (EdibleObject food) {
            m_mumAnimator.SetTrigger("Eat");
            EatSlice(food);
        };

        NarratorManager.GetInstance().StartDialog(m_character.AudioClips.Kitchen.BakingCakeReady.Pick());

        m_activityUI.ShowButtonNext(false);
    }

    /// <summary>
    /// Counts down eaten slices, with a line when 5 remain; with 8 slices, for example, that is
    /// after the third bite. Completion fires at zero or below.
    /// </summary>
    private void EatSlice(EdibleObject o) {
        m_slicesRemaining--;

        if (m_slicesRemaining == 5) {
            NarratorManager.GetInstance().StartDialog(1.5f, m_character.AudioClips.Kitchen.BakingEatCake.Next());
        }

        if (m_slicesRemaining <= 0) {
            if (this.OnBakingComplete != null) {
                this.OnBakingComplete();
            }
        }
    }

    /// <summary>
    /// Tears down the activity from any stage: it cancels all timers and coroutines and, if a
    /// character-held icing pass was cut short, drops the bag and re-enables colliders. Removing
    /// delegates that were never added is a no-op in C#, so every input handler is detached
    /// unconditionally.
    /// </summary>
    public void EndActivity() {
        CancelInvoke();
        StopAllCoroutines();

        Holder holder = m_character.GetComponentInChildren<Holder>();
        if (m_icingCake && holder.HeldObject != null) {
            holder.Drop();
            Collider[] colliders = m_character.GetComponentsInChildren<Collider>();
            for (int i = 0; i < colliders.Length; ++i) {
                colliders[i].enabled = true;
            }
        }

        m_inputHandler.OnPressed -= PouringMixtureInputPress;
        m_inputHandler.OnReleased -= PouringMixtureInputRelease;
        m_inputHandler.OnDragged -= PouringMixtureInputDrag;
        m_inputHandler.OnReleased -= Released;
        m_inputHandler.OnDragged -= UpdatePointer;

        m_activityUI.ShowButtonCancel(false);
        m_activityUI.ShowButtonNext(false);
        m_character.SuppressYawn = false;
        m_character.GetComponentInChildren<Animator>().Play("Idle");
        Debug.Log("End");

        m_tinTransform.parent = transform;
        m_plateTransform.parent = transform;
        m_spoon.parent = transform;

        LayerMasksDefinitions.GetInstance().interactionType = LayerMasksDefinitions.InteractionMask.CharacterAndObjects;
        m_character.GetComponentInChildren<CharacterRecipient>().OnAteFood -= EatSlice;

        Recipient characterMouthRecipient = m_character.GetComponentInChildren<Recipient>();
        characterMouthRecipient.OnDroppedObject -= CheckIcingCharacter;

        for (int i = 0; i < m_icings.Length; ++i) {
            m_icings[i].Target.parent = transform;
        }

        // Passing true includes inactive children, which is needed because Start deactivated the
        // back-slot cosmetics.
        CosmeticEquipment[] cosmetics = m_character.GetComponentsInChildren<CosmeticEquipment>(true);

        for (int i = 0; i < cosmetics.Length; ++i) {
            if (cosmetics[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.BACK)) {
                cosmetics[i].gameObject.SetActive(true);
            }
        }

        m_character.GetComponent<CosmeticEquipmentHolder>().UpdateBackpack();

        // Only after serving, one inventory item per distinct used ingredient is removed, matched
        // by item name against ItemID. The inventory is saved only if something was removed.
        if (m_updateInventory) {
            int removed = 0;

            foreach (Ingredient ingredient in m_usedIngredients) {
                EdibleItem edibleItem = Singleton<InventoryManager>.Instance.First<EdibleItem>((e) => e.Name == ingredient.ItemID);

                if (edibleItem != null) {
                    removed += Singleton<InventoryManager>.Instance.Remove(edibleItem) ? 1 : 0;
                }
            }

            if (removed > 0)
                Singleton<InventoryManager>.Instance.Serialize();
        }

        TimeController timeController = Singleton<TimeController>.Instance;

        // The first day-one tutorial cake advances time periods until AdvancePeriod returns false
        // and marks the cake done; otherwise time is charged only if the player did at least one
        // action.
        TutorialManager tutorialManager = FindObjectOfType<TutorialManager>();
        if (tutorialManager.CurrentTutorialDay == 1 && !tutorialManager.DayOneCakeComplete) {
            while (timeController.AdvancePeriod()) ;
            tutorialManager.DayOneCakeComplete = true;
        }
        else if (m_actionsPerformed > 0) {
            timeController.EndActivity(this, Singleton<GameConfigurationManager>.Instance.Gameplay.BakingActivityModifier);
        }
    }

    private void GrabSpoon() {
        m_character.GetComponentInChildren<Holder>().Hold(m_spoon);
    }

    /// <summary>
    /// Accepts a tap and stamps the time only when more than the interval has passed since the last
    /// accepted tap; with 0.5, taps at 1.0 and 1.3 seconds give true then false.
    /// </summary>
    private bool CanTapOnIngredient() {
        if (Time.time - m_lastTapOnIngredient > m_tapOnIngredientInterval) {
            m_lastTapOnIngredient = Time.time;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Plays the clip on the chosen source and returns that index, so callers can store it for
    /// alternating or stop a looping sound later.
    /// </summary>
    private int PlaySound(AudioClip clip, int sourceIdx, bool loop = false) {
        AudioManager.GetInstance().PlaySound(m_audioSources[sourceIdx], clip, loop);
        return sourceIdx;
    }

    /// <summary>
    /// Chooses a clip from the array with Pick and plays it on the given source.
    /// </summary>
    private int PlaySound(AudioClip[] clips, int sourceIdx, bool loop = false) {
        return PlaySound(clips.Pick(), sourceIdx, loop);
    }
}
