/*
 * Requests the news list the first time the news page is toggled while it is active; SGNetwork's
 * reply handler then fills the list.
 */
using UnityEngine;

namespace RENNOTIA
{
    public class UIUserCenterComponentNews : MonoBehaviour
    {
        public Transform NewsAnchor;
        public GameObject NewsItem;
        public PageRearrange NewsRearrage;
        public float Spacing;

        private bool mLookupNews;
        public void OnToggleNews()
        {
            // The flag is set before sending and never reset here, so only the first qualifying
            // toggle sends a request.
            if (!mLookupNews && this.gameObject.activeInHierarchy)
            {
                mLookupNews = true;

                SGNetwork.Get.SendNews(SGData.GameKey);
            }
        }
    }
}
