/*
 * A recipient on the character. Objects dropped on its child recipients are re-dropped on it, and
 * any drop that carries an EdibleObject, on the dragged object or on its Target, is eaten: an
 * effect plays at the mouth, OnAteFood is raised, the food is destroyed and two sounds play.
 * GetPivotPosition puts helmets at the head, torso equipment at the torso and food in front of the
 * mouth, and otherwise uses the base pivot.
 */
using UnityEngine;

/// <summary>
/// Recipient on the character that accepts food and cosmetics dropped on it.
/// </summary>
public class CharacterRecipient : Recipient
{
    public delegate void FoodHandler(EdibleObject food);

    public Transform mouthPosition, headPosition, torsoPosition;
    public Transform rightHandPosition;
    /// <summary>
    /// Child recipients whose dropped objects are forwarded to this recipient.
    /// </summary>
    public Recipient[] childRecipients;
    /// <summary>
    /// Invoked when an edible object is eaten.
    /// </summary>
    public event FoodHandler OnAteFood;

    [SerializeField]
    AudioSource m_chompAudio;
    [SerializeField]
    AudioSource m_eatingAudio;
    void Start()
    {
        for (int i = 0; i < childRecipients.Length; i++)
        {
            // Drops on each child recipient are re-dropped on this recipient.
            childRecipients[i].OnDroppedObject += DropOnRecipient;
        }
        OnDroppedObject += CheckIfIsFood;
    }

    void CheckIfIsFood(DraggableObject draggable)
    {
        // The dragged object is checked first, then its Target.
        EdibleObject edible = draggable.GetComponent<EdibleObject>();
        if (edible == null)
        {
            edible = draggable.Target.GetComponent<EdibleObject>();
        }
        if (edible != null)
        {
            // The effect spawns 0.4 units above the mouth and is tinted with the food's main and
            // detail colours.
            EffectsManager.GetInstance().EatingEffect(this.mouthPosition.position + new Vector3(0,0.4f,0), edible.mainColor, edible.detailColor);

            if (OnAteFood != null)
            {
                // Subscribers run before the food is destroyed, so they can still read it.
                OnAteFood(edible);
            }
            // Destroys whichever object carried the EdibleObject, which may be the Target rather
            // than the dragged object.
            Destroy(edible.gameObject);
            m_chompAudio.Play();
            m_eatingAudio.Play();
        }
    }

    public override Vector3 GetPivotPosition(DraggableObject draggable)
    {
        var equip = draggable.Target.GetComponent<CosmeticEquipment>();
        if (equip != null)
        {
            var slots = equip.GetSlotsUsed();
            // Helmet is checked before torso, so equipment that uses both slots pivots at the
            // head.
            if (slots.Contains(CosmeticEquipment.CosmeticEquipmentSlotType.HELMET))
            {
                return headPosition.position;
            }
            else if (slots.Contains(CosmeticEquipment.CosmeticEquipmentSlotType.TORSO))
            {
                return torsoPosition.position;
            }
        }
        var edible = draggable.GetComponent<EdibleObject>();
        if (edible == null)
        {
            edible = draggable.Target.GetComponent<EdibleObject>();
        }
        if (edible != null)
        {
            // Food pivots half a unit along the mouth's forward direction.
            return mouthPosition.position + mouthPosition.forward * 0.5f;
        }
        return base.GetPivotPosition(draggable);
    }
}
