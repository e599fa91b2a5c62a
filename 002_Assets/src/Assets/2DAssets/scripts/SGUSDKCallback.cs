using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;
using MiniJSON;
using RENNOTIA;


public class SGUSDKCallback : Singleton<SGUSDKCallback>, SGUCallbackEntity
{
	const string SCREENSHOT_FILENAME = "ScreenShot";
	const string MAIN_SCENE = "MiffysDay";
	const string CHECKORDERSTATE_FUN = "checkOrderState";
	const string GAME_KEY = "YOUR_GAME_KEY";
	
	public IEnumerator NextSecne()
	{
        yield return new WaitForSeconds(0.5f);

        if(SystemInfo.graphicsMemorySize < 480)
        {
            QualitySettings.SetQualityLevel(1,true);
        }

        yield return new WaitForSeconds(0.5f);

        var nextIndex = SceneManager.GetActiveScene().buildIndex + 1;
        SceneManager.LoadScene(nextIndex);
    }


    public void SGUInitialize()
    {
        if(mExecuted == false)
        {
            mExecuted = true;
            
            SGData.IsChinaVersion = true;
            SGData.GameKey = GAME_KEY;
            SGNetwork.Get.IsChinaVersion = SGData.IsChinaVersion;
            SGTimeData.InitSGSDKSetting();
            UISingleton<SGTimer>.Get.SetRestTimer();
			
			SGU.initialize(this);
			
			string args = "gameServerClass=com.sg.util.SGGameServerPeep&game=Miffy&localtion=beijing&widget=hidden";
			
			SGU.Init(args);
        }
    }

	public void SGGameRecord()
	{
		var form = new WWWForm();
		form.AddField("GameKey", GAME_KEY);
		form.AddField("OpenID", SGData.OpenID);
		
		Singleton<NetworkMgr>.Instance.Command("gamerecord", waitGameRecord, form);
	}

	public void DoScreenShot()
	{
		string screenshotPath = string.Empty;
		#if UNITY_EDITOR
		screenshotPath = SCREENSHOT_FILENAME;
		#else	
		screenshotPath = SCREENSHOT_FILENAME;
		#endif
        Debug.Log(screenshotPath);
		ScreenCapture.CaptureScreenshot(screenshotPath);
	}

    IEnumerator setImage()
    {
			string fileURL = Path.Combine(Application.persistentDataPath,SCREENSHOT_FILENAME);
			
	        Debug.LogFormat("Image path:{0}", fileURL);
			yield return new WaitForSeconds(0.5f);

			var data = File.ReadAllBytes(fileURL);
			Texture2D backgroundtex = new Texture2D(Screen.width, Screen.height);
			backgroundtex.LoadImage(data);

			var uooicon = Resources.Load<Texture2D>("SGIcon/Btn_Uoo");

			Texture2D qrcode = generateQR("http://docs.example/");
			Texture2D newtext = new Texture2D(backgroundtex.width, backgroundtex.height, TextureFormat.RGBA32, false);
			CombineTextures(newtext, backgroundtex, qrcode, new Vector2(0, newtext.height));

			Texture2D newtext2 = new Texture2D(backgroundtex.width, backgroundtex.height, TextureFormat.RGBA32, false);
			CombineTextures(newtext2, newtext, uooicon, new Vector2(newtext2.width-uooicon.width, newtext.height));

			File.WriteAllBytes(fileURL, newtext2.EncodeToJPG());

			yield return new WaitForSeconds(0.5f);
	    }
 
    private void CombineTextures(Texture2D newTexture, Texture2D Background, Texture2D Overlay, Vector2 offset)
    {
        newTexture.SetPixels(Background.GetPixels());
     
        for (int y = 0; y < Overlay.height; y++)
        {
            for (int x = 0; x < Overlay.width; x++)
            {
                Color original = Overlay.GetPixel(x,y) * Overlay.GetPixel(x,y).a;
                Color ontop = newTexture.GetPixel(x + (int)offset.x, y + (int)offset.y) * (1 - original.a);
                newTexture.SetPixel(x + (int)offset.x, y + (int)offset.y, original + ontop);
            }
        }
        newTexture.Apply();
    }
 
    private Color32[] Encode(string textForEncoding, int width, int height) 
    {
         BarcodeWriter writer = new BarcodeWriter 
        { 
            Format = BarcodeFormat.QR_CODE, 
            Options = new QrCodeEncodingOptions 
            { 
                Height = height, 
                Width = width 
            } 
        }; 
        return writer.Write(textForEncoding);
    }
 
    private Texture2D generateQR(string text)
    {
        var encoded = new Texture2D(256, 256);
        var color32 = Encode(text, encoded.width, encoded.height);
        encoded.SetPixels32(color32);
        encoded.Apply();
        return encoded;
    }
    
	public void Buy()
	{
        try{
            if(mProductList == null)
            {
                Debug.Log("mProductList == null");
                return;
            }

            if(mProductList.Count == 0)
            {
                Debug.Log("Buy, ProductList count == 0");
                return;
            }
            
            if(mProductList[0] == null)
            {
                Debug.Log("Buy, mProductList[0] == null");
                return;
            }

            var product = mProductList[0];
            if(product != null)
            {
                Debug.LogFormat("Buy, ProductID:{0}", product.ProductID);
                SGU.Buy(product.ProductID);
            }
        }catch(System.Exception ex){
            Debug.LogFormat("Buy, Exception:{0}", ex.Message);
        }
	}
	
    public void OnDebugInfo(string info) {}

	public void OnExtMethod(SGUResult resultCode, SGUExtMethodResult result)
    {
        Debug.LogFormat("OnExtMethod, result:{0}", resultCode);
        if(resultCode == SGUResult.RESULT_OK)
        {
            switch(result.Cookie)
            {
                case "Restore":
                    Singleton<IAPManager>.Instance.DoPurchaseSuccess();
                    break;
            }
        }
    }
    
	public void OnInit(SGUResult resultCode)
    {
        Debug.LogFormat("OnInit, result:{0}", resultCode);
		if(resultCode != SGUResult.RESULT_OK)
			return;
			
		SGData.IsInit = true;
		SGU.Login();
	}


    IEnumerator loginAgain()
    {
        yield return new WaitForSeconds(1.0f);
        SGU.Login();
    }

	public void OnLogin(SGUResult resultCode, SGUAccount account)
    {
        Debug.LogFormat("OnLogin, result:{0}, account is null:{1}", resultCode, account == null);
        if(resultCode == SGUResult.RESULT_FAIL || 
            resultCode == SGUResult.FAILED_TO_TELL_LOGOUT)
        {
            StartCoroutine(loginAgain());
            return;
        }
        else if(resultCode != SGUResult.RESULT_OK)
            return;
		SGData.IsLogin = true;
		SGU.GetProductList();


        SGGameRecord();


        StartCoroutine(NextSecne());
	}
	
	public void OnLogout(SGUResult resultCode)
    {
        Debug.LogFormat("OnLogout, result:{0}", resultCode);
		if(resultCode != SGUResult.RESULT_OK)
			return;
		SGData.IsLogin = false;
		SGU.Login();
    }

	public void OnOrderInfo(SGUResult resultCode, SGUOrder order){}

    private void checkOrderState()
    {        
        mGetOrderStateTries++;
        if(mGetOrderStateTries < 10)
        {
            Debug.LogFormat("checkOrderState, try count:{0}, order ID:{1}", mGetOrderStateTries, mOrderID);
            SGU.GetOrderState(mOrderID);
        }
        else
        {
            if(IsInvoking(CHECKORDERSTATE_FUN)) CancelInvoke(CHECKORDERSTATE_FUN);
            mGetOrderStateTries = -1;
            
            Debug.Log("show_msgbox_for_cannot_deliver_within_10_tries");
        }
    }
	
	public void OnOrderState(SGUResult resultCode, SGUOrderState order_state)
    {
        Debug.LogFormat("OnOrderState, resultCode:{0}, state:{1}, orderid:{2}", resultCode, order_state.State, order_state.OrderID);
        if(resultCode == SGUResult.RESULT_ITEM)
        {
            if(order_state.State == "accepted")
            {
                mOrderID = order_state.OrderID;
                if(!IsInvoking(CHECKORDERSTATE_FUN)) 
                    InvokeRepeating(CHECKORDERSTATE_FUN, 0.0f, 2.0f);
            }
            else if(order_state.State == "confirming")
            {
            }
            else if(order_state.State == "succeeded")
            {
                if(!IsInvoking(CHECKORDERSTATE_FUN)) 
                    InvokeRepeating(CHECKORDERSTATE_FUN, 0.0f, 2.0f);
            }
            else if(order_state.State == "failed")
            {
                mGetOrderStateTries = -1;
                Debug.Log("show_msgbox_for_payment_failure");
            }
            else if(order_state.State == "cheated")
            {
                mGetOrderStateTries = -1;
                Debug.Log("show_msgbox_for_not_fully_paid");
            }
            else if(order_state.State == "delivering")
            {
            }
            else if(order_state.State == "delivered")
            {
                if(IsInvoking(CHECKORDERSTATE_FUN)) 
                    CancelInvoke(CHECKORDERSTATE_FUN);
                mGetOrderStateTries = -1;
                Singleton<IAPManager>.Instance.DoPurchaseSuccess();
            }
        }
    }
    
	public void OnPay(SGUResult resultCode)
    {
        Debug.LogFormat("#### OnPay: resultCode={0} ####", resultCode);
        if(resultCode == SGUResult.RESULT_OK)
		{
            if(!IsInvoking(CHECKORDERSTATE_FUN))
                InvokeRepeating(CHECKORDERSTATE_FUN, 0.0f, 2.0f);
		}
        else if(resultCode == SGUResult.RESULT_CANCELLED)
            {
             }
      
		else if(resultCode == SGUResult.PAY_UPDATE_CONFIRM)
		{
		}
    }

	public void OnPlayerDetails(SGUResult resultCode, SGUPlayerDetails details){}
	
	public void OnProduct(SGUResult resultCode, SGUProduct product)
    {
        Debug.LogFormat("OnProduct, result:{0}, product.ID:{1}, product.ProductID:{2}", resultCode, product.ID, product.ProductID);
        if(resultCode == SGUResult.NO_MORE_DATA || 
            resultCode == SGUResult.RESULT_FAIL)
            return;
        
        try{
            if(product != null)
            {
                mProductList.Add(product);
            }
        }catch(System.Exception ex){
            Debug.LogFormat("OnProduct Exception:{0}", ex.Message);
        }
    }

	public void OnRemoteLog(SGUResult resultCode){}
	public void OnRemoteLogValue(SGUResult resultCode, string key, int value, string msg){}

	public void OnStartGame(SGUResult resultCode) {}
	public void OnState(SGUState state) {}
	public void OnStopGame(SGUResult resultCode) {}
	
	public void OnTreasureList(SGUResult resultCode, SGUTreasure treasure)
	{
	}
	
	
    #region private
    private void waitBuyMiffy(bool ok, WWW www)
	{        
        Debug.LogFormat("waitBuyMiffy, ok:{0}, text:{1}", ok, www.text);
	}
	
	private void waitGameRecord(bool ok, WWW www)
	{        
        Debug.LogFormat("waitGameRecord, ok:{0}, text:{1}", ok, www.text);
		if(ok && !string.IsNullOrEmpty(www.text)) 
		{
			var result = MiniJSON.Json.Deserialize(www.text);
			if(result != null)
			{
				var dic = result as Dictionary<string, object>;
				if(dic.ContainsKey("Unlock") && dic["Unlock"].ToString().ToLower() == "true")
				{
					Singleton<IAPManager>.Instance.SetFreemiumUnlocked();
				}
			}
		}
	}
    #endregion

    public void OnExitCancelled()
    {
    }

    public void OnShareScreen(SGUResult resultCode, string path)
    {
        Debug.LogFormat("OnShareScreen, result:{0}", resultCode);
        if(resultCode != SGUResult.RESULT_OK)
            return;
    }

    public void OnFuncRequest(SGUResult resultCode, string func, string id, String arg)
    {
    }
    #region Data Members
    bool mExecuted = false;
    List<SGUProduct> mProductList = new List<SGUProduct>();
    int mGetOrderStateTries = -1;
    string mOrderID = string.Empty;
    #endregion
}
