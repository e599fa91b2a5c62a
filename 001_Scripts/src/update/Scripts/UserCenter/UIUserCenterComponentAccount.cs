/*
 * Inspector-assigned references for the user center's account page. They cover phone binding with
 * an area dropdown and code button, social binding, password change inputs, and the kid profile
 * editor with its face picker, wheel date picker, sex toggles and kid slots. The only behaviour
 * here is relaying the account toggle event to UIUserCenter so the panel can be resized.
 */
using UnityEngine;
using UnityEngine.UI;
using Common;

namespace RENNOTIA
{
    public class UIUserCenterComponentAccount : MonoBehaviour
    {
        public InputField TextPhoneNumber;
        public Text TextAccountTitle;
        public Text TextSocialTitle;
        public Text TextCode;
        public Text TextCodeCD;
        public InputField TextPhonePassword;
        public Text TextFB;
        public Text TextWeChat;
        public Dropdown DropdownArea;

        public Button ButtonCode;
        public Button ButtonBindPhone;
        public Button ButtonBindFB;
        public Button ButtonBindWeChat;
        public Button ButtonChangePassword;
        public Button ButtonLogout;

        public InputField TextOldPassword;
        public InputField TextNewPassword;
        public InputField TextConfirmPassword;

        public GameObject UICode;
        public GameObject UIPhonePassword;
        public GameObject UIBind;

        public PageRearrange RearrangeAccount;
        public PannelResize PannelAccount;

        public PageToggle TogglePhone;
        public PageToggle ToggleSocial;
        public PageToggle TogglePassword;

        public GameObject UIOpenFace;
        public GameObject UISelectFace;
        public GameObject UIDatePicker;

        public Image ImageKidBG;
        public Image ImageSelectFace;
        public Image ImageNameFrame;
        public Image ImageBirthdayFrame;
        public Image ImageBirthdayDropdown;
        public Image[] ImageSex;
        public Image[] ImageSexCheckMark;

        public InputField TextKidName;
        public InputField TextKidBirthday;

        public WheelDatePicker DatePicker;

        public Button ButtonSelectFace;
        public Button ButtonSelectBirthday;
        public Button ButtonDatePicker;
        public Button ButtonSave;
        public Button[] ButtonFaces;
        public Button[] ButtonKids;

        public Image[] ImageKids;
        public Text[] TextKids;

        public Toggle[] ToggleSex;
        //--Account
        public void OnToggleAccount()
        {
            // The resize runs only while UIUserCenter is visible; when it is hidden, the toggle
            // event does nothing and the layout is left as it was.
            if (UIUserCenter.Visible)
            {
                UIUserCenter.Get.ResizeAccountUI();
            }
        }

        //--Kid--

        // Do nothing right now
        public void OnToggleKid()
        {

        }
    }
}
