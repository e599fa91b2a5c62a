/*
 * Loads UI prefabs from the Prefabs folder under Resources and caches them by name in DUIPrefab.
 * LoadUI calls back at once for a cached name; otherwise it loads asynchronously, stores the
 * result and then calls back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RENNOTIA
{
    // Resource Loader
    public class SGResourceMgr : UISingleton<SGResourceMgr>
    {        
        private const string PREFAB_PATH = "Prefabs/";

        public Dictionary<string, GameObject> DUIPrefab = new Dictionary<string, GameObject>();

        private Coroutine mLoadCoroutine;

        private void Awake()
        {
            DontDestroyOnLoad(this.gameObject);
        }

        public void LoadUI(string name, Action callback)
        {
            // A second call for the same name before the first load finishes starts another load,
            // and the later result overwrites the entry.
            if (!DUIPrefab.ContainsKey(name))
            {
                // Lockup the UI name, when not exit create it
                mLoadCoroutine = StartCoroutine(asyncLoadUI(name, callback));
            }
            else
            {
                if (callback != null)
                {
                    callback();
                }
            }
        }

        public void StopLoadUI()
        {
            // Only the coroutine from the latest uncached LoadUI is tracked; stopping it skips
            // both its caching and its callback.
            if (mLoadCoroutine != null)
            {
                StopCoroutine(mLoadCoroutine);
            }
        }

        private IEnumerator asyncLoadUI(string name, Action callback)
        {
            ResourceRequest request = Resources.LoadAsync(PREFAB_PATH + name);
            yield return request;
            // A missing asset, or one that is not a GameObject, is stored as null, and later calls
            // for that name find the key and call back at once.
            DUIPrefab[name] = request.asset as GameObject;

            if(callback != null)
            {
                callback();
            }
        }
    }
}
