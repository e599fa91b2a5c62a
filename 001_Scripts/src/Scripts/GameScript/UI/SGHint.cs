using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    /// <summary>
    /// A short message over the SDK's pages: shown for a time, or until tapped when the time is 0.
    /// </summary>
    public class SGHint : SGUIBase<SGHint>
    {
        private const float HINT_TIME = 2f;

        public Text TextHint = null;
        public Button ButtonClose = null;

        protected override void InitComponent()
        {
            SetCallback(ButtonClose, Close);
        }

        public void ShowHint(int id, float time = HINT_TIME)
        {
            ShowHint(SGTextConst.S(id), time);
        }

        public void ShowHint(string text, float time = HINT_TIME)
        {
            TextHint.text = text;
            Visible = true;

            CancelInvoke("Close");
            if (time > 0f)
            {
                Invoke("Close", time);
            }
        }
    }
}
