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
                callbackEntity.OnLogin(SGUResult.RESULT_OK, null);
            }
        }

        public override void Recover(string recover_token)
        {
            SGUCallbackEntity callbackEntity = SGU.getCallbackEntity();
            if (callbackEntity != null)
            {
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

        public override void WXApiResp(int errCode, string code)
        {
          
        }
    }
}
