using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    /// <summary>
    /// Lays out foldable pages one after another from where the first stands: each takes its title bar, and its
    /// body while the page is open; the background image of each covers both.
    /// </summary>
    public class PageRearrange : MonoBehaviour
    {
        public RearrangeMode Mode;
        public float Spacing;

        public GameObject[] TopItems;
        public RectTransform[] TitleBars;
        public RectTransform[] RectBGs;
        public Image[] ImageBGs;

        public void OnRearrange()
        {
            Vector3 position = TopItems[0].transform.localPosition;
            for (int i = 0; i < TopItems.Length; i++)
            {
                Vector2 size = TitleBars[i].rect.size;
                if (RectBGs[i].gameObject.activeSelf)
                {
                    Vector2 body = RectBGs[i].rect.size;
                    if (Mode == RearrangeMode.Vertical)
                    {
                        size.y += body.y;
                    }
                    else
                    {
                        size.x += body.x;
                    }
                }

                ImageBGs[i].rectTransform.sizeDelta = size;

                TopItems[i].transform.localPosition = position;
                if (Mode == RearrangeMode.Vertical)
                {
                    position.y -= size.y + Spacing;
                }
                else
                {
                    position.x += size.x + Spacing;
                }
            }
        }
    }
}
