using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// The screen that presents what came in the parcel: shows the items one after another with the
// voice over, then raises onPresentationFinished (DeliveryCrate destroys the screen and the items).
public class ParcelScreen : MonoBehaviour
{
    [SerializeField]
    private Transform m_presentationPivot;
    [SerializeField]
    private Renderer[] m_boxRenderers;

    // Seconds each item is shown.
    [SerializeField]
    private float m_itemDuration = 2.5f;
    [SerializeField]
    private float m_popInDuration = 0.3f;

    public List<GameObject> itemsToPresent = new List<GameObject>();

    public VoiceOverItemReference VoiceOver { get; set; }

    public UnityEvent onPresentationFinished = new UnityEvent();

    public void SetBoxColor(Color color)
    {
        for (int i = 0; i < m_boxRenderers.Length; i++)
        {
            m_boxRenderers[i].material.color = color;
        }
    }

    void Start()
    {
        StartCoroutine(Present());
    }

    private IEnumerator Present()
    {
        float voiceOverEnd = Time.time;
        if (VoiceOver != null)
        {
            voiceOverEnd += AudioManager.GetInstance().PlayVoice(VoiceOver);
        }

        for (int i = 0; i < itemsToPresent.Count; i++)
        {
            GameObject item = itemsToPresent[i];
            Transform itemTransform = item.transform;
            Vector3 scale = itemTransform.localScale;
            itemTransform.SetParent(m_presentationPivot, false);
            itemTransform.localPosition = Vector3.zero;
            itemTransform.localScale = Vector3.zero;
            item.SetActive(true);
            Tweens.PlayTweenLocalScale(itemTransform, scale, m_popInDuration, Tweens.EasingMode.outQuad);

            yield return new WaitForSeconds(m_itemDuration);

            // The last item stays in view until the screen is dismissed.
            if (i < itemsToPresent.Count - 1)
            {
                item.SetActive(false);
            }
        }

        while (Time.time < voiceOverEnd)
        {
            yield return null;
        }

        onPresentationFinished.Invoke();
    }
}
