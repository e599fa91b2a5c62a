using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Spawns Dad in the gardening environments, keeps him near the character and stores delivered
/// ingredients and plants in his basket slots.
/// </summary>
public class DadGardeningManager : MonoBehaviour {
    #region Control Variables
    [SerializeField] private string m_dadAssetPath = "Prefabs/Characters/Dad";

    /// <summary>
    /// Delay between tuto dialogs.
    /// </summary>
    private float m_incentiveInterval = 15;
    #endregion

    #region Dad
    /// <summary>
    /// Instantiated animator prefab.
    /// </summary>
    [SerializeField] private Animator m_animator;

    /// <summary>
    /// Head look at manager.
    /// </summary>
    [SerializeField] private LookAtOverride m_headLookAt;

    /// <summary>
    /// The navigator instance.
    /// </summary>
    [SerializeField] private NavigatorBehaviour m_navigator;

    /// <summary>
    /// Flag indicating weather he must follow gardening camera or not.
    /// </summary>
    private bool m_followCamera;

    /// <summary>
    /// Environments where he shows up.
    /// </summary>
    [SerializeField] private List<Environment> m_validEnvironments;

    /// <summary>
    /// Dad different positions.
    /// </summary>
    [SerializeField] private Transform[] m_positions;
    #endregion

    #region Basket
    /// <summary>
    /// Ingredients basket recipients.
    /// </summary>
    [SerializeField] private Recipient[] m_ingredientsRecipient;

    /// <summary>
    /// Basket holder for the animator.
    /// </summary>
    [SerializeField] private BasketHolder m_basketHolder;

    /// <summary>
    /// Dad is going to be unloaded AFTER this environment transition.
    /// </summary>
    [SerializeField] private Environment m_unloadOnTransition;

    /// <summary>
    /// Basket slot where to drop next ingredient.
    /// </summary>
    private int m_basketIndex;
    #endregion

    #region Incentives
    /// <summary>
    /// Time of the last incentive dialogue.
    /// </summary>
    private float m_lastIncentive;
    #endregion	

    /// <summary>
    /// Ingredient being delivered.
    /// </summary>
    private IngredientView m_characterIngredientView;

    /// <summary>
    /// Plant being delivered.
    /// </summary>
    private GardenPlantView m_characterPlantView;

    #region Vases
    /// <summary>
    /// Flower vases (must be place next to basket).
    /// </summary>
    [SerializeField] private Vase[] m_vases;

    /// <summary>
    /// Current vase index.
    /// </summary>
    private int m_currentVaseIndex;
    #endregion

    /// <summary>
    /// Cache flag indicating if the plant has ingredients inside.
    /// </summary>
    private bool m_hasIngredients;

    #region Audio
    /// <summary>
    /// Audio for SFX.
    /// </summary>
    private AudioSource m_audioSourceSFX;

    /// <summary>
    /// SFX to use when items are collected.
    /// </summary>
    [SerializeField] private AudioClip[] m_collectedItemSFX;
    private int m_collectedItemSfxIndex;

    /// <summary>
    /// SFX to use when hovering to basket.
    /// </summary>
    [SerializeField] private AudioClip[] m_hummingSFX;
    private int m_hummingSfxIndex;

    /// <summary>
    /// Character audio clips.
    /// </summary>
    [SerializeField] private CharacterBehaviourAudioClips m_audioClips;
    #endregion

    #region Executions
    private void Start() {
        EnvironmentManager environmentManager = EnvironmentManager.GetInstance();
        // The follow-camera subscription is guarded by m_followCamera so GetCloserToCharacter is
        // attached at most once. The basket reset runs after the load/unload branch, and it also
        // runs when the unload environment is itself a valid one.
        environmentManager.BeginTransition += (transition) => {
            if (m_validEnvironments.Contains(transition.Environment)) {
                // Needs to be loaded.
                LoadDad();

                if (!m_followCamera) {
                    CharacterBehaviour.GetInstance().OnArrivedAtPosition += GetCloserToCharacter;
                    m_followCamera = true;
                }
            } else if (m_followCamera) {
                // Needs to be unloaded.
                CharacterBehaviour.GetInstance().OnArrivedAtPosition -= GetCloserToCharacter;
                m_followCamera = false;
            }
            if (m_unloadOnTransition == transition.Environment) {
                Unload();
            }
        };
        // Leaving every valid environment destroys the instance. A destroyed Unity object compares
        // equal to null, so LoadDad spawns a fresh one on the next valid transition.
        environmentManager.EndTransition += () => {
            if (!m_validEnvironments.Contains(environmentManager.CurrentEnvirontment)) {
                KillDad();
            }
        };

        // Capture items dropped on player.
        Recipient characterReceipt = CharacterBehaviour.GetInstance().GetComponent<Recipient>();
        characterReceipt.OnDroppedObject += DropOnCharacter;
    }
    #endregion

    #region API
    private void DropOnCharacter(DraggableObject draggable) {
        if (m_validEnvironments.Contains(EnvironmentManager.GetInstance().CurrentEnvirontment)) {
            IngredientView ingredientView = draggable.GetComponent<IngredientView>();

            if (ingredientView != null) {
                m_characterIngredientView = ingredientView;

                // Move character into place.
                CharacterBehaviour character = CharacterBehaviour.GetInstance();
                character.OnArrivedAtPosition += ArrivedAtDad;
                // The offset uses world axes, one unit forward and one right.
                // CharacterDeliverToBasket uses Dad's own right vector instead.
                character.Move(m_animator.transform.position + Vector3.forward + Vector3.right, false);
                // Cancel handlers are attached after Move, so movement events that Move raises
                // synchronously do not reach them. Later player moves then cancel the pending
                // delivery.
                character.OnMoveToPosition += CancelIngredientDelivery;
                character.OnChangedPath += CancelIngredientDelivery;
                character.OnCanceledMovement += CancelIngredientDelivery;

                // Stops dad.
                m_navigator.Stop();
            }
        }
    }

    private void LoadDad() {
        if (m_animator == null) {
            Animator gardenerDad = Resources.Load<Animator>(m_dadAssetPath);
            Animator instanceDad = Instantiate<Animator>(gardenerDad);
            // Dad always spawns at the first position, so m_positions needs at least one entry.
            instanceDad.transform.position = m_positions[0].position;
            m_animator = instanceDad;

            // Setup character.
            m_navigator = instanceDad.GetComponent<NavigatorBehaviour>();
            m_headLookAt = instanceDad.GetComponentInChildren<LookAtOverride>();
            m_basketHolder = m_animator.GetComponent<BasketHolder>();

            // React to navigator signals.
            m_navigator.OnMoveToPosition += (n, d, i) => {
                HummingSfx();
                m_animator.ResetTrigger("Idle");
                // Stopping the idle loop and clearing any pending Idle trigger keeps an idle
                // animation from overriding Walk.
                CancelInvoke("IdleVariation");
                m_animator.SetTrigger("Walk");
                m_headLookAt.Stop();
            };
            m_navigator.OnArrivedAtPosition += (n, d) => {
                m_animator.SetTrigger("Idle");

                // Lookat camera on the floor.
                Vector3 euler = Quaternion.LookRotation(CameraManager.GetInstance().GetActiveCamera().transform.position - m_animator.transform.position).eulerAngles;
                euler.z = 0;
                Tweens.PlayTweenRotation(m_animator.transform, euler, 0.25f, Tweens.EasingMode.outQuad);

                // IdleVariation reschedules itself, so only the first variation is delayed 4 to 10
                // s here.
                Invoke("IdleVariation", Random.Range(4f, 10f));
                LookAtCharacter();
            };
            m_navigator.OnCanceledMovement += (n, d, i) => {
                m_animator.SetTrigger("Idle");

                // Lookat camera on the floor.
                Vector3 euler = Quaternion.LookRotation(CameraManager.GetInstance().GetActiveCamera().transform.position - m_animator.transform.position).eulerAngles;
                euler.z = 0;
                Tweens.PlayTweenRotation(m_animator.transform, euler, 0.25f, Tweens.EasingMode.outQuad);

                Invoke("IdleVariation", Random.Range(4f, 10f));
                LookAtCharacter();
            };

            // React to draggables being dropped.
            m_ingredientsRecipient = m_animator.GetComponentsInChildren<Recipient>();
            for (int i = 0; i < m_ingredientsRecipient.Length; i++) {
                m_ingredientsRecipient[i].OnDroppedObject += (draggable) => {
                    // Passing true includes inactive children. If no ingredient is found the drop
                    // is treated as a plant, which may be null and is then ignored.
                    IngredientView ingredientView = draggable.Target.GetComponentInChildren<IngredientView>(true);
                    if (ingredientView != null) {
                        DropIngredientInBasket(ingredientView);
                    } else {
                        GardenPlantView plant = draggable.Target.GetComponent<GardenPlantView>();
                        DroppedFlowerInBasket(plant);
                    }
                };

                PressableObject pressable = m_ingredientsRecipient[i].GetComponent<PressableObject>();
                pressable.OnClicked += () => {
                    // Clicking the basket while holding an ingredient or plant makes the character
                    // walk over and deliver it. With empty hands a click does nothing.
                    Transform draggable = CharacterBehaviour.GetInstance().GetComponent<Holder>().HeldObject;
                    if (draggable != null) {
                        IngredientView ingredientView = draggable.GetComponentInChildren<IngredientView>();
                        if (ingredientView != null) {
                            m_characterIngredientView = ingredientView;
                            CharacterDeliverToBasket();
                        } else {
                            GardenPlantView plant = draggable.GetComponentInChildren<GardenPlantView>();
                            if (plant != null) {
                                m_characterPlantView = plant;
                                CharacterDeliverToBasket();
                            }
                        }
                    }
                };
            }

            m_audioSourceSFX = m_animator.GetComponent<AudioSource>();
        }
    }

    /// <summary>
    /// With no arguments, CancelInvoke stops every pending Invoke on this component, including the
    /// IdleVariation loop and the delayed LookAtCharacter.
    /// </summary>
    private void KillDad() {
        CancelInvoke();
        if (m_animator != null) {
            Destroy(m_animator.gameObject);
        }
    }

    /// <summary>
    /// Gets character right into place to drop item on basket.
    /// </summary>
    private void CharacterDeliverToBasket() {
        CharacterBehaviour character = CharacterBehaviour.GetInstance();
        character.OnArrivedAtPosition += ArrivedAtDad;
        character.Move(m_animator.transform.position + Vector3.forward + m_animator.transform.right, false);
        character.OnMoveToPosition += CancelIngredientDelivery;
        character.OnChangedPath += CancelIngredientDelivery;
        character.OnCanceledMovement += CancelIngredientDelivery;

        // Dad stops so the delivery target next to him stays valid while the character walks.
        m_navigator.Stop();
    }

    /// <summary>
    /// Resets the basket state.
    /// </summary>
    private void Unload() {
        m_basketIndex = 0;
        if (m_hasIngredients) {
            m_hasIngredients = false;
        }
    }

    /// <summary>
    /// Drops an ingredient inside the basket in the next slot.
    /// </summary>
    /// <param name="ingredient"></param>
    private void DropIngredientInBasket(IngredientView ingredient) {
        Debug.Log(ingredient);
        if (ingredient != null) {
            m_hasIngredients = true;

            // Save ingredient.
            Inventory.SaveIngredient(ingredient.Model);
            Singleton<AnalyticsManager>.Instance.GardenBasketDrop(ingredient.Model.ItemID);

            // An EdibleItem is added and saved only when no item with this name exists, so
            // repeated drops create no duplicates.
            if (Singleton<InventoryManager>.Instance.First<EdibleItem>((item) => item.Name == ingredient.Model.ItemID) == null) {
                Singleton<InventoryManager>.Instance.Add(new EdibleItem() { Name = ingredient.Model.ItemID });
                Singleton<InventoryManager>.Instance.Serialize();
            }

            // Plant in garden can get destroyed after harvesting it.
            GardenPlantView plant = ingredient.Target.GetComponent<GardenPlantView>();
            if (plant != null) {
                ingredient.Target = ingredient.transform;

                // Destroy garden plant.
                Destroy(plant.gameObject);
            }

            // Tuto dialogs.
            if (Time.time - m_lastIncentive > m_incentiveInterval) {
                if (!TutorialManager.Instance.DayTwoItemDropBasket) {
                    // The tutorial clip list must hold at least two clips, since indices 0 and 1
                    // are read.
                    NarratorManager.GetInstance().StartDialog(this.m_audioClips.Garden.TutorialDropInBasket[0], m_audioClips.Garden.TutorialDropInBasket[1]);
                    TutorialManager.Instance.DayTwoItemDropBasket = true;
                } else {
                    if (Random.Range(0f, 1f) > 0.5f) {
                        NarratorManager.GetInstance().StartDialog(m_audioClips.Garden.BasketDropIngredient[0], m_audioClips.Garden.BasketDropIngredient[1]);
                    }
                }

                m_lastIncentive = Time.time;
            }

            // Drop ingredient on basket, and reset ingredient's local position.
            if (m_basketHolder.basketSlots[m_basketIndex].childCount > 0) {
                Destroy(m_basketHolder.basketSlots[m_basketIndex].GetChild(0).gameObject);
            }
            // Stopping tweens on both Target and the view keeps anything from moving the item
            // after it is parented into the slot.
            ingredient.GetComponent<Collider>().enabled = false;
            Tweens.StopTweens(ingredient.Target);
            Tweens.StopTweens(ingredient.transform);

            // Deactivate all abilities.
            ingredient.Target.SetParent(m_basketHolder.basketSlots[m_basketIndex]);
            // Gravity is disabled so the item stays at its carried pose in the slot.
            DraggableGravity[] gravities = ingredient.Target.GetComponentsInChildren<DraggableGravity>();
            foreach (DraggableGravity gravity in gravities) {
                gravity.enabled = false;
            }

            // Set location.
            ingredient.Target.localPosition = ingredient.carriedOffset;
            ingredient.Target.localEulerAngles = ingredient.carriedEulerAngles;

            Debug.Log("Basket Index " + m_basketIndex);

            m_basketIndex++;
            if (m_basketIndex >= m_basketHolder.basketSlots.Length) {
                m_basketIndex = 0;
            }

            // Make Dad react.    
            m_headLookAt.Stop();
            // Dad only plays the acknowledge gesture while standing. Head tracking is disabled and
            // comes back three seconds later through LookAtCharacter.
            if (!m_navigator.Moving) {
                m_headLookAt.enabled = false;
                m_animator.SetTrigger("Acknowledge");
                Invoke("LookAtCharacter", 3);
            }

            CollectItemSfx();
        }
    }

    /// <summary>
    /// Drops the plant in a vase, and the vase in the basket.
    /// </summary>
    /// <param name="plant"></param>
    private void DroppedFlowerInBasket(GardenPlantView plant) {
        Debug.Log(plant);
        if (plant != null) {
            int vaseIndex = GetVaseIndex();
            // The vase records the plant model, while the plant object itself is parented into the
            // basket slot.
            m_vases[vaseIndex].SetPlant(plant.Model);

            // Drop ingredient on basket, and reset ingredient's local position.
            if (m_basketHolder.basketSlots[m_basketIndex].childCount > 0) {
                Destroy(m_basketHolder.basketSlots[m_basketIndex].GetChild(0).gameObject);
            }

            {
                Collider[] colliders = plant.GetComponentsInChildren<Collider>();
                for (int i = 0; i < colliders.Length; i++) {
                    colliders[i].enabled = false;
                }
            }
            Tweens.StopTweens(plant.Target);
            Tweens.StopTweens(plant.transform);

            // Deactivate all abilities.
            plant.Target.SetParent(m_basketHolder.basketSlots[m_basketIndex]);
            DraggableGravity[] gravities = plant.Target.GetComponentsInChildren<DraggableGravity>();
            foreach (DraggableGravity gravity in gravities) {
                gravity.enabled = false;
            }

            // Set location.
            plant.Target.localPosition = plant.carriedOffset;
            plant.Target.localEulerAngles = plant.carriedEulerAngles;

            Debug.Log("Flower put in Vase.");

            m_basketIndex++;
            if (m_basketIndex >= m_basketHolder.basketSlots.Length) {
                m_basketIndex = 0;
            }

            CollectItemSfx();
        }
    }

    /// <summary>
    /// Picks the vase for the next plant.
    /// </summary>
    private int GetVaseIndex() {
        // Check if there is an empty vase.
        for (int i = 0; i < m_vases.Length; i++) {
            // There is no break, so this picks the last empty vase. With no empty vase it
            // continues round-robin from the stored index. Example: three vases with 0 and 2 empty
            // returns 2 and leaves the next index at 0.
            if (!m_vases[i].HasPlant) {
                m_currentVaseIndex = i;
            }
        }

        int currentVaseIndex = m_currentVaseIndex;
        m_currentVaseIndex++;
        if (m_currentVaseIndex >= m_vases.Length) {
            m_currentVaseIndex = 0;
        }

        return currentVaseIndex;
    }
    #endregion

    #region Callbacks
    /// <summary>
    /// Character delivering an item gets close to Dad.
    /// </summary>
    /// <param name="nav"></param>
    /// <param name="pos"></param>
    private void ArrivedAtDad(Transform nav, Vector3 pos) {
        // An ingredient takes precedence over a plant. The held object is released before being
        // placed in the basket.
        if (m_characterIngredientView != null) {
            CharacterBehaviour.GetInstance().GetComponent<Holder>().Drop();
            DropIngredientInBasket(m_characterIngredientView);
        } else if (m_characterPlantView != null) {
            CharacterBehaviour.GetInstance().GetComponent<Holder>().Drop();
            DroppedFlowerInBasket(m_characterPlantView);
        }

        CancelIngredientDelivery(nav, pos, true);
        // After delivering, the character walks 4 units along world +z, away from Dad.
        CharacterBehaviour.GetInstance().Move(CharacterBehaviour.GetInstance().transform.position + new Vector3(0, 0, 4), false);
    }

    /// <summary>
    /// Cancels the ingredient delivery when character stops moving.
    /// </summary>
    /// <param name="nav"></param>
    /// <param name="pos"></param>
    /// <param name="input"></param>
    private void CancelIngredientDelivery(Transform nav, Vector3 pos, bool input) {
        // Handlers are detached and the pending ingredient cleared only when input is true. Other
        // events leave the delivery pending.
        if (input) {
            CharacterBehaviour character = CharacterBehaviour.GetInstance();
            character.OnArrivedAtPosition -= ArrivedAtDad;
            character.OnMoveToPosition -= CancelIngredientDelivery;
            character.OnChangedPath -= CancelIngredientDelivery;
            character.OnCanceledMovement -= CancelIngredientDelivery;

            m_characterIngredientView = null;
        }
    }

    /// <summary>
    /// Moves Dad nearby the character.
    /// </summary>
    /// <param name="navigator"></param>
    /// <param name="position"></param>
    private void GetCloserToCharacter(Transform navigator, Vector3 position) {
        // Picks the spot nearest the character's arrival point. On a tie the lower index wins, and
        // m_positions must not be empty.
        int closest = 0;
        float dist = Vector3.Distance(m_positions[closest].position, position);
        for (int i = 1; i < m_positions.Length; i++) {
            float d = Vector3.Distance(m_positions[i].position, position);
            if (d < dist) {
                dist = d;
                closest = i;
            }
        }

        // Dad only moves when he is more than 0.5 units from the chosen spot, so he is not re-sent
        // to where he already stands.
        if (Vector3.Distance(m_navigator.transform.position, m_positions[closest].position) > 0.5f) {
            m_navigator.Move(m_positions[closest].position, false);
        }
    }

    /// <summary>
    /// Allows DAD to randomly look at some directions.
    /// </summary>
    private void IdleVariation() {
        m_headLookAt.Stop();

        // The integer Range excludes 10, so values 5 to 9 pick A. That is an even split.
        if (Random.Range(0, 10) > 4) {
            m_animator.SetTrigger("IdleVariationA");
        } else {
            m_animator.SetTrigger("IdleVariationB");
        }

        // The next variation comes 10 to 16 s later. The head is pointed back at the character 5.5
        // s after each variation.
        Invoke("IdleVariation", Random.Range(10f, 16f));
        Invoke("LookAtCharacter", 5.5f);
    }

    /// <summary>
    /// Lookat to character.
    /// </summary>
    private void LookAtCharacter() {
        // Head tracking is re-enabled here because the acknowledge reaction turns it off.
        m_headLookAt.enabled = true;
        m_headLookAt.LookAt(CharacterBehaviour.GetInstance().HeadLookAt.transform);
    }
    #endregion

    #region Audio
    private void CollectItemSfx() {
        // Clips cycle in order. The array must not be empty.
        PlaySfxClip(m_collectedItemSFX[m_collectedItemSfxIndex]);
        m_collectedItemSfxIndex++;
        if (m_collectedItemSfxIndex >= m_collectedItemSFX.Length) {
            m_collectedItemSfxIndex = 0;
        }
    }

    private void HummingSfx() {
        PlaySfxClip(m_hummingSFX[m_hummingSfxIndex]);
        m_hummingSfxIndex++;
        if (m_hummingSfxIndex >= m_hummingSFX.Length) {
            m_hummingSfxIndex = 0;
        }
    }

    /// <summary>
    /// Plays a clip on the SFX audio source.
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="delay"></param>
    /// <param name="loop"></param>
    private void PlaySfxClip(AudioClip clip, float delay = 0f, bool loop = false) {
        // A missing audio source or clip skips the sound silently.
        if (m_audioSourceSFX == null) {
            return;
        }
        if (clip == null) {
            return;
        }
        m_audioSourceSFX.clip = clip;
        m_audioSourceSFX.loop = loop;
        m_audioSourceSFX.PlayDelayed(delay);
    }
    #endregion
}
