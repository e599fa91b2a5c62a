/*
 * Inspector-assigned references for the user center window: a back button, five page panels and
 * the toggles that switch pages.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UIUserCenterComponent : MonoBehaviour
    {
        public Button ButtonBack;

        public GameObject PanelProtected;
        public GameObject PanelAccount;
        public GameObject PanelNews;
        public GameObject PanelHelp;
        public GameObject PanelAboutUs;

        public Toggle[] PageToggles;
    }
}
