using UnityEngine;
using UnityEngine.UI;

// The store panel for locked content: shows the screenshot of what was tapped, with a buy and a close button.
public class IAPView : MonoBehaviour
{
    public enum IAPScreenshots
    {
        Garden,
        Kite,
        BuildingBlocks,
        Scooter,
        Wardrobe
    }

    private static IAPView _instance;

    public static IAPView GetInstance()
    {
        if (_instance == null)
        {
            _instance = FindObjectOfType<IAPView>();
        }
        return _instance;
    }

    [SerializeField]
    private GameObject m_panel;
    [SerializeField]
    private Image m_screenshotImage;
    // One sprite per IAPScreenshots value, in the enum's order.
    [SerializeField]
    private Sprite[] m_screenshots;
    [SerializeField]
    private Button m_buttonBuy;
    [SerializeField]
    private Button m_buttonClose;

    private void Awake()
    {
        _instance = this;

        m_buttonBuy.onClick.AddListener(Buy);
        m_buttonClose.onClick.AddListener(ClosePanel);
    }

    public void OpenPanel(IAPScreenshots screenshot)
    {
        m_screenshotImage.sprite = m_screenshots[(int)screenshot];
        m_panel.SetActive(true);
    }

    private void ClosePanel()
    {
        m_panel.SetActive(false);
    }

    private void Buy()
    {
        Debug.Log("IAPView::Buy");
        SGUSDKCallback.Instance.Buy();
    }
}
