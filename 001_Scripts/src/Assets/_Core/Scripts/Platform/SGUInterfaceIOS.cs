/*
 * Implements SGUInterface on iOS by calling C functions linked into the player binary through
 * DllImport("__Internal"), plus a few WeChat functions. Most methods map one-to-one onto a native
 * function and return immediately without a result. Init parses an '&'-separated key=value string
 * to configure the SDK before initialising it, and RunExtMethod dispatches ext-method names
 * through a switch. GetLogValue answers through the callback entity without native work, and
 * GetExtMethodList reports a fixed name list instead of asking the SDK.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MiniJSON;


namespace RENNOTIA
{
  
    public class SGUInterfaceIOS : SGUInterface
    {
        private const string WECHAT_APPID = "YOUR_WECHAT_APP_ID";
      
        /// <summary>
        /// Set the first time the IAPInit ext method runs, so SGIAPInit is called at most once per
        /// interface instance.
        /// </summary>
        private bool mIsIAPInit = false;
        /// <summary>
        /// Decoded shape of a JSON callback: Code converted to SGUResult, and Data as a
        /// string-keyed object or null.
        /// </summary>
        private class SGUCallbackJSON
        {
            public SGUResult Code;
            public Dictionary<string, object> Data;
        }

        static Dictionary<string, int> callbackCodes;

        static Dictionary<string, int> commandCodes;

        // the methods RunExtMethod knows
        static readonly string[] extMethodNames = { "IAPInit", "Restore", "changeLanguage", "autoShowWidget",
            "widgetTopLeft", "widgetTop", "widgetTopRight", "widgetLeft", "widgetRight", "widgetBottomLeft",
            "widgetBottom", "widgetBottomRight", "updateWidget", "linkFB", "linkWeChat", "countryCode" };

        #region static funcs


        /// <summary>
        /// Each extern in this region binds by name to a C symbol in the iOS app, so names and
        /// parameter types must match the native exports exactly.
        /// </summary>
        [DllImport("__Internal")]
        public static extern void SGSetHost(string host);


        [DllImport("__Internal")]
        public static extern void SGSetChinaVersion(bool flag);


        [DllImport("__Internal")]
        public static extern void SGInit(string gameKey, string appSecret);


        [DllImport("__Internal")]
        public static extern void SGLogin();


        [DllImport("__Internal")]
        public static extern void SGLogout();


        [DllImport("__Internal")]
        public static extern void SGGetOpenID();


        [DllImport("__Internal")]
        public static extern void SGGetSessionID();


        [DllImport("__Internal")]
        public static extern void SGGetToken();


        [DllImport("__Internal")]
        public static extern void SGGetKidIndex();


        /// <summary>
        /// For string returns the marshaler takes ownership of the returned char pointer and frees
        /// it, so the native function must hand back a heap-allocated copy; the same holds for
        /// SGCountryCode.
        /// </summary>
        [DllImport("__Internal")]
        public static extern string SGGetKidName();


        [DllImport("__Internal")]
        public static extern void SGGetKidFace();


        [DllImport("__Internal")]
        public static extern void SGSetGameServerURL(string url);


        [DllImport("__Internal")]
        public static extern void SGGetProductList();


        [DllImport("__Internal")]
        public static extern void SGGetTreasureList();


        [DllImport("__Internal")]
        public static extern void SGSignup();


        [DllImport("__Internal")]
        public static extern void SGForgotPassword();


        [DllImport("__Internal")]
        public static extern void SGChangePassword();
        
     
        [DllImport("__Internal")]
        public static extern void SGParentalLock();
        

        [DllImport("__Internal")]
        public static extern void SGMyKid();


        [DllImport("__Internal")]
        public static extern void SGSelectKid();


        [DllImport("__Internal")]
        public static extern void SGMyAccount();


        [DllImport("__Internal")]
        public static extern void SGNews();


        [DllImport("__Internal")]
        public static extern void SGLinkFB();


        [DllImport("__Internal")]
        public static extern void SGLinkWeChat();


        [DllImport("__Internal")]
        public static extern void SGOpenID();


        [DllImport("__Internal")]
        public static extern void SGVerifySession(string gameKey, string session, string openId, string sign);


        [DllImport("__Internal")]
        public static extern void SGLoginByToken(string token);


        [DllImport("__Internal")]
        public static extern void SGGameStart();


        [DllImport("__Internal")]
        public static extern void SGGameStop();


        [DllImport("__Internal")]
        public static extern void SGCheckFBFansPage(string pageID);


        [DllImport("__Internal")]
        public static extern bool SGIsLikedFBFansPage(string pageID);


        [DllImport("__Internal")]
        public static extern void SGLogScreen(string uiName);


        [DllImport("__Internal")]
        public static extern void SGLogEvent(int id, string category, string action, string label, int value);


        [DllImport("__Internal")]
        public static extern bool SGIsInit();


        [DllImport("__Internal")]
        public static extern bool SGIsLogin();


        [DllImport("__Internal")]
        public static extern void SGChannelID();


        [DllImport("__Internal")]
        public static extern void SGHideWidget();


        [DllImport("__Internal")]
        public static extern void SGTopLeft();


        [DllImport("__Internal")]
        public static extern void SGTop();


        [DllImport("__Internal")]
        public static extern void SGTopRight();


        [DllImport("__Internal")]
        public static extern void SGLeft();


        [DllImport("__Internal")]
        public static extern void SGRight();


        [DllImport("__Internal")]
        public static extern void SGBottomLeft();


        [DllImport("__Internal")]
        public static extern void SGBottom();


        [DllImport("__Internal")]
        public static extern void SGBottomRight();


        [DllImport("__Internal")]
        public static extern void SGIsWidgetVisible();


        [DllImport("__Internal")]
        public static extern void SGDestroy();
        
        
        /// <summary>
        /// Receives the raw argument string from RunExtMethod's IAPInit case.
        /// </summary>
        [DllImport("__Internal")]
        public static extern void SGIAPInit(string jsonProducts);


        [DllImport("__Internal")]
        public static extern void SGPay(string base64JsonStr);


        [DllImport("__Internal")]
        public static extern void SGGetOrder(string orderId, string gameKey, string openId, string sign);

        [DllImport("__Internal")]
        public static extern void SGRestore();


        [DllImport("__Internal")]
        public static extern void SGChangeLanguage(string lang);


        [DllImport("__Internal")]
        public static extern string SGCountryCode();


        [DllImport("__Internal")]
        public static extern void SGAutoShowWidget(bool isShow);


        [DllImport("__Internal")]
        public static extern void SGUpdateWidget(string face);


        [DllImport("__Internal")]
        public static extern void SGOpenMyKidAfterUnlock(bool flag);


        #endregion
        #region WeChat funcs


        /// <summary>
        /// The second argument names the Unity object the native side reports to; Init passes
        /// "(sgutil_callback)".
        /// </summary>
        [DllImport("__Internal")]
        public static extern void WeChatInit(string wechatAppId, string listenerGameObject);


        [DllImport("__Internal")]
        public static extern void SendWechatAuthRequest();


        [DllImport("__Internal")]
        public static extern void SGWXApiResp(int errCode, string code);


        [DllImport("__Internal")]
        public static extern void SGWeChatSendImage(string filePath, string kind);
        #endregion


        #region Implementation of SGUInterface

        public SGUInterfaceIOS()
        {
        }

        /// <summary>
        /// Fixed channel name; no native query is made.
        /// </summary>
        public override string GetChannelName()
        {
            return "appstore";
        }

        public override void Init(string startupParams, bool autoDeliverProduct)
        {
            // Splits on '&' and then on '='; for example
            // "gameKey=k1&gameSecret=s1&showWidget=hidden" calls SGAutoShowWidget(false) during
            // the loop and SGInit("k1", "s1") after it.
            var args = startupParams.Split('&');

            if ( args != null ){
                string gameKey = string.Empty;
                string gameSecret = string.Empty;

                for (var i = 0; i < args.Length; i++) {
                    var kv = args[i].Split('=');

                    // Pairs without exactly one '=' are skipped, so a value containing '=' is
                    // ignored; unknown keys are ignored as well.
                    if ( kv != null && kv.Length == 2 ) {
                        switch(kv[0])
                        {
                            case "gameKey":
                                gameKey = kv[1];
                                break;
                            case "gameSecret":
                                gameSecret = kv[1];
                                break;
                            // gameServerURL and setGameServerURL are handled alike, and each
                            // occurrence calls SGSetGameServerURL in string order.
                            case "gameServerURL":
                                SGSetGameServerURL(kv[1]);
                                break;
                            // Only the value "hidden", in any letter case, makes a call; any other
                            // value makes none.
                            case "showWidget":
                                if (string.Equals(kv[1].ToLower(), "hidden")) 
                                    SGAutoShowWidget(false);
                                break;
                            // Case-insensitive: "TRUE" counts as true, and any other value passes
                            // false.
                            case "isChinaVersion":
                                SGSetChinaVersion(string.Equals(kv[1].ToLower(), "true"));
                                break;
                            case "openMyKidAfterUnlock":
                                SGOpenMyKidAfterUnlock(string.Equals(kv[1].ToLower(), "true"));
                                break;
                            case "setGameServerURL":
                                SGSetGameServerURL(kv[1]);
                                break;

                        }


                    }
                }


                // The SDK and WeChat are initialised only when both gameKey and gameSecret were
                // non-empty; otherwise only the settings already applied in the loop take effect.
                if ( !string.IsNullOrEmpty(gameKey) && !string.IsNullOrEmpty(gameSecret)) {
                    Debug.Log("SGInit ok");

                    SGInit(gameKey, gameSecret);
                    // WeChat is initialised right after the SDK with the WECHAT_APPID constant and
                    // the listener name.
                    WeChatInit(WECHAT_APPID, "(sgutil_callback)");
                }



            }   
        }


        /// <summary>
        /// Returns null unless the text decodes to a JSON object with a non-negative integer Code;
        /// Data stays null when it is absent or not an object, so {"Code":0} gives Code 0 with null
        /// Data.
        /// </summary>
        private SGUCallbackJSON parseCallbackJSON( string text ) {
            int code = -1;
            Dictionary<string, object> obj = null;
            object dataJSON = Json.Deserialize(text);
            if ( dataJSON != null ){
                Dictionary<string, object> dataObj = dataJSON as Dictionary<string, object>;
                if ( dataObj.ContainsKey("Code") ){
                    // Code is read through ToString and int.Parse, so it must be a whole number.
                    code = int.Parse(dataObj["Code"].ToString());
                }
                if ( dataObj.ContainsKey("Data") ){
                    object tmp_obj = dataObj["Data"];
                    if ( tmp_obj != null ){
                        obj = tmp_obj as Dictionary<string, object>;
                    }
                }
            }

            if ( code < 0 )
                return null;

            // Any non-negative int is cast to SGUResult without a range check.
            return new SGUCallbackJSON() { Code=(SGUResult)code, Data=obj };
        }

        /// <summary>
        /// Login, Logout, Recover and the game start and stop calls return at once; no outcome is
        /// returned here.
        /// </summary>
        public override void Login()
        {
            SGLogin();
        }

        public override void Recover(string recover_token)
        {
            // The recover token is passed as a login token.
            SGLoginByToken(recover_token);
        }

        public override void Logout()
        {
            SGLogout();
        }

        public override void ShareScreen(string filepath, string title, string content, string kind)
        {
            // Sharing goes through the WeChat image send with only the file path and kind; title
            // and content are not used.
            SGWeChatSendImage(filepath, kind);
        }

        public override void Buy(string productJSON)
        {
            SGPay(productJSON);
        }

        /// <summary>
        /// The filter is not forwarded because the native call takes no arguments; the same applies
        /// to GetTreasureList.
        /// </summary>
        public override void GetProductList(string filter)
        {
            SGGetProductList();
        }

        public override void GetTreasureList(string filter)
        {
            SGGetTreasureList();
        }

        public override void StartGame()
        { 
            SGGameStart();
        }

        public override void StopGame()
        {
 
            SGGameStop();
        }

        public override SGUExtMethodReturn RunExtMethod(string name, string cmd_line_args)
        {
            SGUExtMethodReturn methodReturn = new SGUExtMethodReturn();
            // No case assigns resultCode, so it keeps whatever the SGUExtMethodReturn constructor
            // set; unknown names do nothing, and only countryCode fills a field, Text.
            switch (name)
            {
                case "IAPInit":
                    Debug.LogFormat("IAPInit");
                    Debug.Log(cmd_line_args);
                    // Later IAPInit calls still log their arguments but make no native call.
                    if (!mIsIAPInit) {
                        mIsIAPInit = true;
                        SGIAPInit(cmd_line_args);
                    }
                    break;
                case "Restore":
                    SGRestore();
                    break;
                case "changeLanguage":
                    SGChangeLanguage(cmd_line_args);
                    break;
                case "autoShowWidget":
                    // Any value other than "true", in any letter case, passes false.
                    SGAutoShowWidget(string.Equals(cmd_line_args.ToLower(), "true"));
                    break;
                case "widgetTopLeft":
                    SGTopLeft();
                    break;
                case "widgetTop":
                    SGTop();
                    break;
                case "widgetTopRight":
                    SGTopRight();
                    break;
                case "widgetLeft":
                    SGLeft();
                    break;
                case "widgetRight":
                    SGRight();
                    break;
                case "widgetBottomLeft":
                    SGBottomLeft();
                    break;
                case "widgetBottom":
                    SGBottom();
                    break;
                case "widgetBottomRight":
                    SGBottomRight();
                    break;
                case "updateWidget":
                    // The argument string is forwarded as the face value.
                    SGUpdateWidget(cmd_line_args);
                    break;
                case "linkFB":
                    SGLinkFB();
                    break;
                case "linkWeChat":
                    SGLinkWeChat();
                    break;
                case "countryCode":
                    methodReturn.Text = SGCountryCode();
                    break;
            }
            return methodReturn;
        }

        /// <summary>
        /// Starts five native getters in a fixed order and returns nothing itself.
        /// </summary>
        public override void GetPlayerDetails()
        {
            SGGetOpenID();
            SGGetSessionID();
            SGGetToken();
            SGGetKidIndex();
            SGGetKidFace();
        }

        /// <summary>
        /// silent is not used; SGDestroy is called either way.
        /// </summary>
        public override void Exit(bool silent)
        {
            SGDestroy();
        }

        public override void GetOrderState(string order_id)
        {
            // Reads the game key, open id and session id from SGData at call time, so they must be
            // set before an order query.
            SGGetOrder(order_id, SGData.GameKey, SGData.OpenID, SGData.SessionID);
        }

        public override void Log(int action, string key, int value, string message)
        {
            // Maps onto SGLogEvent as id = action, category = key, an empty action, label =
            // message and value = value.
            SGLogEvent(action, key, string.Empty, message, value);
        }

        public override void GetLogValue(string key, int default_value)
        {
            // No native call: when an entity is registered, the callback reports RESULT_FAIL with
            // default_value synchronously.
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnRemoteLogValue(SGUResult.RESULT_FAIL, key, default_value, string.Empty);
            }
        }

        public override List<SGUExtMethod> GetExtMethodList()
        {
            List<SGUExtMethod> methodList = new List<SGUExtMethod>();
            // Lists the same 16 names as RunExtMethod's switch cases with only Name set, so a new
            // case needs a matching entry in extMethodNames.
            foreach (string name in extMethodNames)
            {
                methodList.Add(new SGUExtMethod() { Name = name });
            }
            return methodList;
        }

        public override void NotifyFuncRequestResult(string func, string id, string result)
        {
        }

        public override void WXApiResp(int errCode, string code)
        {
            // Forwards the WeChat response code pair to the native side.
            SGWXApiResp(errCode, code);
        }

        #endregion
    }
}
