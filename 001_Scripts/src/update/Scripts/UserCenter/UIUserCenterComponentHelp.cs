/*
 * Inspector references for the help page: topic toggles with labels, content and mail inputs, and
 * a submit button.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UIUserCenterComponentHelp : MonoBehaviour
    {
        public Toggle[] ToggleHelp;
        public Text[] TextHelp;
        public InputField InputContent;
        public InputField InputMail;
        public Button ButtonSubmit;
    }
}
