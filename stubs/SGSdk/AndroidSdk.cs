// Stand-in for the SG Android SDK (the sign-in and billing service in the game's activity) that SGUInterfaceAndroid
// reaches through AndroidJavaObject. Install() registers it as AndroidJavaObject.Handler; it answers as the native SDK
// does, by UnitySendMessage to the "(sgutil_callback)" object (delivered at the start of the next frame) with the JSON
// SGUCallback parses (OnInit, OnLogin, OnLogout, OnPay, OnOrderState, OnExtMethod, and OnMessage events for the
// product list, a restore and a linked Facebook or WeChat account). One device account: open id and token fixed, a
// new session per login; login fails while Application.internetReachability is NotReachable. Billing answers unpaid
// unless PayNextPurchase() was called: a paid order then goes accepted, succeeded, delivering, delivered on
// getOrderState; runExtMethod "Restore" restores only when the account holds a paid order. Accounts and orders
// outlive Engine.Reset (they are the store's); a reset unregisters the handler and drops undelivered messages, so the
// host installs it again after a reset.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine;

namespace SGSdk
{
    public class AndroidSdk
    {
        const string CallbackObject = "(sgutil_callback)";
        // SGUResult codes the callbacks carry, and SGUCallback.OnMessage's events
        const int ResultOK = 0, ResultFail = 2, ResultAsync = 4, ResultItem = 6;
        const int EventRestoreCompleted = 1141, EventAccountLinked = 1801, EventProductList = 2501;
        static readonly string[] s_OrderStates = { "accepted", "succeeded", "delivering", "delivered" };
        static readonly JsonSerializerOptions s_Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        class Product { public string ID, Name, Desc; public double Price; }
        class Order { public string ID, ProductID; public int State; }

        readonly List<Product> m_Products = new List<Product>
        {
            new Product { ID = "com.privetec.miffy.unlockcorecontent", Name = "Miffy's whole world", Desc = "Every room, toy and activity", Price = 2.99 }
        };
        readonly List<Order> m_Orders = new List<Order>();
        readonly Queue<(string method, string json)> m_Messages = new Queue<(string, string)>();
        readonly Func<string, string, object[], object> m_Handler;
        Dictionary<string, string> m_StartupParams;
        bool m_AutoDeliver, m_PayNext;

        public AndroidSdk()
        {
            m_Handler = Call;
        }

        /// <summary>The device account.</summary>
        public string OpenID { get; } = "sg" + Guid.NewGuid().ToString("N").Substring(0, 12);
        public string Token { get; } = Guid.NewGuid().ToString("N");
        /// <summary>The current session; null while signed out.</summary>
        public string SessionID { get; private set; }

        /// <summary>Registers the SDK for the game's Java calls until the next Engine.Reset.</summary>
        public void Install()
        {
            AndroidJavaObject.Handler = m_Handler;
            Engine.BeforeUpdate += Deliver;
            Engine.ResetHooks += Uninstall;
        }

        /// <summary>The player pays in the billing dialog of the next purchase.</summary>
        public void PayNextPurchase()
        {
            m_PayNext = true;
        }

        void Uninstall()
        {
            Engine.ResetHooks -= Uninstall;
            if (AndroidJavaObject.Handler == m_Handler)
            {
                AndroidJavaObject.Handler = null;
            }
            m_Messages.Clear();
            m_StartupParams = null;
            SessionID = null;
        }

        object Call(string className, string method, object[] args)
        {
            if (className != AndroidJavaObject.ActivityClass)
            {
                return null;
            }
            Debug.Log("SG SDK: " + method);
            switch (method)
            {
                case "getChannelName":
                    return "sg";
                case "init":
                    Init((string)args[0], (bool)args[1]);
                    return null;
                case "login":
                    Login();
                    return null;
                case "logout":
                    SessionID = null;
                    Send("OnLogout", ResultOK, null);
                    return null;
                case "getProductList":
                    GetProductList();
                    return null;
                case "buyProduct":
                    Buy((string)args[0]);
                    return null;
                case "getOrderState":
                    GetOrderState((string)args[0]);
                    return null;
                case "runExtMethod":
                    return RunExtMethod((string)args[0], (string)args[1]);
                default:
                    Debug.LogWarning("SG SDK: no method " + method);
                    return null;
            }
        }

        void Init(string startupParams, bool autoDeliverProduct)
        {
            m_StartupParams = startupParams.Split('&').Select(p => p.Split('=')).Where(kv => kv.Length == 2).ToDictionary(kv => kv[0], kv => kv[1]);
            m_AutoDeliver = autoDeliverProduct;
            Send("OnInit", ResultOK, null);
        }

        void Login()
        {
            if (m_StartupParams == null || Application.internetReachability == NetworkReachability.NotReachable)
            {
                Send("OnLogin", ResultFail, null);
                return;
            }
            SessionID = Guid.NewGuid().ToString("N");
            m_StartupParams.TryGetValue("game", out string game);
            Send("OnLogin", ResultOK, new Dictionary<string, object>
            {
                { "ChannelName", "sg" },
                { "Username", OpenID },
                { "RecoverToken", Token },
                { "OpenID", OpenID },
                { "Phone", "" },
                { "ChannelParam_SG_GameKey", game ?? "" },
                { "ChannelLoginExtention", ",session=" + SessionID + ",uid=" + OpenID }
            });
        }

        // the product list event: SGUCallback hands the products on one by one, the last as the end item
        void GetProductList()
        {
            var products = m_Products.Select(p => new Dictionary<string, object>
            {
                { "ProductID", p.ID }, { "ProductName", p.Name }, { "ProductDesc", p.Desc }, { "Price", p.Price }, { "ChannelProductID", p.ID }
            });
            string list = JsonSerializer.Serialize(new Dictionary<string, object> { { "products", products } }, s_Json);
            SendEvent(EventProductList, list);
        }

        void Buy(string productId)
        {
            bool paid = m_PayNext && SessionID != null && m_Products.Any(p => p.ID == productId);
            m_PayNext = false;
            if (!paid)
            {
                Send("OnPay", ResultFail, null);
                return;
            }
            var order = new Order { ID = "SG" + (m_Orders.Count + 1).ToString("D8", CultureInfo.InvariantCulture), ProductID = productId };
            m_Orders.Add(order);
            SendOrderState(order);
            Send("OnPay", ResultOK, null);
        }

        void GetOrderState(string orderId)
        {
            Order order = m_Orders.FirstOrDefault(o => o.ID == orderId);
            if (order == null)
            {
                Send("OnOrderState", ResultItem, new Dictionary<string, object> { { "OrderID", orderId }, { "State", "failed" }, { "Message", "no such order" } });
                return;
            }
            // a paid order moves on one state per query; without auto delivery it waits at "succeeded"
            if (order.State < s_OrderStates.Length - 1 && (m_AutoDeliver || order.State < 1))
            {
                order.State++;
            }
            SendOrderState(order);
        }

        string RunExtMethod(string cookie, string name)
        {
            switch (name)
            {
                case "Restore":
                    if (SessionID != null && m_Orders.Count > 0)
                    {
                        SendEvent(EventRestoreCompleted, "Restore");
                    }
                    else
                    {
                        Send("OnExtMethod", ResultItem, new Dictionary<string, object> { { "Cookie", cookie }, { "Code", ResultFail }, { "Message", "no purchase to restore" } });
                    }
                    return Json(ResultAsync, new Dictionary<string, object> { { "Cookie", cookie } });
                case "linkFB":
                case "linkWeChat":
                    // the social network's sign-in agrees: the account is linked
                    SendEvent(EventAccountLinked, name);
                    return Json(ResultAsync, new Dictionary<string, object> { { "Cookie", cookie } });
                case "countryCode":
                    return Json(ResultOK, new Dictionary<string, object> { { "Cookie", cookie }, { "Type", "string" }, { "Text", RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLowerInvariant() } });
                default:
                    return Json(ResultFail, null);
            }
        }

        void SendOrderState(Order order)
        {
            Send("OnOrderState", ResultItem, new Dictionary<string, object>
            {
                { "OrderID", order.ID }, { "ProductID", order.ProductID }, { "State", s_OrderStates[order.State] }
            });
        }

        // an event of SGUCallback.OnMessage: code and message
        void SendEvent(int code, string message)
        {
            m_Messages.Enqueue(("OnMessage", JsonSerializer.Serialize(new Dictionary<string, object> { { "Code", code }, { "Message", message } }, s_Json)));
        }

        void Send(string method, int code, Dictionary<string, object> data)
        {
            m_Messages.Enqueue((method, Json(code, data)));
        }

        static string Json(int code, Dictionary<string, object> data)
        {
            return JsonSerializer.Serialize(new Dictionary<string, object> { { "Code", code }, { "Data", data } }, s_Json);
        }

        // UnitySendMessage: what the SDK sent reaches the callback object on the main thread at the next frame.
        void Deliver()
        {
            int count = m_Messages.Count;
            for (int i = 0; i < count; i++)
            {
                (string method, string json) = m_Messages.Dequeue();
                GameObject target = GameObject.Find(CallbackObject);
                if (target != null)
                {
                    target.SendMessage(method, json);
                }
            }
        }
    }
}
