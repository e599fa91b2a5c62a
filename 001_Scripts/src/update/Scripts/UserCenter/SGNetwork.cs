using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using UnityEngine;
using Common;

namespace RENNOTIA
{
    public class SGNetwork : UISingleton<SGNetwork>
    {
        /// <summary>
        /// Holds the member parsed from the latest account reply; each member handler overwrites
        /// it, so it reflects whichever of those responses arrived last.
        /// </summary>
        private SGMember mMember;
        /// <summary>
        /// Base address put in front of every request path; IsChinaVersion switches it, and this
        /// starting value is the same as its true branch.
        /// </summary>
        private string mHost = "https://www.cn-gameapi.example:12000/";

        /// <summary>
        /// Headers sent with every request once this is non-empty; only waitLoginByToken fills it,
        /// from a SET-COOKIE response header. While it is empty, WWW is built without headers.
        /// </summary>
        private Dictionary<string, string> cookieHeaders = new Dictionary<string, string>();

        // Regist local KidaAction
        public static KidAction OnKidChange;
        /// <summary>
        /// Both events are static, so subscribers stay attached independently of this instance;
        /// waitMyKid raises OnKidChange with the kid's name and face, and waitMyAccount raises
        /// OnAccountChange with the parsed member.
        /// </summary>
        public static AccountAction OnAccountChange;

        private void Awake()
        {
            // Keeps this object across scene loads so the stored cookie and any running request
            // coroutines survive.
            DontDestroyOnLoad(this.gameObject);
        }

        private void Command(string url, WWWForm form = null, WWWAction callback = null)
        {
            // When the device reports no reachability, nothing is sent, the overlay stays hidden
            // and the callback never runs, so callers get no failure notice.
            if (CheckNetwork())
            {
                SGLoading.Visible = true;

                WWW www = null;
                // With no form the request is a GET; with form data WWW posts it. For example,
                // SendSyncLanguage passes null and gets a GET to mHost plus its query path.
                if (form == null)
                {
                    if (cookieHeaders.Count == 0)
                        www = new WWW(mHost + url);
                    else
                        www = new WWW(mHost + url, null, cookieHeaders);
                }
                else
                {
                    if (cookieHeaders.Count == 0)
                        www = new WWW(mHost + url, form.data);
                    else
                        www = new WWW(mHost + url, form.data, cookieHeaders);
                }

                Debug.LogFormat("######## Command = {0} ########", www.url);

                // The overlay shown above stays up until WaitForRequest finishes.
                StartCoroutine(WaitForRequest(www, callback));
            }
        }

        IEnumerator WaitForRequest(WWW www, WWWAction callback)
        {
            // Wait for download to complete
            yield return www;

            // Hidden as soon as the download completes, whether it succeeded or not.
            SGLoading.Visible = false;

            bool ok = checkResponse(www);
            
            // Exceptions from the callback are logged rather than passed on, so Dispose below
            // still runs; callbacks must finish using www before they return, because it is
            // disposed right after.
            try
            {
                if (callback != null)
                {
                    callback(ok, www);
                }
            }
            catch(Exception e)
            {
                Debug.Log(e);
            }

            www.Dispose();
        }

        private string getIp()
        {
            string ip = string.Empty;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                // WIFI: Wireless80211 LAN: Ethernet
                if (adapter.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || adapter.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (var item in adapter.GetIPProperties().UnicastAddresses)
                    {
                        if (item.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            ip = item.Address.ToString();
                            break;
                        }
                    }
                }
            }
            return ip;
        }

        /// <summary>
        /// Reads only Unity's reachability flag, not whether the server answers; any carrier or
        /// local network connection counts as reachable.
        /// </summary>
        public bool CheckNetwork()
        {
            bool ok = false;

            if (Application.internetReachability != NetworkReachability.NotReachable)
            {
                ok = true;
            }

            return ok;
        }

        private bool checkResponse(WWW www)
        {
            // A reply counts as ok only with no transport error and no literal {err: anywhere in
            // the body, so a successful HTTP reply whose body contains {err: still gives false and
            // the handlers ignore it.
            if (string.IsNullOrEmpty(www.error) && !www.text.Contains("{err:"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Receive Login by token return
        /// </summary>
        /// <param name="obj"></param>
        private void waitLoginByToken(bool ok, WWW www)
        {
            Debug.LogFormat("#### waitLoginByToken: ok = {0} ######", ok);

            // The handler needs both ok and a non-empty body; otherwise the reply is dropped with
            // only the log line above.
            if (ok && www.text != string.Empty)
            {
                mMember = JsonUtility.FromJson<SGMember>(www.text);

                if (mMember.Code == ESDKErrorCode.LoginByTokenOK)
                {
                    // The cookie is replaced only when the reply sets one; otherwise any earlier
                    // cookie stays in use.
                    if (www.responseHeaders.ContainsKey("SET-COOKIE"))
                    {
                        cookieHeaders.Clear();
                        cookieHeaders.Add("COOKIE", www.responseHeaders["SET-COOKIE"]);
                    }

                    // Sent after the cookie is stored, so the language request carries it.
                    SendSyncLanguage(SGTextConst.Language);

                    if (UIUserCenter.Visible)
                    {
                        UIUserCenter.Get.ReflashAccountUI(mMember);
                    }
                }
                else
                {
                    // On any other code the server's Message is shown as a hint.
                    SGHint.Get.ShowHint(mMember.Message, 0f);
                }                
            }

        }

        public void SendLoginByToken(string token)
        {
            Debug.Log("####SendLoginByToken ######");

            var form = new WWWForm();
            form.AddField("token", token);

            Command(SGURL.LoginByToken, form, waitLoginByToken);
        }

        /// <summary>
        /// Receive Sync language return
        /// </summary>
        /// <param name="obj"></param>
        private void waitSyncLanguage(bool ok, WWW www)
        {
            if (ok && www.text != string.Empty)
            {
            }
        }

        public void SendSyncLanguage(ESGLanguage lang)
        {
            // Maps TW to zh-tw, CN to zh-cn and every other language to en, then sends it as the
            // clang query parameter with no form.
            string langCode = "en";

            if (lang == ESGLanguage.TW)
            {
                langCode = "zh-tw";
            }
            else if (lang == ESGLanguage.CN)
            {
                langCode = "zh-cn";
            }

            Command("/?clang=" + langCode, null, waitSyncLanguage);
        }

        // Send kid info
        private void waitMyKid(bool ok, WWW www)
        {
            if (ok && www.text != string.Empty)
            {
                mMember = JsonUtility.FromJson<SGMember>(www.text);

                if (mMember.Code == ESDKErrorCode.MyKidOK)
                {
                    if (UIUserCenter.Visible)
                    {
                        UIUserCenter.Get.ReflashAccountUI(mMember);
                    }
                                       
                    // The current kid is Children[KidIndex], used only when Children exists and
                    // the index is below its count.
                    if (mMember.Children != null && mMember.KidIndex < mMember.Children.Count)
                    {
                        // Any exception in these steps is caught and dropped without logging, and
                        // assignments made before it stay in place.
                        try
                        {
                            SGData.KidName = mMember.Children[mMember.KidIndex].Name;
                            SGData.KidFace = mMember.Children[mMember.KidIndex].Face;

                            // The external widget update gets the new face before OnKidChange
                            // listeners are told.
                            SGU.RunExtMethod("updateWidget", SGData.KidFace);

                            if (OnKidChange != null)
                            {
                                OnKidChange(mMember.Children[mMember.KidIndex].Name, SGData.KidFace);
                            }
                        }
                        catch
                        {
                        }
                    }           
                }
                else
                {
                    SGHint.Get.ShowHint(mMember.Message, 0f);
                }
            }
        }

        public void SendMyKid(string name, string sex, string birthday, string face, int index)
        {
            var form = new WWWForm();
            form.AddField("name", name);
            form.AddField("sex", sex);
            form.AddField("birthday", birthday);
            form.AddField("face", face);

            // A negative index leaves the field out; for example, index -1 sends only name, sex,
            // birthday and face.
            if (index >= 0)
            {
                form.AddField("index", index);
            }

            Command(SGURL.MyKid, form, waitMyKid);
        }

        // Receive Confirm code
        private void waitConfirmCode(bool ok, WWW www)
        {
            if (ok && www.text != string.Empty)
            {
                mMember = JsonUtility.FromJson<SGMember>(www.text);

                if (mMember.Code == ESDKErrorCode.ConfirmCodeOK)
                {
                    if (UIUserCenter.Visible)
                    {
                        UIUserCenter.Get.OnSendCodeSuccess();
                    }                   
                }
                else
                {
                    SGHint.Get.ShowHint(mMember.Message, 0f);
                }
            }
        }

        public void SendConfirmCode(string phone, string area)
        {
            var form = new WWWForm();
            form.AddField("phone", phone);
            form.AddField("area", area);

            Command(SGURL.ConfirmCode, form, waitConfirmCode);
        }

        //Receive Phone Password Binding Information
        private void waitMyAccount(bool ok, WWW www)
        {
            if (ok && www.text != string.Empty)
            {
                mMember = JsonUtility.FromJson<SGMember>(www.text);

                if (mMember.Code == ESDKErrorCode.MyAccontOK)
                {
                    // A fixed hint id is shown on success, before the UI refresh and the
                    // OnAccountChange event.
                    SGHint.Get.ShowHint(1333, 0f);

                    if (UIUserCenter.Visible)
                    {
                        UIUserCenter.Get.ReflashAccountUI(mMember);
                    }

                    if (OnAccountChange != null)
                    {
                        OnAccountChange(mMember);
                    }
                }
                else
                {
                    SGHint.Get.ShowHint(mMember.Message, 0f);
                }
            }
        }

        public void SendMyAccount(string phone, string phoneCode, string area, string password)
        {
            var form = new WWWForm();
            form.AddField("phone", phone);
            form.AddField("area", area);
            form.AddField("phonecode", phoneCode);
            form.AddField("password", password);

            Command(SGURL.MyAccount, form, waitMyAccount);
        }

        //Receive Change Password OK
        private void waitChangePassword(bool ok, WWW www)
        {
            if (ok && www.text != string.Empty)
            {
                mMember = JsonUtility.FromJson<SGMember>(www.text);

                if (mMember.Code == ESDKErrorCode.ChangePasswordOK)
                {
                    SGHint.Get.ShowHint(1335, 0f);

                    if (UIUserCenter.Visible)
                    {
                        UIUserCenter.Get.ClearChangePassword();
                    }
                }
                else
                {
                    SGHint.Get.ShowHint(mMember.Message, 0f);
                }
            }
        }

        public void SendChangePassword(string currentPassword, string newPassword, string confirmPassword)
        {
            var form = new WWWForm();
            form.AddField("currentpw", currentPassword);
            form.AddField("newpw", newPassword);
            form.AddField("verifypw", confirmPassword);

            Command(SGURL.ChangePassword, form, waitChangePassword);
        }

        // Send Help Feedback
        private void waitFeedback(bool ok, WWW www)
        {
            if (ok)
            {
                // Nothing
            }
        }

        public void SendFeedback(int id, string reason, string question = "", string contact = "")
        {
            var form = new WWWForm();
            form.AddField("id", id);
            form.AddField("reason", reason);

            // Optional fields are added only when non-empty, so with the default empty strings
            // only id and reason are sent.
            if(!string.IsNullOrEmpty(question))
                form.AddField("question", question);

            if (!string.IsNullOrEmpty(contact))
                form.AddField("contact", contact);

            Command(SGURL.Feedback, form, waitFeedback);
        }

        // Lookup news
        private void waitNews(bool ok, WWW www)
        {
            if (ok && !string.IsNullOrEmpty(www.text))
            {
                SGNews news = JsonUtility.FromJson<SGNews>(www.text);

                // Only a non-null parse result reaches UIUserCenter's news list.
                if (news != null)
                {
                    UIUserCenter.Get.UpdateNews(news.News);
                }
            }
        }

        public void SendNews(string gameKey)
        {
            // A null or empty key sends nothing, so waitNews never runs.
            if (!string.IsNullOrEmpty(gameKey))
            {
                var form = new WWWForm();
                form.AddField("gamekey", gameKey);

                Command(SGURL.News, form, waitNews);
            }
        }

        public bool IsChinaVersion
        {
            // Setter only; it changes the base address for requests built afterwards, while
            // requests already created keep their URL.
            set
            {
                if (value)
                {
                    mHost = "https://www.cn-gameapi.example:12000/";
                }
                else
                {
                    mHost = "https://gameapi.global-service.example/";
                }
            }
        }
    }
}
