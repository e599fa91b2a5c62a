/*
 * Inspector-assigned references for one news entry view, pairing the TNews item it shows with its
 * text, image, link button, toggle and background parts.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UINewsComponent : MonoBehaviour
    {
        public TNews		News;
        public Text 		Title;
		public Text 		Kind;
        public Text 		Content;
		public Image 		ImageNews;

		public GameObject 	DropdownIcon;
		public Button 		OpenURL;
		public Toggle 		ToggleContent;

		public PageToggle 	PageToggleContent;
		public RectTransform TitleBar, RectBG;
		public Image 		ImageBG;

		public ImageDownloader  EventImage;
    }
}
