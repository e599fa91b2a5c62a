/*
 * Shows a message with OK and Cancel buttons and holds one callback for each until a button is
 * pressed. ShowMessage replaces both callbacks every time, so a box shown again before an answer
 * drops the earlier ones.
 */
using UnityEngine.Events;
using UnityEngine.UI;

namespace RENNOTIA
{
    /// <summary>
    /// A question with OK and Cancel; the box closes before the chosen action runs.
    /// </summary>
    public class SGMessageBox : SGUIBase<SGMessageBox>
    {
        public Text TextMessage = null;
        public Button ButtonOK = null;
        public Button ButtonCancel = null;

        UnityAction mOK = null;
        UnityAction mCancel = null;

        protected override void InitComponent()
        {
            SetCallback(ButtonOK, OnOK);
            SetCallback(ButtonCancel, OnCancel);
        }

        public void ShowMessage(string message, UnityAction ok, UnityAction cancel = null)
        {
            TextMessage.text = message;
            mOK = ok;
            // With a null cancel, Cancel only closes the box.
            mCancel = cancel;
            Visible = true;
        }

        public void OnOK()
        {
            // The action is read before Close, so the one that runs is the one set when the button
            // was pressed.
            UnityAction action = mOK;
            Close();
            if (action != null)
            {
                action();
            }
        }

        public void OnCancel()
        {
            UnityAction action = mCancel;
            Close();
            if (action != null)
            {
                action();
            }
        }
    }
}
