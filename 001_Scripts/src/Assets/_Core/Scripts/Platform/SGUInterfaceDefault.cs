/*
 * Implements SGUInterface without any native SDK. Each call that reports back invokes the matching
 * handler on SGU.getCallbackEntity() synchronously, before the method returns, and is skipped when
 * no entity is registered. Init, Login, Logout, Log, GetLogValue, StartGame and StopGame report
 * RESULT_OK, while Recover, ShareScreen, GetPlayerDetails, Buy and GetOrderState report
 * RESULT_FAIL. Exit quits the application, and the ext-method calls return an empty list or a
 * failed result.
 */
namespace RENNOTIA
{
    public class SGUInterfaceDefault : SGUInterface
    {

        public SGUInterfaceDefault()
        {
           
        }


        public override string GetChannelName()
        {
            return "?";
        }

        public override void Init(string startupParams, bool autoDeliverProduct)
        {
            // Because the handler runs inside Init, it sees the result before Init returns, so any
            // state it needs must be ready before the call.
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnInit(SGUResult.RESULT_OK);
            }
        }

        public override void Login()
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // Login succeeds with null as the second argument, so handlers must accept null
                // data.
                callbackEntity.OnLogin(SGUResult.RESULT_OK, null);
            }
        }

        public override void Recover(string recover_token)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // Recover reports through OnLogin with RESULT_FAIL and null, so a login handler
                // also receives failed recoveries.
                callbackEntity.OnLogin(SGUResult.RESULT_FAIL, null);
            }
        }

        public override void Logout()
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnLogout(SGUResult.RESULT_OK);
            }
        }

        public override void ShareScreen(string filepath, string title, string content, string kind)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // The file path is passed back unchanged with the failure.
                callbackEntity.OnShareScreen(SGUResult.RESULT_FAIL, filepath);
            }
        }

        public override void GetPlayerDetails()
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnPlayerDetails(SGUResult.RESULT_FAIL, null);
            }
        }

        public override void Exit(bool silent)
        {
            // Application.Quit is ignored in the Unity Editor; silent is not used.
            UnityEngine.Application.Quit();
        }

        public override void Buy(string product_id)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnPay(SGUResult.RESULT_FAIL);
            }
        }

        public override void GetOrderState(string order_id)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // The order is reported as "failed" under the requested id, so the handler can
                // match the result to its request.
                SGUOrderState orderState = new SGUOrderState();
                orderState.OrderID = order_id;
                orderState.State = "failed";
                callbackEntity.OnOrderState(SGUResult.RESULT_FAIL, orderState);
            }
        }

        public override void GetProductList(string filter)
        {
            // no store here: an empty list, which calls OnProduct for no product
        }

        public override void GetTreasureList(string filter)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // Reports RESULT_ITEM_END with no item.
                callbackEntity.OnTreasureList(SGUResult.RESULT_ITEM_END, null);
            }
        }

        public override void Log(int action, string key, int value, string message)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnRemoteLog(SGUResult.RESULT_OK);
            }
        }

        public override void GetLogValue(string key, int default_value)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                // Echoes default_value back with RESULT_OK, so callers read their own fallback as
                // the stored value.
                callbackEntity.OnRemoteLogValue(SGUResult.RESULT_OK, key, default_value, string.Empty);
            }
        }

        public override void StartGame()
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnStartGame(SGUResult.RESULT_OK);
            }
        }

        public override void StopGame()
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
                callbackEntity.OnStopGame(SGUResult.RESULT_OK);
            }
        }

        public override System.Collections.Generic.List<SGUExtMethod> GetExtMethodList()
        {
            // Advertises no ext methods.
            return new System.Collections.Generic.List<SGUExtMethod>();
        }

        /// <summary>
        /// Unlike SGUInterfaceAndroid.RunExtMethod, the cookie is the name itself with no random
        /// suffix, and resultCode is always RESULT_FAIL.
        /// </summary>
        public override SGUExtMethodReturn RunExtMethod(string name, string cmd_line_args)
        {
            SGUExtMethodReturn methodReturn = new SGUExtMethodReturn();
            methodReturn.resultCode = SGUResult.RESULT_FAIL;
            methodReturn.Cookie = name;
            return methodReturn;
        }

        public override void NotifyFuncRequestResult(string func, string id, string result)
        {
        }

        public override void WXApiResp(int errCode, string code)
        {
          
        }
    }
}
