/*
 * Inspector references for the about page: two social buttons and a version text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UIUserCenterComponentAboutUs : MonoBehaviour
    {
        public Button ButtonFB;
        public Button ButtonWechat;
        public Text TextVersion;
    }
}
