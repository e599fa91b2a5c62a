using System;
using UnityEngine.UI;

namespace RENNOTIA
{
    /// <summary>
    /// The rest screen: covers the game until the rest time is over, or until a parent closes it behind the
    /// parental lock; then play time counts again.
    /// </summary>
    public class SGRest : SGUIBase<SGRest>
    {
        public Text TextRemain = null;
        public Button ButtonClose = null;

        TimeSpan mRemain;

        protected override void InitComponent()
        {
            SetCallback(ButtonClose, OnClose);
        }

        // the rest counts down in the game's seconds, as SGTimer counts the play time
        protected override void OnShow()
        {
            mRemain = SGTimeData.RestTime.NowTimeControl.RestEnd - DateTime.Now;
            CancelInvoke("countDown");
            InvokeRepeating("countDown", 0f, 1f);
        }

        void countDown()
        {
            if (mRemain <= TimeSpan.Zero)
            {
                endRest();
                return;
            }

            TextRemain.text = string.Format("{0} {1:00}:{2:00}", SGTextConst.S(1114), (int)mRemain.TotalMinutes, mRemain.Seconds);
            mRemain -= TimeSpan.FromSeconds(1);
        }

        public void OnClose()
        {
            UIParentalLock.Get.Unlock(EParentalLockKind.CloseRestUI, endRest);
        }

        void endRest()
        {
            Visible = false;
            UISingleton<SGTimer>.Get.SetRestTimer();
        }
    }
}
