using System;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// A date picked on wheels; ValueChange is raised when the date changes.
    /// </summary>
    public class WheelDatePicker : MonoBehaviour, IDatePicker
    {
        public event Action ValueChange;

        private DateTime mDate = DateTime.Today;

        public DateTime date
        {
            get { return mDate; }
            set
            {
                if (mDate != value)
                {
                    mDate = value;
                    if (ValueChange != null)
                    {
                        ValueChange();
                    }
                }
            }
        }
    }
}
