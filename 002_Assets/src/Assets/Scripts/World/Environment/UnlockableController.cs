/*
 * Decides whether an unlockable world object is shown. In freemium mode, the object shows once
 * freemium is unlocked. Otherwise, a freemium item is hidden behind a parcel prefab loaded from
 * m_parcelId until a purchase swaps them back, and clicking the parcel opens the purchase panel.
 * Outside freemium mode, VisibleAtStart sets the starting visibility, and the object appears when
 * a matching item of type T is added to the inventory.
 */
using UnityEngine;

public abstract class UnlockableController<T> : MonoBehaviour
       where T : InventoryItem
{
    [SerializeField]
    private string m_parcelId = "Prefabs/Freemium/Parcels/";
    [SerializeField]
    private GameObject m_inventoryObject;
    private GameObject m_parcelInst;

    [SerializeField]
    private string m_textureId;

    [SerializeField]
    private bool m_freemiumItem;

    protected abstract bool VisibleAtStart();
    protected abstract bool Matches(T item);
    protected abstract IAPView.IAPScreenshots ScreenShotType();

    private void Start()
    {
        if (IAPManager.Freemium)
        {
            if (IAPManager.FreemiumUnlocked)
            {
                SetFreemium(true);
            }
            else if(m_freemiumItem)
            {
                SetFreemium(false);
				GameObject original = Resources.Load<GameObject>(m_parcelId);
				m_parcelInst = Instantiate(original, transform);
                m_parcelInst.transform.position = transform.position;

                FreemiumParcelView view = m_parcelInst.GetComponent<FreemiumParcelView>();
                if (view != null)
                {
                    view.SetTexture(m_textureId);
                }

                m_parcelInst.GetComponent<PressableObject>().OnClicked += 
                    () => IAPView.GetInstance().OpenPanel(ScreenShotType());

                Singleton<IAPManager>.Instance.OnPurchased += OnPurchased;
            }
        }
        else
        {
            m_inventoryObject.SetActive(VisibleAtStart());
            Singleton<InventoryManager>.Instance.ItemAdded += ItemAdded;
        }
    }

    private void OnPurchased(string payload)
    {
        SetFreemium(true);
        Destroy(m_parcelInst);
        m_parcelInst = null;
    }

    /// <summary>
    /// Unsubscribes from both events, even when Start subscribed to only one.
    /// </summary>
    private void OnDestroy()
    {
        Singleton<InventoryManager>.Instance.ItemAdded -= ItemAdded;
        Singleton<IAPManager>.Instance.OnPurchased -= OnPurchased;
    }

    private void ItemAdded(InventoryItem item)
    {
        // Only hidden objects react, so once shown, an object is not hidden again through this
        // path.
        if (!m_inventoryObject.activeInHierarchy)
        {
            // Items of other types fail the cast and are ignored.
            T obj = item as T;
            if (obj == null)
            {
                return;
            }

            m_inventoryObject.SetActive(Matches(obj));
        }
    }

    private void SetFreemium(bool unlocked)
    {
        if (m_inventoryObject != null)
        {
            m_inventoryObject.SetActive(unlocked);
        }

        // The parcel is always set opposite to the object: unlocked hides the parcel, and locked
        // shows it.
        if (m_parcelInst != null)
        {
            m_parcelInst.SetActive(!unlocked);
        }
    }
}
