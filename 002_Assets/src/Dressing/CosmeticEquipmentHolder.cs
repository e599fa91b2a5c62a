using System.Collections.Generic;
using UnityEngine;

// Puts cosmetics on the character: an equipped cosmetic takes its slots and replaces what used them,
// and the default cosmetics are worn wherever no equipped cosmetic takes their slots.
public class CosmeticEquipmentHolder : MonoBehaviour
{
    public delegate void CosmeticEquipmentHandler(CosmeticEquipment cosmetic);

    public event CosmeticEquipmentHandler OnEquippedCosmetic;
    public event CosmeticEquipmentHandler OnUnequippedCosmetic;
    public event CosmeticEquipmentHandler OnDisabledCosmetic;
    public event CosmeticEquipmentHandler OnFailedToEquipCosmetic;

    // What the character wears when nothing else takes the slots: children of the character,
    // or prefabs that are put on the character at start.
    [SerializeField]
    private List<CosmeticEquipment> m_defaultCosmetics = new List<CosmeticEquipment>();

    // The cosmetics put on through EquipCosmetic.
    private List<CosmeticEquipment> m_equippedCosmetics = new List<CosmeticEquipment>();

    void Awake()
    {
        // Null entries are skipped but stay in the list. GetDefaultCosmetics filters them out.
        for (int i = 0; i < m_defaultCosmetics.Count; i++)
        {
            CosmeticEquipment cosmetic = m_defaultCosmetics[i];
            if (cosmetic == null)
            {
                continue;
            }

            // A default already under the character is used as is. Otherwise a copy is attached
            // and replaces the entry, so the list afterwards holds only objects on the character.
            if (cosmetic.transform.IsChildOf(transform))
            {
                cosmetic.SetCosmeticHolder(this);
            }
            else
            {
                cosmetic = Instantiate(cosmetic);
                Attach(cosmetic);
                m_defaultCosmetics[i] = cosmetic;
            }
        }
    }

    // Puts a copy of the cosmetic on the character and returns it; what used its slots is taken off
    // and destroyed, and the default cosmetics in its slots are disabled.
    // A locked cosmetic is not equipped: returns null.
    public CosmeticEquipment EquipCosmetic(CosmeticEquipment cosmetic)
    {
        if (cosmetic == null)
        {
            return null;
        }

        if (cosmetic.Locked)
        {
            if (OnFailedToEquipCosmetic != null)
            {
                OnFailedToEquipCosmetic(cosmetic);
            }
            return null;
        }

        // Works on a copy because TakeOff removes entries from m_equippedCosmetics.
        List<CosmeticEquipment> equippedCosmetics = GetEquippedCosmetics();
        for (int i = 0; i < equippedCosmetics.Count; i++)
        {
            if (SharesSlot(equippedCosmetics[i], cosmetic))
            {
                TakeOff(equippedCosmetics[i]);
                // Destroy is deferred to the end of the frame. TakeOff has already dropped the
                // entry from the list.
                Destroy(equippedCosmetics[i].gameObject);
            }
        }

        // The argument itself is never worn. A copy is made and activated even if the source was
        // inactive.
        CosmeticEquipment equipped = Instantiate(cosmetic);
        equipped.gameObject.SetActive(true);
        Attach(equipped);
        m_equippedCosmetics.Add(equipped);

        List<CosmeticEquipment> defaultCosmetics = GetDefaultCosmetics();
        for (int i = 0; i < defaultCosmetics.Count; i++)
        {
            CosmeticEquipment defaultCosmetic = defaultCosmetics[i];
            // Only active defaults are disabled, so a default that is already hidden does not
            // raise OnDisabledCosmetic again.
            if (defaultCosmetic.gameObject.activeSelf && SharesSlot(defaultCosmetic, equipped))
            {
                defaultCosmetic.gameObject.SetActive(false);

                if (OnDisabledCosmetic != null)
                {
                    OnDisabledCosmetic(defaultCosmetic);
                }
            }
        }

        if (OnEquippedCosmetic != null)
        {
            OnEquippedCosmetic(equipped);
        }

        return equipped;
    }

    // Takes an equipped cosmetic off the character (it is left to the caller, as when it is dragged away);
    // the default cosmetics whose slots are free again come back.
    public void Unequip(CosmeticEquipment cosmetic)
    {
        // Ignores default cosmetics and anything not put on through EquipCosmetic.
        if (cosmetic == null || !m_equippedCosmetics.Contains(cosmetic))
        {
            return;
        }

        // Its parent and active state are left unchanged here.
        TakeOff(cosmetic);

        List<CosmeticEquipment> equippedCosmetics = GetEquippedCosmetics();
        List<CosmeticEquipment> defaultCosmetics = GetDefaultCosmetics();
        // A default comes back only if no remaining equipped cosmetic shares any of its slots. No
        // event is raised for it.
        for (int i = 0; i < defaultCosmetics.Count; i++)
        {
            bool covered = false;
            for (int j = 0; j < equippedCosmetics.Count; j++)
            {
                if (SharesSlot(defaultCosmetics[i], equippedCosmetics[j]))
                {
                    covered = true;
                    break;
                }
            }

            if (!covered)
            {
                defaultCosmetics[i].gameObject.SetActive(true);
            }
        }
    }

    // The cosmetics put on the character, shown or not.
    public List<CosmeticEquipment> GetEquippedCosmetics()
    {
        // Unity's == null is true for destroyed objects, so cosmetics destroyed elsewhere are
        // dropped here. The copy returned can be changed by callers.
        m_equippedCosmetics.RemoveAll(c => c == null);
        return new List<CosmeticEquipment>(m_equippedCosmetics);
    }

    // The cosmetics put on the character that are shown.
    public List<CosmeticEquipment> GetActiveCosmetics()
    {
        List<CosmeticEquipment> activeCosmetics = GetEquippedCosmetics();
        // activeSelf ignores the parents' state.
        activeCosmetics.RemoveAll(c => !c.gameObject.activeSelf);
        return activeCosmetics;
    }

    /// <summary>
    /// A copy without null entries.
    /// </summary>
    public List<CosmeticEquipment> GetDefaultCosmetics()
    {
        List<CosmeticEquipment> defaultCosmetics = new List<CosmeticEquipment>(m_defaultCosmetics);
        defaultCosmetics.RemoveAll(c => c == null);
        return defaultCosmetics;
    }

    // After the back cosmetics were all shown or hidden from outside (baking): hides again the default
    // cosmetics of the back that an equipped cosmetic replaces.
    public void UpdateBackpack()
    {
        List<CosmeticEquipment> equippedCosmetics = GetEquippedCosmetics();
        List<CosmeticEquipment> defaultCosmetics = GetDefaultCosmetics();
        for (int i = 0; i < defaultCosmetics.Count; i++)
        {
            // Only hides defaults and never shows them; defaults outside the back slot are left
            // alone.
            if (!defaultCosmetics[i].GetSlotsUsed().Contains(CosmeticEquipment.CosmeticEquipmentSlotType.BACK))
            {
                continue;
            }

            for (int j = 0; j < equippedCosmetics.Count; j++)
            {
                if (SharesSlot(defaultCosmetics[i], equippedCosmetics[j]))
                {
                    defaultCosmetics[i].gameObject.SetActive(false);
                    break;
                }
            }
        }
    }

    // Binds the cosmetic to the character's skeleton and makes it a child of the character.
    private void Attach(CosmeticEquipment cosmetic)
    {
        // Before parenting, so that the cosmetic's own bones are not taken for the character's.
        CosmeticEquipmentizer[] equipmentizers = cosmetic.GetComponentsInChildren<CosmeticEquipmentizer>(true);
        for (int i = 0; i < equipmentizers.Length; i++)
        {
            equipmentizers[i].Equip(transform);
        }

        cosmetic.transform.SetParent(transform, false);
        cosmetic.transform.localPosition = Vector3.zero;
        cosmetic.transform.localRotation = Quaternion.identity;
        cosmetic.SetCosmeticHolder(this);
    }

    private void TakeOff(CosmeticEquipment cosmetic)
    {
        m_equippedCosmetics.Remove(cosmetic);

        CosmeticEquipmentizer[] equipmentizers = cosmetic.GetComponentsInChildren<CosmeticEquipmentizer>(true);
        for (int i = 0; i < equipmentizers.Length; i++)
        {
            equipmentizers[i].Unequip();
        }

        if (OnUnequippedCosmetic != null)
        {
            OnUnequippedCosmetic(cosmetic);
        }
    }

    /// <summary>
    /// True when the two have at least one slot in common; the argument order does not matter. A
    /// cosmetic using no slots shares with nothing.
    /// </summary>
    private static bool SharesSlot(CosmeticEquipment a, CosmeticEquipment b)
    {
        List<CosmeticEquipment.CosmeticEquipmentSlotType> slots = b.GetSlotsUsed();
        foreach (CosmeticEquipment.CosmeticEquipmentSlotType slot in a.GetSlotsUsed())
        {
            if (slots.Contains(slot))
            {
                return true;
            }
        }
        return false;
    }
}
