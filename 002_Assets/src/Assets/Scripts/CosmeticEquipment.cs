using System.Collections.Generic;
using UnityEngine;

// A piece of clothing the character can wear: the slots it takes on the character, and the holder it was put on.
public class CosmeticEquipment : MonoBehaviour
{
    public enum CosmeticEquipmentSlotType
    {
        HEAD,
        HAIR,
        HELMET,
        FACIAL_HAIR,
        MOUTH,
        EYES,
        EARS,
        TORSO,
        SHOULDER_LEFT,
        SHOULDER_RIGHT,
        BACK,
        ARMS,
        ELBOW_LEFT,
        ELBOW_RIGHT,
        BRACER_LEFT,
        BRACER_RIGHT,
        HANDS,
        WEAPON_LEFT,
        WEAPON_RIGHT,
        WAIST,
        LEGS,
        KNEE_LEFT,
        KNEE_RIGHT,
        FEET
    }

    [SerializeField] private List<CosmeticEquipmentSlotType> m_slotsUsed = new List<CosmeticEquipmentSlotType>();
    [SerializeField] private bool m_locked = false;

    // Not serialized: a copy of an equipped cosmetic is not equipped yet.
    private CosmeticEquipmentHolder m_cosmeticHolder;

    // A locked cosmetic (content not bought yet) cannot be equipped.
    public bool Locked
    {
        get { return m_locked; }
        set { m_locked = value; }
    }

    public List<CosmeticEquipmentSlotType> GetSlotsUsed()
    {
        return m_slotsUsed;
    }

    // The holder this cosmetic was equipped on. It stays set once the cosmetic is unequipped:
    // the dressing activity tells a cosmetic taken off the character from one of the closet by it.
    public CosmeticEquipmentHolder GetCosmeticHolder()
    {
        return m_cosmeticHolder;
    }

    // Called by the holder that equips this cosmetic.
    public void SetCosmeticHolder(CosmeticEquipmentHolder holder)
    {
        m_cosmeticHolder = holder;
    }
}
