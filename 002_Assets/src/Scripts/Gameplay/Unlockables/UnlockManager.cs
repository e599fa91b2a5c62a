using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using System.Text;
using System.IO;

public class UnlockManager : Singleton<UnlockManager>
{
    /// <summary>
    /// Collection of scripts that will evaluate Game state and return UnlockItemExpressions
    /// </summary>
    List<UnlockScript> m_scriptItems;
    /// <summary>
    /// Collection of expressions to be unlocked
    /// </summary>
    List<UnlockItemExpression> m_cacheItems = new List<UnlockItemExpression>();

    /// <summary>
    /// Flags whether the expressions need to be persisted
    /// </summary>
    private bool m_cacheUpdated;

    public int CacheCount { get { return m_cacheItems.Count; } }

    /// <summary>
    /// Both loaders catch their own exceptions, so initialization leaves both lists non-null.
    /// </summary>
    protected override void OnInitialize()
    {
        ReadFromAsset();
        DeserializeCache();
    }

    /// <summary>
    /// When called each script will evaluate the Game State.
    /// </summary>
    public void EvaluateAll(EvaluationTrigger trigger = EvaluationTrigger.None)
    {
        // Reset the cache update flag
        m_cacheUpdated = false;

        // no scripts available, exit
        if (m_scriptItems == null)
        {
            return;
        }

        var scriptCount = m_scriptItems.Count;

        for (int i = 0; i < scriptCount; i++)
        {
            // Only scripts whose trigger equals the argument run. The default None selects scripts
            // tagged None, not every script.
            if (m_scriptItems[i].EvaluationTrigger == trigger)
            {
                m_scriptItems[i].Evaluate(this);
            }
        }

        // Unlock sets m_cacheUpdated during the loop. Because the flag is cleared on entry, only
        // this call's unlocks cause a rewrite.
        if (m_cacheUpdated)
        {
            SerializeCache();
        }

        // Saved on every call, even with no unlocks, so values that scripts wrote through Set are
        // persisted too.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Convenience method for getting strings
    /// </summary>
    public string GetString(string key)
    {
        // A missing key yields an empty string.
        return PlayerPrefs.GetString(key);
    }

    /// <summary>
    /// Convenience method to determine if a key exists in PlayerPrefs
    /// </summary>
    public bool HasKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    /// <summary>
    /// Convenience method for getting the int in a playerpref
    /// </summary>
    /// <param name="key">The key of the preference</param>
    /// <returns>An integer representing the value of the preference</returns>
    public int GetInt32(string key)
    {
        // A missing key yields 0.
        return PlayerPrefs.GetInt(key);
    }

    /// <summary>
    /// Gets a boolean value from PlayerPrefs for the given key
    /// </summary>
    /// <param name="key">The key of the playerpref to retrieve</param>
    /// <returns>True of false depending on the value stored in PlayerPrefs</returns>
    public bool GetBoolean(string key)
    {
        // Only a stored 1 reads as true. A missing key reads as 0, so it is false.
        return PlayerPrefs.GetInt(key) == 1 ? true : false;
    }

    /// <summary>
    /// Sets a given PlayerPref value for a given key
    /// </summary>
    /// <param name="key">The key of the PlayerPref to store</param>
    /// <param name="value">The string value to store in PlayerPrefs</param>
    public void Set(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// Sets a given PlayerPref value for a given key
    /// </summary>
    /// <param name="key">The key of the PlayerPref to store</param>
    /// <param name="value">The int value to store in PlayerPrefs</param>
    public void Set(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    /// <summary>
    /// Sets a given PlayerPref value for a given key
    /// </summary>
    /// <param name="key">The key of the PlayerPref to store</param>
    /// <param name="value">The boolean value to store in PlayerPrefs</param>
    public void Set(string key, bool value)
    {
        // Stored as 1 or 0 to match what GetBoolean expects.
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    /// <summary>
    /// Locates the first item of type {T} in the Cache. Note
    /// items will not stay within the cache so you must
    /// retrieve them and handle them at once
    /// </summary>
    /// <typeparam name="T">A type derived from UnlockItemExpression</typeparam>
    /// <returns>The first instance of {T} if found otherwise return null</returns>
    public T First<T>(Predicate<T> predicate) where T : UnlockItemExpression
    {
        // Scans in insertion order and leaves the match in the cache.
        for (int i = 0; i < m_cacheItems.Count; i++)
        {
            var item = m_cacheItems[i] as T;
            if (item != null && predicate(item) )
            {
                return item;
            }
        }

        return null;
    }

    /// <summary>
    /// Tries to get an item from the unlocked cache
    /// </summary>
    /// <param name="expr">The item that was found or null if nothing exists in the cache</param>
    /// <returns>True if an item was found</returns>
    public bool TryGetItem(out UnlockItemExpression expr)
    {
        // Removes the oldest entry first. The removal does not set m_cacheUpdated, so it is not
        // persisted until SerializeCache runs.
        expr = null;

        if(CacheCount > 0)
        {
            expr = m_cacheItems[0];
            m_cacheItems.RemoveAt(0);
        }

        return expr != null;
    }

    /// <summary>
    /// Adds an expression to the unlock item cache
    /// </summary>
    /// <param name="expr">The expression that has been unlocked</param>
    public void Unlock(UnlockItemExpression expr)
    {
        // Duplicates are kept. Each call queues another entry and marks the cache to be saved at
        // the end of EvaluateAll.
        m_cacheItems.Add(expr);
        m_cacheUpdated = true;
    }

    void ReadFromAsset()
    {
        // Load/Parse game's unlockable script items.
        try
        {
            // Resources.Load takes the path without its extension. A missing asset yields null,
            // and reading .bytes then throws into the catch below.
            var unlockables = Resources.Load<TextAsset>("Data/Unlockables");

            using (MemoryStream memStream = new MemoryStream(unlockables.bytes))
            {
                m_scriptItems = UnlockScriptDeserializer.Deserialize(memStream);
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(string.Format("An exception of type '{0}' occurred loading 'Data/Unlockables.xml'",
                e.GetType()));

            UnityEngine.Debug.LogException(e);

            // Falling back to an empty list lets EvaluateAll run with no scripts.
            m_scriptItems = new List<UnlockScript>();
        }
    }

    void DeserializeCache()
    {
        try
        {
            // The key must match the one SerializeCache writes. A missing key gives an empty
            // string and so an empty cache.
            var cacheString = PlayerPrefs.GetString("UnlockCache");

            if (string.IsNullOrEmpty(cacheString))
            {
                m_cacheItems = new List<UnlockItemExpression>();
            }
            else
            {
                using (StringReader cacheReader = new StringReader(cacheString))
                {
                    m_cacheItems = UnlockCacheDeserializer.Deserialize(cacheReader);
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(string.Format("An exception of type '{0}' occurred Deserializing Unlock Cache",
                e.GetType()));

            UnityEngine.Debug.LogException(e);

            // A cache that fails to parse is dropped in memory only. The stored string stays until
            // the next SerializeCache overwrites it.
            m_cacheItems = new List<UnlockItemExpression>();
        }
    }

    /// <summary>
    /// Convenience method for outputting the cache to console
    /// </summary>
    [Conditional("DEBUG")]
    void OutputCache()
    {
        // Calls to this method are removed when DEBUG is not defined.
        StringBuilder sb = new StringBuilder();

        sb.AppendLine(" ==== UNLOCK CACHE ==== ");

        foreach (var expr in m_cacheItems)
        {
            sb.AppendLine(expr.ToString());
        }
     
        sb.AppendLine(" ==== END  ==== ");

        UnityEngine.Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Serializes the current cache entries into a string and stores
    /// it in PlayerPrefs
    /// </summary>
    public void SerializeCache()
    {
        try
        {
            // SetString runs only after serialization succeeds, so on failure the previously
            // stored string is kept.
            using (Utf8StringWriter stream = new Utf8StringWriter())
            {
                UnlockCacheSerializer.Serialize(m_cacheItems, stream);
                PlayerPrefs.SetString("UnlockCache", stream.ToString());
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.Log(string.Format("An exception of type '{0}' occurred Serializing Unlock Cache",
                e.GetType()));

            UnityEngine.Debug.LogException(e);
        }
    }
}
