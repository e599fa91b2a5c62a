/*
 * Gives type T one shared instance, found in the scene or created on an empty GameObject. Visible
 * toggles it and calls OnShow or OnHide. Unlike SGUIBase, no prefab is used and hiding keeps the
 * object by default.
 */
using UnityEngine;

namespace RENNOTIA
{
    public class UISingleton<T> : MonoBehaviour where T : UISingleton<T>
    {
        private static T mInstance;

        public static T Get
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = FindObjectOfType(typeof(T)) as T;
                    if (mInstance == null)
                    {
                        // OnInit runs only for an instance created here, not for one found in the
                        // scene.
                        GameObject obj = new GameObject();
                        if (mInstance == null)
                            mInstance = obj.AddComponent<T>();

                        obj.name = typeof(T).Name;
                        mInstance.OnInit();
                    }
                }

                return mInstance;
            }
        }

        public static bool Visible
        {
            get
            {
                return (mInstance != null && mInstance.gameObject.activeInHierarchy);
            }
            set
            {
                if (mInstance)
                {
                    mInstance.gameObject.SetActive(value);
                    if (value)
                        mInstance.OnShow();
                    else
                        mInstance.OnHide();
                }
                else if (value)
                {
                    // Creating through Get calls OnInit before OnShow.
                    Get.OnShow();
                }
            }
        }

        protected virtual void Destroy()
        {
            // Destroys the T component, not its GameObject.
            if (mInstance)
                DestroyObject(mInstance);
        }

        protected virtual void OnInit()
        {}

        protected virtual void OnShow()
        { }

        protected virtual void OnHide()
        { }
    }
}
