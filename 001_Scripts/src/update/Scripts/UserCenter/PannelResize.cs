/*
 * Sets the panel's height to the sum of its active direct children's heights and keeps its width.
 * With no active children, the height becomes 0.
 */
using UnityEngine;

namespace Common
{
    /// <summary>
    /// Fits the panel's height to its open (active) children.
    /// </summary>
    public class PannelResize : MonoBehaviour
    {
        public void OnResize()
        {
            RectTransform panel = transform as RectTransform;
            if (panel == null)
            {
                return;
            }

            float height = 0f;
            foreach (Transform child in transform)
            {
                RectTransform item = child as RectTransform;
                // activeSelf checks only the child's own flag, not whether its parents are active.
                if (item != null && child.gameObject.activeSelf)
                {
                    height += item.rect.height;
                }
            }
            panel.sizeDelta = new Vector2(panel.sizeDelta.x, height);
        }
    }
}
