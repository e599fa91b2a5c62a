/*
 * Implements SGUInterface on Android by forwarding each call through JNI to a Java method on the
 * current Unity activity. The constructor captures the activity once, and every call goes through
 * the two SDKCall helpers, which log Java exceptions and swallow them. GetChannelName,
 * GetExtMethodList and RunExtMethod use the Java return value; the last two parse it as JSON with
 * MiniJSON and fall back to an empty list or a failed result when the reply is missing or
 * incomplete.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using MiniJSON;
using System.Text;

namespace RENNOTIA
{
    public class SGUInterfaceAndroid : SGUInterface
    {

        /// <summary>
        /// Reference to the Unity activity, used as the target of every Java call.
        /// </summary>
        private AndroidJavaObject jo;
        /// <summary>
        /// One generator per interface instance, created in the constructor, supplies every cookie.
        /// </summary>
        private System.Random random;

        public SGUInterfaceAndroid()
        {
            using (AndroidJavaClass cls_UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // currentActivity is read once here; the using block disposes only the
                // AndroidJavaClass, while the activity reference stays in jo.
                jo = cls_UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
                random = new System.Random();
            }
        }

        /// <summary>
        /// On any exception the error is logged and default(T) is returned, so string results come
        /// back null when the call fails.
        /// </summary>
        private T SDKCall<T>(string method, params object[] param)
        {
            try
            {
                return jo.Call<T>(method, param);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }

            return default(T);
        }

        /// <summary>
        /// Same logging and swallowing as the generic overload, so the caller cannot tell a failed
        /// call from a successful one.
        /// </summary>
        private void SDKCall(string method, params object[] param)
        {
            try
            {
                jo.Call(method, param);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        /// <summary>
        /// Builds the prefix, a '-', then 16 random letters from 'a' to 'z' (Next's upper bound is
        /// exclusive, hence the +1); prefix "linkFB" gives 23 characters, and a null prefix gives
        /// just the 16 letters.
        /// </summary>
        private string CreateCookie(string prefix)
        {
            StringBuilder sb = new StringBuilder(16);
            if (prefix != null)
            {
                sb.Append(prefix);
                sb.Append('-');
            }
            for (int i = 0; i < 16; i++)
            {
                sb.Append((char)random.Next((int)'a', (int)'z' + 1));
            }
            return sb.ToString();
        }

        public override string GetChannelName()
        {
            return SDKCall<string>("getChannelName");
        }

        public override void Init(string startupParams, bool autoDeliverProduct)
        {
            SDKCall("init", startupParams, autoDeliverProduct);
        }

        public override void Login()
        {
            SDKCall("login");
        }

        public override void Recover(string recover_token)
        {
            SDKCall("recover", recover_token);
        }

        public override void Logout()
        {
            SDKCall("logout");
        }

        public override void Exit(bool silent)
        {
            SDKCall("exit", silent);
        }

        public override void ShareScreen(string filepath, string title, string content, string kind)
        {
            // Only filepath, title and content reach Java; kind is not passed.
            SDKCall("shareScreen", filepath, title, content);
        }

        public override void GetPlayerDetails()
        {
            SDKCall("getPlayerDetails");
        }

        public override void Buy(string product_id)
        {
            SDKCall("buyProduct", product_id, 1);
        }

        public override void GetOrderState(string order_id)
        {
            SDKCall("getOrderState", order_id);
        }

        public override void GetProductList(string filter)
        {
            SDKCall("getProductList", filter);
        }

        public override void GetTreasureList(string filter)
        {
            SDKCall("getTreasureList", filter);
        }

        public override void Log(int action, string key, int value, string message)
        {
            SDKCall("log", action, key, value, message);
        }

        /// <summary>
        /// Uses the void overload, so any value the Java method returns is discarded.
        /// </summary>
        public override void GetLogValue(string key, int default_value)
        {
            SDKCall("getLogValue", key, default_value);
        }

        public override void StartGame()
        {
            SDKCall("startGame");
        }

        public override void StopGame()
        {
            SDKCall("stopGame");
        }

        /// <summary>
        /// Returns an empty list when the call yields null, the text deserializes to null, Code is
        /// missing or not RESULT_OK, or Data or Methods is absent.
        /// </summary>
        public override List<SGUExtMethod> GetExtMethodList()
        {
            List<SGUExtMethod> methodList = new List<SGUExtMethod>();

            string text = SDKCall<string>("getExtMethodList");
            if (text != null)
            {
                object resultJSON = Json.Deserialize(text);
                if (resultJSON != null)
                {
                    // The top-level JSON value must be an object for the key lookups below.
                    Dictionary<string, object> resultObj = resultJSON as Dictionary<string, object>;
                    // Code is read through ToString and int.Parse, so the JSON value must be a
                    // whole number.
                    if (resultObj.ContainsKey("Code") && int.Parse(resultObj["Code"].ToString()) == (int)SGUResult.RESULT_OK)
                    {
                        if (resultObj.ContainsKey("Data"))
                        {
                            object dataJSON = resultObj["Data"];
                            if (dataJSON != null)
                            {
                                Dictionary<string, object> dataObj = dataJSON as Dictionary<string, object>;
                                if (dataObj.ContainsKey("Methods"))
                                {
                                    // Methods must be a JSON array whose elements are objects; a
                                    // key missing from an element leaves that SGUExtMethod field
                                    // at its default.
                                    List<object> methods = (List<object>)dataObj["Methods"];
                                    for (int i = 0; i < methods.Count; i++)
                                    {
                                        object methodJSON = methods[i];
                                        Dictionary<string, object> methodObj = methodJSON as Dictionary<string, object>;
                                        SGUExtMethod method = new SGUExtMethod();
                                        if (methodObj.ContainsKey("Name")) {
                                            method.Name=methodObj["Name"].ToString();
                                        }
                                        if (methodObj.ContainsKey("ProtoType"))
                                        {
                                            method.ProtoType = methodObj["ProtoType"].ToString();
                                        }
                                        if (methodObj.ContainsKey("Prop"))
                                        {
                                            // Prop also goes through ToString and int.Parse, so it
                                            // must be a whole number.
                                            method.Prop = int.Parse(methodObj["Prop"].ToString());
                                        }
                                        methodList.Add(method);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return methodList;
        }

        /// <summary>
        /// The result starts as RESULT_FAIL with a freshly generated cookie, and that cookie is
        /// sent to Java along with the name and arguments.
        /// </summary>
        public override SGUExtMethodReturn RunExtMethod(string name, string cmd_line_args)
        {
            SGUExtMethodReturn methodReturn = new SGUExtMethodReturn();
            methodReturn.resultCode = SGUResult.RESULT_FAIL;
            methodReturn.Cookie = CreateCookie(name);

            string text = SDKCall<string>("runExtMethod", methodReturn.Cookie, name, cmd_line_args);
            if (text != null)
            {
                object resultJSON = Json.Deserialize(text);
                if (resultJSON != null)
                {
                    Dictionary<string, object> resultObj = resultJSON as Dictionary<string, object>;
                    // A Code of 2, a missing Code or no reply keeps RESULT_FAIL and the generated
                    // cookie; any other Code is cast to SGUResult without a range check, and
                    // Data's Cookie, Type and Text then overwrite the defaults.
                    if (resultObj.ContainsKey("Code") && int.Parse(resultObj["Code"].ToString()) != 2)
                    {
                        methodReturn.resultCode = (SGUResult)int.Parse(resultObj["Code"].ToString());
                        if (resultObj.ContainsKey("Data"))
                        {
                            object dataJSON = resultObj["Data"];
                            if (dataJSON != null)
                            {
                                Dictionary<string, object> dataObj = dataJSON as Dictionary<string, object>;
                                if (dataObj.ContainsKey("Cookie"))
                                {
                                    // A cookie returned by Java replaces the generated one.
                                    methodReturn.Cookie = dataObj["Cookie"].ToString();
                                }
                                if (dataObj.ContainsKey("Type"))
                                {
                                    methodReturn.Type = dataObj["Type"].ToString();
                                }
                                if (dataObj.ContainsKey("Text"))
                                {
                                    methodReturn.Text = dataObj["Text"].ToString();
                                }
                            }
                        }
                    }
                }
            }

            return methodReturn;
        }

        public override void NotifyFuncRequestResult(string func, string id, string result)
        {
            SDKCall("notifyFuncRequestResult", func, id, result);
        }

        public override void WXApiResp(int errCode, string code)
        {

        }
    }
}
