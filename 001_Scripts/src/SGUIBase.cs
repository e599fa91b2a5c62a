/*
 * Gives each UI screen type T one lazily built instance. Get reuses one already in the scene, or
 * else instantiates a prefab, parents it under a shared event-system root and fits its canvas
 * scaler to the screen. It then localizes numeric label texts and runs the InitComponent and
 * InitData hooks. Visible shows or hides that instance and calls OnShow or OnHide. By default
 * hiding destroys it and clears the static reference, so the next Get or Visible = true rebuilds
 * it from the prefab.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace RENNOTIA
{
    public class SGUIBase<T> : MonoBehaviour where T : SGUIBase<T>
    {
        private static T mInstance;

        private const string PREFAB_PATH = "Prefabs/";
        /// <summary>
        /// Maps each label to the text id its placeholder held, so a later InitDefaultText call can
        /// reapply the text after the placeholder has been overwritten.
        /// </summary>
        private Dictionary<Text, int> mLabelTextID = new Dictionary<Text, int>();

        /// <summary>
        /// Read by the default OnHide; while true, hiding destroys the screen.
        /// </summary>
        protected bool DestroyWhenHide = true;
        protected bool StopVoicWhenHide = false;

        public static T Get
        {
            get
            {
                if (mInstance == null)
                {
                    // An instance already in the scene is returned as is, without the text setup
                    // and init hooks below.
                    mInstance = FindObjectOfType(typeof(T)) as T;
                    if (mInstance == null)
                    {
                        var name = typeof(T).Name;

                        GameObject prefab = null;
                        // A prefab registered under the type name in the resource manager takes
                        // precedence over one loaded from Resources/Prefabs.
                        if (UISingleton<SGResourceMgr>.Get.DUIPrefab.ContainsKey(name))
                            prefab = UISingleton<SGResourceMgr>.Get.DUIPrefab[name];
                        else
                            prefab = Resources.Load<GameObject>(PREFAB_PATH + name);

                        if (prefab)
                        {
                            // All screens share one root object; its event system and the
                            // SGTextConst.InitText call are set up only when the root is first
                            // created.
                            GameObject eventSys = GameObject.Find("SGEventSystem");
                            if (!eventSys)
                            {
                                eventSys = new GameObject("SGEventSystem");
                                eventSys.layer = 31;
                                eventSys.AddComponent<UnityEngine.EventSystems.EventSystem>();
                                eventSys.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();

                                SGTextConst.InitText();
                            }

                            GameObject go = GameObject.Instantiate(prefab);
                            go.transform.SetParent(eventSys.transform);
                            go.transform.localPosition = Vector3.zero;
                            go.transform.localScale = Vector3.one;

                            mInstance = go.GetComponent<T>();
                            if (mInstance == null)
                                mInstance = go.AddComponent<T>();

                            // Matches height when the screen is wider than the reference aspect,
                            // and width otherwise: with a 1920x1080 reference (1.78), a 2340x1080
                            // screen (2.17) gets 1 and a 1024x768 screen (1.33) gets 0.
                            var canvalScale = go.GetComponent<CanvasScaler>();
                            if (canvalScale != null)
                            {
                                float canvalRatio = canvalScale.referenceResolution.x / canvalScale.referenceResolution.y;
                                float screenRatio = (float)Screen.width / (float)Screen.height;
                                
                                if(canvalRatio < screenRatio)
                                    canvalScale.matchWidthOrHeight = 1f;
                                else
                                    canvalScale.matchWidthOrHeight = 0f;
                            }

                            go.name = typeof(T).Name;
                            // Labels are localized before InitComponent and InitData run, so those
                            // hooks can overwrite the localized texts.
                            mInstance.InitDefaultText(go);
                            
                            mInstance.InitComponent();
                            mInstance.InitData();
                        }
                        else
                            Debug.Log("There is no prefab " + name);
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
                // Setting true with no instance builds one through Get and calls OnShow without
                // SetActive; setting false with no instance does nothing. The getter never creates
                // an instance.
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
                    Get.OnShow();
                }
            }
        }

        public string Name
        {
            get { return typeof(T).Name; }
        }

        public void Close()
        {
            Visible = false;
        }

        /// <summary>
        /// Destroys the whole GameObject and clears the static reference, so Get builds a fresh
        /// instance next time.
        /// </summary>
        protected virtual void Destroy()
        {
            if (mInstance)
                Destroy(mInstance.gameObject);
            mInstance = null;
        }

        protected virtual void OnInit()
        { }

        protected virtual void OnShow()
        { }

        protected virtual void OnHide()
        {
            if (DestroyWhenHide)
                Destroy();
        }

        public void SetButtonColor(Button btn, Color color)
        {
            // ColorBlock is a struct, so it is copied, edited and written back; the disabled color
            // is left as it was.
            ColorBlock block = btn.colors;
            block.normalColor = color;
            block.highlightedColor = color;
            block.pressedColor = color;
            btn.colors = block;
        }

        public void SetCallback(Button btn, UnityEngine.Events.UnityAction callback)
        {
            // A null button is ignored; each call adds another listener, so calling twice runs the
            // callback twice.
            if (btn != null)
                btn.onClick.AddListener(callback);
        }

        protected virtual void InitComponent()
        { }

        protected virtual void InitData()
        { }
        
        protected virtual void InitText()
        { }
        
        public void InitDefaultText(GameObject obj)
        {
            // Includes inactive children. A label already mapped gets its stored id's text again.
            // Otherwise a text that parses as an int known to SGTextConst, such as "105", is
            // recorded and replaced with SGTextConst.S(105). Any other text stays unchanged.
            Text[] labels = obj.GetComponentsInChildren<Text>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                int _id = 0;
                if (mLabelTextID.ContainsKey(labels[i]))
                {
                    labels[i].text = SGTextConst.S(mLabelTextID[labels[i]]);
                }
                else if (!string.IsNullOrEmpty(labels[i].text) 
                        && int.TryParse(labels[i].text, out _id)
                        && SGTextConst.HasText(_id))
                {
                    if (!mLabelTextID.ContainsKey(labels[i]))
                        mLabelTextID.Add(labels[i], _id);

                    labels[i].text = SGTextConst.S(_id);
                }
            }

            InitText();
        }
    }
}
