using UnityEngine;

namespace RENNOTIA
{
    /// <summary>
    /// Folds or unfolds a page under its title bar, then lays out the page list again.
    /// </summary>
    public class PageToggle : MonoBehaviour
    {
        public GameObject Page;
        public PageRearrange Rearrange;

        public void OnToggle()
        {
            if (Page != null)
            {
                Page.SetActive(!Page.activeSelf);
            }

            if (Rearrange != null)
            {
                Rearrange.OnRearrange();
            }
        }
    }
}
