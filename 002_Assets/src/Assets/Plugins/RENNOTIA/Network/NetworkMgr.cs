/*
 * Sends HTTP requests through Unity's WWW class and reports each outcome to a WWWAction callback
 * as a success flag plus the finished request. Command puts the host in mHost in front of the
 * given path; mHost starts from the URL property and SetHost can replace it. Command only sends
 * when Unity reports some internet reachability, while Ping requests any full URL without that
 * check. Both start the WaitForRequest coroutine on this persistent object, which waits for the
 * download, classifies it with checkResponse, invokes the callback and then disposes the request.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;

using Debug = UnityEngine.Debug;
using RENNOTIA;

public class NetworkMgr : Singleton<NetworkMgr> {

    //Version Mode
    #region
    public const VersionMode NowMode = VersionMode.Release;
    #endregion

    //Host Address
    #region
    private string mHost = URL;

    /// <summary>
    /// Picks the regional API base from SGData.IsChinaVersion; mHost reads it once when the
    /// instance is created, so a later change of the flag does not reach mHost.
    /// </summary>
    public static string URL
    {
        get
        {
            if (SGData.IsChinaVersion)
            {
                return "https://api-cn.example:21001/";
            }

            return "https://api.example/";
        }
    }

    #endregion

    #region
    void Awake()
    {
        // Keeps the manager alive across scene loads, so request coroutines started on it keep
        // running through a scene change.
        DontDestroyOnLoad(gameObject);
    }

    //Api Calls
    #region

    /// <summary>
    /// 测试外网
    /// </summary>
    /// <param name="url"></param>
    /// <param name="callback"></param>
    public void Ping(string url, WWWAction callback)
    {
        WWW www = new WWW(url);
        StartCoroutine(WaitForRequest(www, callback));
    }

    /// <summary>
    /// post
    /// </summary>
    /// <param name="url"></param>
    /// <param name="Form"></param>
    /// <param name="callback"></param>
    public void Command(string url, WWWAction callback, WWWForm form = null)
    {
        // When nothing is reachable the request is skipped and the callback is never invoked, so
        // callers get no failure notice.
        if (CheckNetwork())
        {
            WWW www = null;
            // Without a form the request is a GET; with one, the form's encoded body is sent as a
            // POST.
            if (form == null)
            {
                www = new WWW(mHost + url);
            }
            else
            {
                www = new WWW(mHost + url, form.data);
            }

            StartCoroutine(WaitForRequest(www, callback));
        }
    }

    #endregion

    IEnumerator WaitForRequest(WWW www, WWWAction callback)
    {
        yield return www;
        bool b = false;

        if (checkResponse(www))
        {
            b = true;
        }
        // Exceptions from the callback are logged, so the Dispose below still runs.
        try
        {
            if (callback != null)
            {
                callback(b, www);
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.ToString());
        }

        www.Dispose();
    }

    #region
    /// <summary>
    /// Takes the first IPv4 unicast address of each Wi-Fi or Ethernet interface. The break only
    /// leaves the inner loop, so the last matching interface wins; an empty string means none
    /// matched.
    /// </summary>
    private string getIp()
    {
        string ip = string.Empty;

        foreach (NetworkInterface item in NetworkInterface.GetAllNetworkInterfaces())
        {
            if (item.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 //wifi
            || item.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
            {
                foreach (UnicastIPAddressInformation ipInfo in item.GetIPProperties().UnicastAddresses)
                {
                    if (ipInfo.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        ip = ipInfo.Address.ToString();
                        break;
                    }
                }
            }
        }

        return ip;
    }
    #endregion

    public bool CheckNetwork()
    {
        bool firstNetwork = false;
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            firstNetwork = true;
        }
        // True for any reachability other than NotReachable, that is carrier data or a local
        // network.
        return firstNetwork ? true : false;
    }

    #endregion

    private bool checkResponse(WWW www)
    {
        if (string.IsNullOrEmpty(www.error))
        {
            // A body containing "{err:" falls through to the final return false; only a body
            // without it counts as success.
            if (www.text.Contains("{err:"))
            {
                string tex = www.text.Substring(6, www.text.Length - 7);
            }
            else
            {
                return true;
            }
        }
        else
        {
            // Every transport error gives false, whether or not it matches these two messages.
            if (www.error.Contains("Connection timed out")
                || www.error.Contains("404 Not Found"))
            {
                return false;
            }
        }

        return false;
    }

    public void SetHost(string host)
    {
        mHost = host;
    }
}
