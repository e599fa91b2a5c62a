/*
 * Counts down the current time control's RemainPlayTime once a second. When it reaches zero, the
 * countdown stops, the rest window is set from now plus RestTime and saved, and the rest screen is
 * shown. When the rest ends, SGRest calls SetRestTimer again, so play and rest alternate.
 */
using System;

namespace RENNOTIA
{
    /// <summary>
    /// Counts the child's play time against the parent's settings (SGTimeData.RestTime) and shows the rest screen
    /// when it is up. A play time of 0 is unlimited.
    /// </summary>
    public class SGTimer : UISingleton<SGTimer>
    {
        protected override void OnInit()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void StopAllTimer()
        {
            CancelInvoke();
        }

        public void SetRestTimer()
        {
            // This cancels every pending Invoke on this object, so calling it twice never runs two
            // countdowns.
            StopAllTimer();

            TTimeControl control = SGTimeData.RestTime.NowTimeControl;
            if (control.PlayTime <= TimeSpan.Zero)
            {
                return;
            }

            // A remaining time of zero, or one longer than PlayTime, starts again from the full
            // play time. For example, PlayTime 30 min with RemainPlayTime 45 min gives 30 min.
            if (control.RemainPlayTime <= TimeSpan.Zero || control.RemainPlayTime > control.PlayTime)
            {
                control.RemainPlayTime = control.PlayTime;
            }
            InvokeRepeating("countPlayTime", 1f, 1f);
        }

        void countPlayTime()
        {
            TTimeControl control = SGTimeData.RestTime.NowTimeControl;
            control.RemainPlayTime -= TimeSpan.FromSeconds(1);
            if (control.RemainPlayTime > TimeSpan.Zero)
            {
                return;
            }

            CancelInvoke("countPlayTime");
            // Clamped to zero, so the next SetRestTimer refills the full play time.
            control.RemainPlayTime = TimeSpan.Zero;
            control.RestStart = DateTime.Now;
            control.RestEnd = control.RestStart.Add(control.RestTime);
            SGTimeData.SaveRestTime();

            SGRest.Visible = true;
        }
    }
}
