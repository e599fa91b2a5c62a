/*
 * Stores screen-time settings in one of two modes: either slot 0 serves every day, or slots 1–7
 * hold Monday through Sunday. NowTimeControl reads or writes the slot for today's date from
 * DateTime.Now. TTimeControl pairs the play and rest durations with the remaining play time and
 * the current rest window. TBreakReminder holds the sleep and reminder switches and their times.
 */
using UnityEngine;
using System;

namespace RENNOTIA
{
    public class TRestTime
    {
        public bool IsEveryday;
        public TTimeControl[] TimeControl;
        public TBreakReminder BreakReminder;
        /// <summary>
        /// 設定 IsEveryday
        /// </summary>
        /// <param name="isEveryday"></param>
        public TRestTime(bool isEveryday)
        {
            this.IsEveryday = isEveryday;
            // All eight slots get fresh instances, so NowTimeControl returns a usable object in
            // either mode on any weekday right after construction. Toggling IsEveryday later keeps
            // both sets of settings.
            TimeControl = new TTimeControl[8];
            for (int i = 0; i < TimeControl.Length; i++)
                TimeControl[i] = new TTimeControl();
            BreakReminder = new TBreakReminder();
        }

        public TTimeControl NowTimeControl
        {
            get
            {
                // In per-weekday mode Sunday falls to the default branch and maps to slot 7, e.g.
                // on a Sunday with IsEveryday false this returns TimeControl[7].
                if (IsEveryday == true)
                    return TimeControl[0];
                switch (DateTime.Now.DayOfWeek)
                {
                    case DayOfWeek.Monday: return TimeControl[1];
                    case DayOfWeek.Tuesday: return TimeControl[2];
                    case DayOfWeek.Wednesday: return TimeControl[3];
                    case DayOfWeek.Thursday: return TimeControl[4];
                    case DayOfWeek.Friday: return TimeControl[5];
                    case DayOfWeek.Saturday: return TimeControl[6];
                    default: return TimeControl[7];
                }
            }
            // Replaces the slot object itself instead of copying its fields, using the same
            // mapping as the getter with Sunday named explicitly. The date is read again at call
            // time, so a write just after midnight lands in the new day's slot.
            set {
                if (IsEveryday == true)
                    TimeControl[0] = value;
                else
                {
                    switch (DateTime.Now.DayOfWeek)
                    {
                        case DayOfWeek.Monday: TimeControl[1] = value; break;
                        case DayOfWeek.Tuesday: TimeControl[2] = value; break;
                        case DayOfWeek.Wednesday: TimeControl[3] = value; break;
                        case DayOfWeek.Thursday: TimeControl[4] = value; break;
                        case DayOfWeek.Friday: TimeControl[5] = value; break;
                        case DayOfWeek.Saturday: TimeControl[6] = value; break;
                        case DayOfWeek.Sunday: TimeControl[7] = value; break;
                    }
                }
                
            }
        }
    }
    /// <summary>
    /// 使用時間
    /// </summary>
    public class TTimeControl
    {
        /// <summary>
        /// 可使用時間
        /// </summary>
        public TimeSpan PlayTime;
        /// <summary>
        /// 休息間隔時間
        /// </summary>
        public TimeSpan RestTime;
        /// <summary>
        /// 剩餘使用時間
        /// </summary>
        public TimeSpan RemainPlayTime;
        /// <summary>
        /// 目前休息時間起點
        /// </summary>
        public DateTime RestStart;
        /// <summary>
        /// 目前休息時間終點
        /// </summary>
        public DateTime RestEnd;
    }
    /// <summary>
    /// 休息提醒
    /// </summary>
    public class TBreakReminder
    {
        public bool SleepingReminder;
        public bool BabyAlarmReminder;
        public DateTime SleepStart;
        public DateTime SleepEnd;
        public DateTime BrushTeeth;
        public DateTime Lunch;
        public DateTime LunchBreak;

    }

}
