/*
 * Turns callback text from the platform SDK into typed objects and passes them to an
 * SGUCallbackEntity. OnMessage parses one event-style message with JsonUtility and switches on its
 * numeric event code. It also writes login and child fields into the shared static SGData before
 * calling the matching entity method. Most other On* handlers run their text through
 * parseCallbackJSON and copy known Data keys into the plain data classes declared here, forwarding
 * the result code even when no item was built. SGUInterface lists the outgoing calls that SGU
 * forwards to the chosen platform implementation.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

namespace RENNOTIA
{
    /// <summary>
    /// Filled by two login paths: OnMessage sets OpenID, SG_SessionID, RecoverToken and Version,
    /// while OnLogin copies whichever Data keys are present; a field with no source stays null.
    /// </summary>
    public class SGUAccount
    {
        // platform sdk version
        public string Version;

        // channel name: "sg", "apple", "wechat", ...
        public string ChannelName;

        // account username
        public string Username;

        // the token can be used for reconnecting server 
        public string RecoverToken;

        // account openid
        public string OpenID;

        // phone
        public string Phone;

        // 渠道游戏开发者key字符串
        public string SG_GameKey;

        // 渠道玩家登录后得到的session字符串
        public string SG_SessionID;
    };

    /// <summary>
    /// One entry of SGUPlayerDetails.Children, built by OnPlayerDetails from each element of the
    /// Children list; a missing key leaves that field null.
    /// </summary>
    public class SGUChild
    {
        public string Name;
        public string Sex;
        public string Face;
        public string Birthday;
    };

    /// <summary>
    /// Built only by OnPlayerDetails, and only for RESULT_ITEM callbacks; each field is set only if
    /// its key is in Data, so absent strings stay null and absent numbers stay 0.
    /// </summary>
    public class SGUPlayerDetails
    {
        public int Code;
        public string Message;

        // account openid
        public string OpenID;
        public string Account;

        // social account ids
        public string FBID;
        public string WeChatID;

        public string SessionID;

        public string Token;

        // 账号服务商
        public string Provider;

        // social account: MSDK AppID/UID, QQ/WeChat OpenID, AppleGame CenterID, ...
        public string SocialID;

        public string Language;
        public string Channel;
        public string Area;

        // 手机号码，若没有则为""
        public string Phone; 

        // 邮箱，若没有则为""
        public string EMail;

        // 账户创建日期时间
        public DateTime CreateTime;

       // 账户最近登录日期时间
        public DateTime LoginTime;

        /// <summary>
        /// Parsed with int.Parse; in OnMessage the same index picks the child whose Name becomes
        /// SGData.KidName.
        /// </summary>
        public int KidIndex;

        public string KidFace;

        public List<SGUChild> Children;
    };

    /// <summary>
    /// Wrapper that OnMessage deserializes from response.Message for EVENT_PRODUCT_LIST; its
    /// products are then replayed one per entity call.
    /// </summary>
    public class SGUProductList
    {
        public SGUProduct[] products;
    }

    /// <summary>
    /// OnProduct fills it from per-item Data keys, parsing RoleLevel and AppID with int.Parse and
    /// Price and Coins with float.Parse; OnMessage gets instances from the bulk product list JSON
    /// instead.
    /// </summary>
    public class SGUProduct
    {
        // 商品编号
        public string ID;

        // 商品编号
        public string ProductID;

        // 商品名称
        public string ProductName;

        // 商品名称
        public string Name;

        // 商品展示名称
        public string ProductDesc;

        // 角色ID
        public string RoleID;

        // 角色名称
        public string RoleName;

        // 角色等级
        public int RoleLevel;

        // 服务器
        public string ServerID;

        // 服务器名称
        public string ServerName;

        // 购买价格，单位：元
        public float Price;

        public float Coins;

        // 游戏编码
        public int AppID;

        public string AppName;

        // 渠道商品编号
        public string ChannelProductID;

        // 渠道商品名称
        public string ChannelProductName;

        // 渠道商品JSON数据，用于直接购买
        public string ChannelProductJSON;
    }

    public class SGUOrder
    {
        // 订单号
        public string OrderID;
        // 商品号
        public string ProductID;
        // 数量
        public int Num;
        // 订单状态
        public string State;
    }

    /// <summary>
    /// Built by OnOrderState only for RESULT_ITEM callbacks; other codes reach the entity with a
    /// null order state.
    /// </summary>
    public class SGUOrderState
    {
        // 订单号
        public string OrderID;
        // 商品号
        public string ProductID;
        // 订单状态
        public string State;
        // 订单消息
        public string Message;
    }

    /// <summary>
    /// Read by JsonUtility in OnMessage for EVENT_TREASURE_LIST, which matches JSON keys to field
    /// names, so the array field must stay named treasures.
    /// </summary>
    public class SGUTreasureList
    {
        public SGUTreasure[] treasures;
    }

    /// <summary>
    /// JsonUtility only fills array elements of a class marked Serializable, so this attribute lets
    /// the treasures array in SGUTreasureList be populated.
    /// </summary>
    [Serializable]
    public class SGUTreasure
    {
        // 秘宝名称
        public string Name;
        // 秘宝值
        public int Value;
    }

    /// <summary>
    /// Element type of the list returned by SGUInterface.GetExtMethodList.
    /// </summary>
    public class SGUExtMethod
    {
        public string Name;
        public string ProtoType;
        public int Prop;
    }

    /// <summary>
    /// Returned directly by SGUInterface.RunExtMethod, unlike SGUExtMethodResult, which arrives
    /// through SGUCallback.
    /// </summary>
    public class SGUExtMethodReturn
    {
        public SGUResult resultCode;
        public string Cookie;
        public string Type;
        public string Text;
    }

    /// <summary>
    /// Passed to entity.OnExtMethod. Cookie tags where it came from, such as changeChildData or
    /// Restore from OnMessage; in OnMessage's default case, Code holds the raw event code and
    /// Message the full message text.
    /// </summary>
    public class SGUExtMethodResult
    {
        public string Cookie;
        public int Code;
        public string Message;
    }

    /// <summary>
    /// Built by OnState; each field stays 0 unless its key is present in Data.
    /// </summary>
    public class SGUState
    {
        public int Type;
        public int OrgState;
        public int NewState;
        public int Op;
        public int Reason;
    }

    /// <summary>
    /// SGU.initialize puts this component on a GameObject named (sgutil_callback), kept across
    /// scene loads, and then calls initialize. Every handler dereferences entity, so that call has
    /// to happen before any message is handled.
    /// </summary>
    public class SGUCallback : MonoBehaviour
    {
        /// <summary>
        /// Event codes compared with the Code of the SGResponse in OnMessage; any code not listed
        /// here falls to the default case.
        /// </summary>
        private const int EVENT_INITIALIZED = 101;
        private const int EVENT_LOGINED = 201;
        private const int EVENT_SWITCH_COMPLETED = 301;
        private const int EVENT_REMOTE_AUTH_COMPLETED = 701;
        private const int EVENT_PARTICIPATE_COMPLETED = 801;
        private const int EVENT_SHARE_OPEN = 1001;
        private const int EVENT_PAY_COMPLETED = 1136;
        private const int EVENT_RESTORE_COMPLETED = 1141;
        private const int EVENT_CHILD_CHANGED = 1501;
        private const int EVENT_LOGOUTED = 1601;
        private const int EVENT_USER_CENTER = 2401;
        private const int EVENT_PRODUCT_LIST = 2501;
        private const int EVENT_TREASURE_LIST = 2601;

        /// <summary>
        /// Result of parseCallbackJSON: Code is cast from the integer Code key, and Data is null
        /// when the Data key is missing, null or not a JSON object.
        /// </summary>
        class SGUCallbackJSON
        {
            public SGUResult Code;
            public Dictionary<string, System.Object> Data;
        };

        private SGUCallbackEntity entity;

        /// <summary>
        /// Stores the receiver for every callback below; SGU.initialize calls this right after
        /// finding or adding the component.
        /// </summary>
        public void initialize(SGUCallbackEntity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Returns null when the text has no Code key or parses to nothing, and every caller then
        /// drops the message without telling the entity. A negative Code is treated as missing,
        /// because -1 is the not-found marker. Example: text with Code 3 and a Data object gives
        /// Code (SGUResult)3 plus that Data dictionary.
        /// </summary>
        private SGUCallbackJSON parseCallbackJSON(string text)
        {
            int length = -1;
            Dictionary<string, System.Object> dataObject = null;

            // SGU 回调返回信息，Code是回调代码，Data是回调数据
            System.Object results = MiniJSON.Json.Deserialize(text);
            if (results != null)
            {
                // 如果有Code字段，则记录返回Code值
                Dictionary<string, System.Object> dict = results as Dictionary<string, System.Object>;

                if (dict.ContainsKey("Code"))
                {
                    // The value is turned to text and parsed again, so both a JSON number and a
                    // numeric string are accepted; text that isn't an integer makes int.Parse
                    // throw out of this method.
                    length = int.Parse(dict["Code"].ToString());
                }
                // 如果有Data字段，则记录返回Data值
                if (dict.ContainsKey("Data"))
                {
                    System.Object dataValue = dict["Data"];
                    if (dataValue != null)
                    {
                        // The as cast yields null for a non-object value such as an array or a
                        // string, which leaves Data null.
                        dataObject = dataValue as Dictionary<string, System.Object>;
                    }
                }
            }
            // 返回码不能为空
            if (length < 0)
            {
                return null;
            }

            SGUCallbackJSON result = new SGUCallbackJSON();
            result.Code = (SGUResult)length;
            result.Data = dataObject;
            return result;
        }

        /// <summary>
        /// Entry point for event-style messages: the whole text is logged, parsed into SGResponse
        /// and dispatched on its Code. Any exception from parsing, from SGData updates or from
        /// entity callbacks is caught by the outer try and only logged, so one bad message does not
        /// stop later ones.
        /// </summary>
        public void OnMessage(string message)
        {
            try
            {
                Debug.Log(message);

                // JsonUtility fills only the fields SGResponse declares; text that is not valid
                // JSON throws and ends in the outer catch.
                SGResponse response = JsonUtility.FromJson<SGResponse>(message);

                if (response != null)
                {
                    int code = response.Code;

                    switch (code)
                    {
                        case EVENT_INITIALIZED:

                            entity.OnInit(SGUResult.RESULT_OK);
                            
                            break;

                        // These four events share one path: they copy identity and child fields
                        // into SGData and report a successful login with a minimal account. If
                        // Data is null, nothing is stored and the entity is not called.
                        case EVENT_LOGINED:
                        case EVENT_SWITCH_COMPLETED:
                        case EVENT_REMOTE_AUTH_COMPLETED:
                        case EVENT_SHARE_OPEN:

                            if (response.Data != null)
                            {
                                SGData.OpenID = response.Data.OpenID;
                                SGData.SessionID = response.Data.SessionID;
                                SGData.Token = response.Data.Token;
                                SGData.KidIndex = response.Data.KidIndex;
                                SGData.KidFace = response.Data.KidFace;
                                // KidName is refreshed only when Children is present and KidIndex
                                // is below its count; otherwise it keeps its earlier value.
                                if (response.Data.Children != null && response.Data.KidIndex < response.Data.Children.Count)
                                {
                                    SGData.KidName = response.Data.Children[response.Data.KidIndex].Name;
                                }

                                SGUAccount account = new SGUAccount();
                                account.OpenID = response.Data.OpenID;
                                account.SG_SessionID = response.Data.SessionID;
                                account.RecoverToken = response.Data.Token;
                                // Version comes from SGData, not from the message.
                                account.Version = SGData.Version;

                                entity.OnLogin(SGUResult.RESULT_OK, account);
                            }

                            break;

                        // A child change updates only the kid fields in SGData. It is reported as
                        // an ext-method result tagged changeChildData, with Code and Message left
                        // at 0 and null.
                        case EVENT_PARTICIPATE_COMPLETED:
                        case EVENT_CHILD_CHANGED:

                            if (response.Data != null)
                            {
                                SGData.KidFace = response.Data.KidFace;
                                SGData.KidIndex = response.Data.KidIndex;
                                if (response.Data.Children != null && response.Data.KidIndex < response.Data.Children.Count)
                                {
                                    SGData.KidName = response.Data.Children[response.Data.KidIndex].Name;
                                }

                                SGUExtMethodResult result = new SGUExtMethodResult();
                                result.Cookie = "changeChildData";
                                entity.OnExtMethod(SGUResult.RESULT_OK, result);
                            }

                            break;

                        case EVENT_PAY_COMPLETED:

                            // Always reports RESULT_OK; the JSON route through OnPay below passes
                            // the SDK's own code instead.
                            this.entity.OnPay(SGUResult.RESULT_OK);

                            break;

                        case EVENT_RESTORE_COMPLETED:

                            // Reported through OnExtMethod tagged Restore; nothing from the
                            // message is passed on.
                            SGUExtMethodResult resultRestore = new SGUExtMethodResult();
                            resultRestore.Cookie = "Restore";
                            entity.OnExtMethod(SGUResult.RESULT_OK, resultRestore);

                            break;

                        case EVENT_LOGOUTED:

                            // Logout clears OpenID, SessionID and KidFace and resets KidIndex to
                            // 0; Token and KidName in SGData are not touched here.
                            SGData.OpenID = string.Empty;
                            SGData.SessionID = string.Empty;
                            SGData.KidFace = string.Empty;
                            SGData.KidIndex = 0;
                            entity.OnLogout(SGUResult.RESULT_OK);

                            break;

                        case EVENT_USER_CENTER:

                            // Opening the user center goes through the parental lock with the
                            // user-center kind, and the entity is not called.
                            SGUIBase<UIParentalLock>.Get.Unlock(EParentalLockKind.ePLK_UserCenter, null);

                            break;

						// All products arrive together in response.Message and are replayed one
						// per call. Every item except the last is sent with RESULT_OK and the last
						// with RESULT_ITEM_END: 3 products give OK, OK, ITEM_END, and a single
						// product gives only ITEM_END. An empty or missing array sends nothing,
						// and a parse error is caught and logged here.
						case EVENT_PRODUCT_LIST:

							try {
								Debug.Log ("GetProductList");
								Debug.Log (response.Message);
								SGUProductList productList = JsonConvertWrapper.DeserializeObject<SGUProductList>(response.Message);
								if (productList.products != null && productList.products.Length > 0) {
									int len = productList.products.Length;
									Debug.Log (len.ToString());
									for (int i = 0; i < productList.products.Length; i++) {
										if (i < productList.products.Length - 1) {
											entity.OnProduct (SGUResult.RESULT_OK, productList.products [i]);
										} else {
											entity.OnProduct (SGUResult.RESULT_ITEM_END, productList.products [i]);
										}
									}
								}
							} catch (Exception) {
								Debug.Log ("Parse product list error");
							}

							break;

                        // Each treasure is sent with RESULT_OK, and unlike the product list no end
                        // code follows. This list is parsed with JsonUtility, while the product
                        // list uses JsonConvertWrapper.
                        case EVENT_TREASURE_LIST:

                            try
                            {
                                Debug.Log("GetTreasureList");
                                Debug.Log(response.Message);
                                SGUTreasureList treasureList = JsonUtility.FromJson<SGUTreasureList>(response.Message);
                                if (treasureList.treasures != null && treasureList.treasures.Length > 0)
                                {
                                    for (int i = 0; i < treasureList.treasures.Length; i++)
                                    {
                                        entity.OnTreasureList(SGUResult.RESULT_OK, treasureList.treasures[i]);
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                Debug.Log("Parse treasere list error");
                            }

                            break;

                        // Unknown codes first go to the user center UI when it is visible. They
                        // then reach the entity as an ext-method result whose Code is the event
                        // code and whose Message is the full raw text, not response.Message.
                        default:

                            if (SGUIBase<UIUserCenter>.Visible)
                            {
                                SGUIBase<UIUserCenter>.Get.onSDKCallback(code, response.Message, message);
                            }

                            SGUExtMethodResult resultDefault = new SGUExtMethodResult();
                            resultDefault.Code = code;
                            resultDefault.Message = message;

							entity.OnExtMethod(SGUResult.RESULT_OK, resultDefault);

							break;
					}
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log(e.ToString());
			}
		}

		/// <summary>
		/// Reads plain comma-separated text, not JSON. Example: 0,abc gives WXApiResp(0, abc), and
		/// -2 alone gives WXApiResp(-2) with an empty code. Parts after the second are ignored, and
		/// a non-numeric first part makes Convert.ToInt32 throw.
		/// </summary>
		public void OnWeChatAuthResp(string resp)
		{
			string[] s = resp.Split(',');
			if(s.Length == 0) {
				return;
			}

			if(s.Length == 1) {
				int errCode = Convert.ToInt32(s[0]);
				SGU.WXApiResp(errCode, string.Empty);
			} else {
				int errCode = Convert.ToInt32(s[0]);
				string code = s[1];
				SGU.WXApiResp(errCode, code);
			}
		}

		/// <summary>
		/// Only RESULT_ITEM messages reach entity.OnState; any other code, or text with no Code, is
		/// dropped.
		/// </summary>
		public void OnState(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null && callbackJson.Code == SGUResult.RESULT_ITEM)
			{
				SGUState state = new SGUState();

				if (callbackJson.Data.ContainsKey("Type"))
				{
					state.Type = int.Parse(callbackJson.Data["Type"].ToString());
				}

				if (callbackJson.Data.ContainsKey("OrgState"))
				{
					state.OrgState = int.Parse(callbackJson.Data["OrgState"].ToString());
				}

				if (callbackJson.Data.ContainsKey("NewState"))
				{
					state.NewState = int.Parse(callbackJson.Data["NewState"].ToString());
				}

				if (callbackJson.Data.ContainsKey("Op"))
				{
					state.Op = int.Parse(callbackJson.Data["Op"].ToString());
				}

				if (callbackJson.Data.ContainsKey("Reason"))
				{
					state.Reason = int.Parse(callbackJson.Data["Reason"].ToString());
				}

				this.entity.OnState(state);
			}
		}

		/// <summary>
		/// Passes the parsed code straight through and ignores Data; EVENT_INITIALIZED in OnMessage
		/// is a second route to entity.OnInit, always with RESULT_OK.
		/// </summary>
		public void OnInit(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnInit(callbackJson.Code);
			}
		}

        /// <summary>
        /// Builds an account only when Code is RESULT_OK; any other code reaches the entity with a
        /// null account. RecoverToken and OpenID are also written to SGData.Token and
        /// SGData.OpenID.
        /// </summary>
        public void OnLogin(string jsonText)
        {
            SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
            if (callbackJson != null)
            {
                SGUAccount account = null;
                if (callbackJson.Code == SGUResult.RESULT_OK)
                {
                    account = new SGUAccount();

                    if (callbackJson.Data.ContainsKey("Version"))
                    {
                        account.Version = callbackJson.Data["Version"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("ChannelName"))
                    {
                        account.ChannelName = callbackJson.Data["ChannelName"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Username"))
                    {
                        account.Username = callbackJson.Data["Username"].ToString();
                    }

                    if (callbackJson.Data.ContainsKey("RecoverToken"))
                    {
                        account.RecoverToken = callbackJson.Data["RecoverToken"].ToString();
                        SGData.Token = account.RecoverToken;
                    }
                    if (callbackJson.Data.ContainsKey("Phone"))
                    {
                        account.Phone = callbackJson.Data["Phone"].ToString();
                    }

                    if (callbackJson.Data.ContainsKey("OpenID"))
                    {
                        account.OpenID = callbackJson.Data["OpenID"].ToString();

                        SGData.OpenID = account.OpenID;
                    }
                    // The SG session ID is cut out of ChannelLoginExtention only when a game key
                    // is present. With a key but no usable session text, SG_SessionID is empty;
                    // without a key it stays null.
                    if (callbackJson.Data.ContainsKey("ChannelParam_SG_GameKey"))
                    {
                        account.SG_GameKey = callbackJson.Data["ChannelParam_SG_GameKey"].ToString();

                        account.SG_SessionID = string.Empty;

                        if (callbackJson.Data.ContainsKey("ChannelLoginExtention"))
                        {
                            // format: ,session=<session id>,uid=<uid>

                            string ChannelLoginExtentison = callbackJson.Data["ChannelLoginExtention"].ToString();

                            // Example: for ,session=abc123,uid=42 the search finds index 0, and
                            // adding 9 (the length of ,session=) gives 9. The text ,uid= is found
                            // at 15, so Substring(9, 6) yields abc123. If ,uid= is missing or
                            // comes before the session text, SG_SessionID stays empty and
                            // SGData.SessionID is not changed.
                            int sessionIdx = ChannelLoginExtentison.IndexOf(",session=");
                            if (sessionIdx >= 0)
                            {
                                sessionIdx += 9;

                                int uidIdx = ChannelLoginExtentison.IndexOf(",uid=");
                                if (uidIdx >= sessionIdx)
                                {
                                    account.SG_SessionID = ChannelLoginExtentison.Substring(sessionIdx, uidIdx - sessionIdx);

                                    SGData.SessionID = account.SG_SessionID;
                                }
                            }
                        }
                    }
                }

                this.entity.OnLogin(callbackJson.Code, account);
            }
        }

        public void OnLogout(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnLogout(callbackJson.Code);
			}
		}

		/// <summary>
		/// Details are built only for RESULT_ITEM; other codes reach the entity with null details.
		/// Children starts as an empty list, so details without a Children key still carry a
		/// non-null, empty list.
		/// </summary>
		public void OnPlayerDetails(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				SGUPlayerDetails playerDetails = null;
				if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					playerDetails = new SGUPlayerDetails();
					playerDetails.Children = new List<SGUChild>();

					if (callbackJson.Data.ContainsKey("Code"))
					{
						playerDetails.Code = int.Parse(callbackJson.Data["Code"].ToString());
					}
					if (callbackJson.Data.ContainsKey("Message"))
					{
						playerDetails.Message = callbackJson.Data["Message"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Account"))
					{
						playerDetails.Account = callbackJson.Data["Account"].ToString();
					}
					if (callbackJson.Data.ContainsKey("OpenID"))
					{
						playerDetails.OpenID = callbackJson.Data["OpenID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("FBID"))
					{
						playerDetails.FBID = callbackJson.Data["FBID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("WeChatID"))
					{
						playerDetails.WeChatID = callbackJson.Data["WeChatID"].ToString();
					}
                    if (callbackJson.Data.ContainsKey("SessionID"))
                    {
                        playerDetails.SessionID = callbackJson.Data["SessionID"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Token"))
                    {
                        playerDetails.Token = callbackJson.Data["Token"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Provider"))
                    {
                        playerDetails.Provider = callbackJson.Data["Provider"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("SocialID"))
                    {
                        playerDetails.SocialID = callbackJson.Data["SocialID"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Language"))
                    {
                        playerDetails.Language = callbackJson.Data["Language"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Channel"))
                    {
                        playerDetails.Channel = callbackJson.Data["Channel"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Area"))
                    {
                        playerDetails.Area = callbackJson.Data["Area"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Phone"))
                    {
                        playerDetails.Phone = callbackJson.Data["Phone"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("EMail"))
                    {
                        playerDetails.EMail = callbackJson.Data["EMail"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("KidIndex"))
                    {
                        playerDetails.KidIndex = int.Parse(callbackJson.Data["KidIndex"].ToString());
                    }
                    if (callbackJson.Data.ContainsKey("KidFace"))
                    {
                        playerDetails.KidFace = callbackJson.Data["KidFace"].ToString();
                    }
                    if (callbackJson.Data.ContainsKey("Children"))
                    {
                        // MiniJSON returns JSON arrays as List<object> and objects as
                        // Dictionary<string, object>, which is why the list and each child are
                        // cast this way.
                        List<System.Object> list = callbackJson.Data["Children"] as List<System.Object>;
                        foreach (System.Object item in list)
                        {
                            SGUChild child = new SGUChild();

                            Dictionary<string, System.Object> itemDict = item as Dictionary<string, System.Object>;

                            if (itemDict.ContainsKey("Name"))
                            {
                                child.Name = itemDict["Name"].ToString();
                            }
                            if (itemDict.ContainsKey("Sex"))
                            {
                                child.Sex = itemDict["Sex"].ToString();
                            }
                            if (itemDict.ContainsKey("Face"))
                            {
                                child.Face = itemDict["Face"].ToString();
                            }
                            if (itemDict.ContainsKey("Birthday"))
                            {
                                child.Birthday = itemDict["Birthday"].ToString();
                            }

                            playerDetails.Children.Add(child);
                        }
                    }
				}

				this.entity.OnPlayerDetails(callbackJson.Code, playerDetails);
			}
		}

		/// <summary>
		/// Passes the parsed code only.
		/// </summary>
		public void OnPay(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnPay(callbackJson.Code);
			}
		}

        /// <summary>
        /// Only RESULT_ITEM messages that carry a Message key reach entity.OnDebugInfo; all others
        /// are dropped.
        /// </summary>
        public void OnDebugInfo(string jsonText)
        {
            SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
            if (callbackJson != null && callbackJson.Code == SGUResult.RESULT_ITEM)
            {
                if (callbackJson.Data.ContainsKey("Message"))
                {
                    entity.OnDebugInfo(callbackJson.Data["Message"].ToString());
                }
            }
        }

		/// <summary>
		/// Per-item product callback. RESULT_ITEM_BEGIN is swallowed and never reaches the entity.
		/// RESULT_ITEM carries one filled product, and any other code is forwarded with a null
		/// product.
		/// </summary>
		public void OnProduct(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				SGUProduct product = null;
				if (callbackJson.Code == SGUResult.RESULT_ITEM_BEGIN)
				{
					return;
				}
				else if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					product = new SGUProduct();

					if (callbackJson.Data.ContainsKey("ProductID"))
					{
						product.ProductID = callbackJson.Data["ProductID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("ProductName"))
					{
						product.ProductName = callbackJson.Data["ProductName"].ToString();
					}
					if (callbackJson.Data.ContainsKey("ProductDesc"))
					{
						product.ProductDesc = callbackJson.Data["ProductDesc"].ToString();
					}
					if (callbackJson.Data.ContainsKey("RoleID"))
					{
						product.RoleID = callbackJson.Data["RoleID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("RoleName"))
					{
						product.RoleName = callbackJson.Data["RoleName"].ToString();
					}
					if (callbackJson.Data.ContainsKey("RoleLevel"))
					{
						product.RoleLevel = int.Parse(callbackJson.Data["RoleLevel"].ToString());
					}
					if (callbackJson.Data.ContainsKey("ServerID"))
					{
						product.ServerID = callbackJson.Data["ServerID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("ServerName"))
					{
						product.ServerName = callbackJson.Data["ServerName"].ToString();
					}
					if (callbackJson.Data.ContainsKey("AppID"))
					{
						product.AppID = int.Parse(callbackJson.Data["AppID"].ToString());
					}
					if (callbackJson.Data.ContainsKey("AppName"))
					{
						product.AppName = callbackJson.Data["AppName"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Price"))
					{
						product.Price = float.Parse(callbackJson.Data["Price"].ToString());
					}
					if (callbackJson.Data.ContainsKey("Coins"))
					{
						product.Coins = float.Parse(callbackJson.Data["Coins"].ToString());
					}
					if (callbackJson.Data.ContainsKey("ChannelProductID"))
					{
						product.ChannelProductID = callbackJson.Data["ChannelProductID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("ChannelProductName"))
					{
						product.ChannelProductName = callbackJson.Data["ChannelProductName"].ToString();
					}
					if (callbackJson.Data.ContainsKey("ChannelProductJSON"))
					{
						product.ChannelProductJSON = callbackJson.Data["ChannelProductJSON"].ToString();
					}
				}

				this.entity.OnProduct(callbackJson.Code, product);
			}
		}

		/// <summary>
		/// Fills the order state only for RESULT_ITEM; every parsed message reaches the entity,
		/// with null for other codes.
		/// </summary>
		public void OnOrderState(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				SGUOrderState orderState = null;
				if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					orderState = new SGUOrderState();

					if (callbackJson.Data.ContainsKey("ProductID"))
					{
						orderState.ProductID = callbackJson.Data["ProductID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("State"))
					{
						orderState.State = callbackJson.Data["State"].ToString();
					}
					if (callbackJson.Data.ContainsKey("OrderID"))
					{
						orderState.OrderID = callbackJson.Data["OrderID"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Message"))
					{
						orderState.Message = callbackJson.Data["Message"].ToString();
					}
				}

				this.entity.OnOrderState(callbackJson.Code, orderState);
			}
		}

        /// <summary>
        /// Same pattern as OnProduct: the begin code is dropped, the item code fills Name and
        /// Value, and any other code forwards a null treasure.
        /// </summary>
        public void OnTreasureList(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				SGUTreasure treasure = null;
				if (callbackJson.Code == SGUResult.RESULT_ITEM_BEGIN)
				{
					return;
				}
				else if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					treasure = new SGUTreasure();

					if (callbackJson.Data.ContainsKey("Name"))
					{
						treasure.Name = callbackJson.Data["Name"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Value"))
					{
						treasure.Value = int.Parse(callbackJson.Data["Value"].ToString());
					}
				}

				this.entity.OnTreasureList(callbackJson.Code, treasure);
			}
		}

		/// <summary>
		/// Passes the parsed code only; Data is ignored.
		/// </summary>
		public void OnRemoteLog(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnRemoteLog(callbackJson.Code);
			}
		}

		/// <summary>
		/// The entity is called for every parsed message; for codes other than RESULT_ITEM it gets
		/// key null, value 0 and an empty message.
		/// </summary>
		public void OnRemoteLogValue(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				string key = null;
				int value = 0;
				string message = string.Empty;

				if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					if (callbackJson.Data.ContainsKey("Key"))
					{
						key = callbackJson.Data["Key"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Value"))
					{
						value = int.Parse(callbackJson.Data["Value"].ToString());
					}
					if (callbackJson.Data.ContainsKey("Msg"))
					{
						message = callbackJson.Data["Msg"].ToString();
					}
				}

				this.entity.OnRemoteLogValue(callbackJson.Code, key, value, message);
			}
		}

		/// <summary>
		/// Like OnStopGame below, this forwards only the parsed code.
		/// </summary>
		public void OnStartGame(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnStartGame(callbackJson.Code);
			}
		}

		public void OnStopGame(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				this.entity.OnStopGame(callbackJson.Code);
			}
		}

		/// <summary>
		/// Always hands over a non-null result, but Cookie, Code and Message are filled only for
		/// RESULT_ITEM; for other codes they are null, 0 and null.
		/// </summary>
		public void OnExtMethod(string jsonText)
		{
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if (callbackJson != null)
			{
				SGUExtMethodResult result = new SGUExtMethodResult();

				if (callbackJson.Code == SGUResult.RESULT_ITEM)
				{
					if (callbackJson.Data.ContainsKey("Cookie"))
					{
						result.Cookie = callbackJson.Data["Cookie"].ToString();
					}
					if (callbackJson.Data.ContainsKey("Code"))
					{
						result.Code = int.Parse(callbackJson.Data["Code"].ToString());
					}
					if (callbackJson.Data.ContainsKey("Message"))
					{
						result.Message = callbackJson.Data["Message"].ToString();
					}
				}

				this.entity.OnExtMethod(callbackJson.Code, result);
			}
		}

        /// <summary>
        /// The text argument is not read; every call reaches entity.OnExitCancelled.
        /// </summary>
        public void OnExitCancelled(string jsonText)
        {
            this.entity.OnExitCancelled();
        }

		/// <summary>
		/// File is read only for RESULT_OK; for other codes, or when the key is missing, an empty
		/// string is passed.
		/// </summary>
		public void OnShareScreen(string jsonText) {
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if(callbackJson != null) {
				string file = string.Empty;

				if(callbackJson.Code == SGUResult.RESULT_OK) {
					if(callbackJson.Data.ContainsKey("File")) {
						file = callbackJson.Data["File"].ToString();
					}
				}

				this.entity.OnShareScreen(callbackJson.Code, file);
			}
		}

		/// <summary>
		/// Func, Id and Arg are read only for RESULT_FUNC_REQUEST and stay null for other codes;
		/// SGU.NotifyFuncRequestResult takes the same func and id together with a result string.
		/// </summary>
		public void OnFuncRequest(string jsonText) {
			SGUCallbackJSON callbackJson = parseCallbackJSON(jsonText);
			if(callbackJson != null) {
				string func = null;
				string id = null;
				string arg = null;

				if(callbackJson.Code == SGUResult.RESULT_FUNC_REQUEST) {
					if(callbackJson.Data.ContainsKey("Func")) {
						func = callbackJson.Data["Func"].ToString();
					}
					if(callbackJson.Data.ContainsKey("Id")) {
						id = callbackJson.Data["Id"].ToString();
					}
					if(callbackJson.Data.ContainsKey("Arg")) {
						arg = callbackJson.Data["Arg"].ToString();
					}
				}

				this.entity.OnFuncRequest(callbackJson.Code, func, id, arg);
			}
		}
	}

	/// <summary>
	/// Outgoing calls to the platform SDK; SGU.initialize picks one implementation by runtime
	/// platform, and each SGU static method forwards to it. GetChannelName, GetExtMethodList and
	/// RunExtMethod return a value directly; the rest return nothing.
	/// </summary>
	public abstract class SGUInterface
	{
		public abstract string GetChannelName();
		public abstract void Init(string startupParams, bool autoDeliverProduct);
		public abstract void Login();
		public abstract void Recover(string recover_token);
		public abstract void Logout();
		public abstract void ShareScreen(string filepath, string title, string content, string kind);
		public abstract void GetPlayerDetails();
		public abstract void Exit(bool silent);
		public abstract void Buy(string product_id);
		public abstract void GetOrderState(string order_id);
		public abstract void GetProductList(string filter);
		public abstract void GetTreasureList(string filter);
		public abstract void Log(int action, string key, int value, string message);
		public abstract void GetLogValue(string key, int default_value);
		public abstract void StartGame();
		public abstract void StopGame();
		public abstract System.Collections.Generic.List<SGUExtMethod> GetExtMethodList();
		public abstract SGUExtMethodReturn RunExtMethod(string name, string cmd_line_args);
		public abstract void NotifyFuncRequestResult(string func, string id, string result);
		/// <summary>
		/// Receives the error code and auth code that SGUCallback.OnWeChatAuthResp split out of its
		/// text.
		/// </summary>
		public abstract void WXApiResp(int errCode, string code);
	}
}
