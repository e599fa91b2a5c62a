/*
 * Inspector references for the play-time protection page. They hold toggles for time control,
 * every-day or period mode and single days, sliders for play and rest time, a sleep window with
 * start and end dropdowns, and alarm dropdowns for teeth brushing, lunch and lunch break.
 */
using Common;
using UnityEngine;
using UnityEngine.UI;

namespace RENNOTIA
{
    public class UIUserCenterComponentProtected : MonoBehaviour
    {
        public Toggle ToggleTimeControl;
        public Toggle ToggleEveryDay;
        public Toggle TogglePeroid;
        public Toggle[] TogglePerDay;

        public SGSlider SliderPlayTime;
        public SGSlider SliderRestTime;

        public Toggle ToggleSleepingEnable;
        public Dropdown DropdownSleepStart;
        public Dropdown DropdownSleepEnd;

        public Toggle ToggleBabyAlarmClockEnable;
        public Dropdown DropdownBrushTeeth;
        public Dropdown DropdownLunch;
        public Dropdown DropdownLunchBreak;
    }
}
