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

        protected override void InitComponent()
        {
            SetCallback(ButtonClose, OnClose);
        }

        protected override void OnShow()
        {
            CancelInvoke("countDown");
            InvokeRepeating("countDown", 0f, 1f);
        }

        void countDown()
        {
            TimeSpan remain = SGTimeData.RestTime.NowTimeControl.RestEnd - DateTime.Now;
            if (remain <= TimeSpan.Zero)
            {
                endRest();
                return;
            }

            TextRemain.text = string.Format("{0} {1:00}:{2:00}", SGTextConst.S(1114), (int)remain.TotalMinutes, remain.Seconds);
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
