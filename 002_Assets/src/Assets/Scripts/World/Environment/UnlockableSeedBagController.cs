/*
 * Ties an unlockable object to one seed type. It starts visible if the inventory already holds a
 * seed of that type, appears when such a seed is added, and uses the garden purchase screenshots.
 */
using UnityEngine;

public class UnlockableSeedBagController: UnlockableController<SeedItem>
{
    [SerializeField]
    string m_seedType;

    protected override bool Matches(SeedItem item)
    {
        return item.SeedType == m_seedType;
    }

    protected override IAPView.IAPScreenshots ScreenShotType()
    {
        return IAPView.IAPScreenshots.Garden;
    }

    protected override bool VisibleAtStart()
    {
        return Singleton<InventoryManager>.Instance.First<SeedItem>((item) => item.SeedType == m_seedType) != null;
    }
}
