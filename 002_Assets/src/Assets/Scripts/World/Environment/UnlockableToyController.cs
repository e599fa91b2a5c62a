/*
 * Ties an unlockable object to one toy type. It is visible at start when the inventory holds a toy
 * of that type and shown when one is added, and its purchase screenshots are chosen by toy type.
 */
using UnityEngine;

// This one is weird because it is a concrete type
// but has logic for each ToyItemType (enum)
public class UnlockableToyController: UnlockableController<ToyItem>
{
    [SerializeField]
    private ToyItemType m_toyItemType;

    protected override bool Matches(ToyItem item)
    {
        return item.ToyItemType == m_toyItemType;
    }

    protected override IAPView.IAPScreenshots ScreenShotType()
    {
        switch(m_toyItemType)
        {
            case ToyItemType.Kite:
                return IAPView.IAPScreenshots.Kite;
            case ToyItemType.Blocks:
                return IAPView.IAPScreenshots.BuildingBlocks;
        }

        // Any type other than kite or blocks falls through to the scooter screenshots.
        return IAPView.IAPScreenshots.Scooter;
    }

    protected override bool VisibleAtStart()
    {
        switch (m_toyItemType)
        {
            default:
                return Singleton<InventoryManager>.Instance.First<ToyItem>(
                    (item) =>
                    {
                        return item.ToyItemType == m_toyItemType;
                    }) != null;
        }
    }
}
