/*
 * Holds a pair of show and hide delegates that other screens invoke; each call does nothing until
 * SetNotification supplies them.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Newtonsoft.Json;

namespace RENNOTIA
{
    public class SGUINotification : UISingleton<SGUINotification>
    {
        UnityAction mShowSDKUINotification = null;
        UnityAction mHideSDKUINotification = null;

        protected override void OnInit()
        {
            // OnInit runs only when Get creates the object, which then survives scene loads.
            DontDestroyOnLoad(gameObject);
        }

        public void SetNotification(UnityAction show, UnityAction hide)
		{
            // Replaces both callbacks; passing null disables one.
            mShowSDKUINotification = show;
            mHideSDKUINotification = hide;
        }

        public void ShowUINotification()
        {
            if (mShowSDKUINotification != null)
            {
                mShowSDKUINotification();
            }
        }

        public void HideUINotification()
        {
            if (mHideSDKUINotification != null)
            {
                mHideSDKUINotification();
            }
        }
    }
}
