/*
 * Holds the one process-wide link between game code and the platform SDK. initialize must run
 * before anything else: under a lock it chooses the Android, iOS or default SGUInterface from
 * Application.platform. It then finds or creates the persistent (sgutil_callback) GameObject with
 * its SGUCallback and wires the given entity into it. Every other static method forwards straight
 * to the chosen interface.
 */
using System;

namespace RENNOTIA
{
    public class SGU
    {
        /// <summary>
        /// The lock together with initialized makes setup happen once, even with concurrent
        /// callers; a later initialize call, even with a different entity, changes nothing.
        /// </summary>
        private static object _lock = new object();
        private static bool initialized = false;

        private static SGUInterface _interface;
        private static SGUCallback _callback;
        private static SGUCallbackEntity _callback_entity;

        public SGU()
        {
        }
        public static SGUCallbackEntity getCallbackEntity()
        {
            return _callback_entity;
        }
        public static void initialize(SGUCallbackEntity entity)
        {
            lock (_lock)
            {
                if (!initialized)
                {
                    // Any platform other than Android and iPhone, WebGL included, gets
                    // SGUInterfaceDefault.
                    if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                    {
                        _interface = new SGUInterfaceAndroid();
                    }
                    else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
                    {
                        _interface = new SGUInterfaceIOS();
                    }
                    else
                    {
                        _interface = new SGUInterfaceDefault();
                    }
                    
                    UnityEngine.Debug.LogWarning("Callback->InitCallback");
                    
                    // An existing object with this name is reused and its SGUCallback taken;
                    // otherwise one is created with the component and kept across scene loads.
                    UnityEngine.GameObject go = UnityEngine.GameObject.Find("(sgutil_callback)");
                    if (go == null)
                    {
                        go = new UnityEngine.GameObject("(sgutil_callback)");
                        _callback = go.AddComponent<SGUCallback>();
                        UnityEngine.GameObject.DontDestroyOnLoad(_callback);
                    }
                    else
                    {
                        _callback = go.GetComponent<SGUCallback>();
                    }
                    _callback_entity = entity;
                    _callback.initialize(entity);
                    initialized = true;
                }
            }
        }

		/// <summary>
		/// Any forwarding method called before initialize dereferences a null _interface and throws
		/// NullReferenceException.
		/// </summary>
		public static void Init(string startupParams, bool autoDeliverProduct)
		{
			_interface.Init(startupParams, autoDeliverProduct);
		}

		// the SDK delivers paid orders itself
		public static void Init(string startupParams)
		{
			_interface.Init(startupParams, true);
		}

		public static void Login()
		{
			_interface.Login();
		}

		public static void Recover(string recover_token)
		{
			_interface.Recover(recover_token);
		}

		public static void Logout()
		{
			_interface.Logout();
		}
		public static void Exit(bool silent)
		{
			_interface.Exit(silent);
		}
		public static void ShareScreen(string filepath, string title, string content, string kind)
		{
			_interface.ShareScreen(filepath, title, content, kind);
		}
		public static void GetPlayerDetails()
		{
			_interface.GetPlayerDetails();
		}

		public static void Buy(string product_id)
		{
			_interface.Buy(product_id);
		}

        public static string GetChannelName()
        {
            return _interface.GetChannelName();
        }

        /// <summary>
        /// The comparison ignores case: a channel name such as AppStore or SG is lowered to
        /// appstore or sg and returns true; any other name returns false.
        /// </summary>
        public static bool IsSGChannel()
        {
            string name = _interface.GetChannelName().ToLower();
            return name == "sg" || name == "appstore";
        }

        public static void GetOrderState(string order_id)
		{
			_interface.GetOrderState(order_id);
		}

        public static void GetProductList(string filter)
		{
			_interface.GetProductList(filter);
		}

        /// <summary>
        /// Same as GetProductList with an empty filter.
        /// </summary>
        public static void GetProductList()
		{
			_interface.GetProductList(string.Empty);
		}

        public static void GetTreasureList(string filter)
		{
			_interface.GetTreasureList(filter);
		}
		public static void Log(int action, string key, int value, string message)
		{
			_interface.Log(action, key, value, message);
		}
		
		public static void GetLogValue(string key, int default_value)
		{
			_interface.GetLogValue(key, default_value);
		}
	
        public static void StartGame()
        {
			_interface.StartGame();
        }

        public static void StopGame()
        {
			_interface.StopGame();
        }

        public static System.Collections.Generic.List<SGUExtMethod> GetExtMethodList()
		{
			return _interface.GetExtMethodList();
		}
		public static SGUExtMethodReturn RunExtMethod(string name, string cmd_line_args)
		{
			return _interface.RunExtMethod(name, cmd_line_args);
		}

        public static void NotifyFuncRequestResult(string func, string id, string result)
        {
            _interface.NotifyFuncRequestResult(func, id, result);
        }

        /// <summary>
        /// Called from SGUCallback.OnWeChatAuthResp with the parsed error code and auth code, which
        /// this passes on to the platform interface.
        /// </summary>
        public static void WXApiResp(int errCode, string code)
        {
            _interface.WXApiResp(errCode, code);
        }
    }
}
