/*
 * Runs a user-center window with five panels: account binding, per-child profiles, play and rest
 * time limits with reminders, news, and help/about. InitComponent looks up the panel components,
 * connects the buttons, toggles, sliders and dropdowns to handlers and loads sprites. InitData
 * then copies the saved time settings from SGTimeData.RestTime into the controls.
 * ReflashAccountUI, onSDKCallback, OnSendCodeSuccess and UpdateNews take account, link, code and
 * news results and update the panels. Time edits are written straight into SGTimeData.RestTime and
 * saved by saveProtectedSetting on close or logout. OnClose, coolDownCode and onWaitHelpSubmit are
 * scheduled through Invoke by method name, so they must keep those names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RENNOTIA
{
	public partial class UIUserCenter : SGUIBase<UIUserCenter> {
		private UIUserCenterComponent mComponent;
		private UIUserCenterComponentAccount mComAccount;
		private UIUserCenterComponentProtected mComProtected;
		private UIUserCenterComponentNews mComNews;
		private UIUserCenterComponentHelp mComHelp;
		private UIUserCenterComponentAboutUs mComAboutUs;
		/// <summary>
		/// Length in seconds of the countdown after a confirmation code is sent; coolDownCode
		/// lowers mCD by one each second, starting from this value.
		/// </summary>
		private const float CodeCD = 180.0f;
		/// <summary>
		/// Seconds left in the current code countdown; at zero or below no countdown is running,
		/// and coolDownCode stops rescheduling itself.
		/// </summary>
		private float mCD;
		// rest data
		private SGMember mMember;
		/// <summary>
		/// Index for sex-dependent sprites and colors: 0 or 1, and it is set to 1 only when a
		/// child's Sex string is "2" or the second sex toggle is on.
		/// </summary>
		private int mSex;
		/// <summary>
		/// Face number of the child being edited; faces are numbered from 1, so 0 means none
		/// chosen, which OnSaveKid rejects.
		/// </summary>
		private int mSelectFaceIndex;
		private List<SGChild> mChildren;
		/// <summary>
		/// Kid slot being edited; slots below mChildren.Count hold existing children, and the slot
		/// equal to the count is for adding one.
		/// </summary>
		private int mSelectKidIndex = -1;
		/// <summary>
		/// Working copy of the selected child, filled by setKidData and read by setKidUI, the date
		/// picker handlers and WaitSetBirthday.
		/// </summary>
		private SGChild mKid = new SGChild ();
		/// <summary>
		/// Slot number sprites for existing children, loaded from Kid_Num_1 to Kid_Num_4;
		/// resetSexUI indexes this array by slot.
		/// </summary>
		private Sprite[] imgNumber = new Sprite[4];
		private Sprite[] imgBG = new Sprite[2];
		private Sprite[] imgFrame = new Sprite[2];
		private Sprite[] imgSelectFace = new Sprite[2];
		private Sprite imgAdd;
		/// <summary>
		/// Unselected and selected kid button tints; element 0 is used when mSex is 0 and element 1
		/// when it is 1.
		/// </summary>
		private Color[] colorKidBtnNormal = new Color[]{new Color(195/255.0f,219/255.0f,234/255.0f,255/255.0f),
														new Color(229/255.0f,207/255.0f,237/255.0f,255/255.0f)};
		private Color[] colorKidBtnSelect = new Color[]{new Color(93/255.0f,154/255.0f,192/255.0f,255/255.0f),
														new Color(180/255.0f,119/255.0f,203/255.0f,255/255.0f)};
		// security data
		private int[] mPlayTime = {15,30,45,60,0};
		/// <summary>
		/// mPlayTime and mRestTime hold the minutes offered on the play and rest sliders. A
		/// slider's integer value indexes its array, so 45 minutes of play is position 2, and a
		/// play value of 0 gets its own label.
		/// </summary>
		private int[] mRestTime = {3,10,15,20,30};
		private List<GameObject> mNewsItems = new List<GameObject>();
		/// <summary>
		/// Seconds that must pass after a help submission before mCanSumbit is set back to true.
		/// </summary>
		private const float SUBMIT_TIME = 30f;
		/// <summary>
		/// Gate for help submissions; initHelp sets it true, and onWaitHelpSubmit sets it true
		/// again after SUBMIT_TIME.
		/// </summary>
		private bool mCanSumbit;

		// Area Code
		private string[] AreaCode = new string[] { "+886", "+852", "+853", "+60", "+61", "+65", "+81", "+82", "+86", "+1" };

		protected override void InitComponent ()
		{
			// The panel components are reached through UIUserCenterComponent, so it has to be
			// fetched first.
			mComponent = gameObject.GetComponent<UIUserCenterComponent> ();
			mComAccount = mComponent.PanelAccount.GetComponent<UIUserCenterComponentAccount> ();
			mComProtected = mComponent.PanelProtected.GetComponent<UIUserCenterComponentProtected> ();
			mComNews = mComponent.PanelNews.GetComponent<UIUserCenterComponentNews> ();
			mComHelp = mComponent.PanelHelp.GetComponent<UIUserCenterComponentHelp> ();
			mComAboutUs = mComponent.PanelAboutUs.GetComponent<UIUserCenterComponentAboutUs> ();

			SetCallback (mComponent.ButtonBack, OnClose);

			SetCallback (mComAccount.ButtonCode, OnCode);
			SetCallback (mComAccount.ButtonBindPhone, OnBindPhone);
			SetCallback (mComAccount.ButtonBindWeChat, OnLinkWeChat);
			SetCallback (mComAccount.ButtonChangePassword, OnChangePassword);
			SetCallback (mComAccount.ButtonLogout, OnLogout);

			SetCallback (mComAccount.ButtonSave, OnSaveKid);
			SetCallback (mComAccount.ButtonSelectFace, OnOpenFace);
			SetCallback (mComAccount.ButtonSelectBirthday, OnOpenDatePicker);
			SetCallback (mComAccount.ButtonDatePicker, OnCloseDatePicker);

			mComAccount.DatePicker.ValueChange += OnDateChange;
			mComAccount.DatePicker.date = System.DateTime.Now;

			// The WeChat bind button is shown only when SGU.IsSGChannel() returns true. In the
			// China version the Facebook buttons, here and in About Us, get no handler and are
			// hidden.
			mComAccount.ButtonBindWeChat.gameObject.SetActive (SGU.IsSGChannel ());
			if (SGData.IsChinaVersion) {
				mComAccount.ButtonBindFB.gameObject.SetActive (false);
			} else {
				SetCallback (mComAccount.ButtonBindFB, OnLinkFB);
			}
			// The channel name is lowered first, so the comparison ignores case.
			if (SGU.GetChannelName ().ToLower () == "bestv") {
				mComAccount.ButtonLogout.gameObject.SetActive (false);
			}

			SGUIExt.SetCallback (mComProtected.ToggleEveryDay, OnSelectEveryday);
			for (int i=0;i<mComProtected.TogglePerDay.Length;i++)
			{
				SGUIExt.SetCallback (mComProtected.TogglePerDay [i], OnSelectPerDay);
			}
			SGUIExt.SetPointerUp (mComProtected.SliderPlayTime.PointSlider, OnPlayTimeUp);
			SGUIExt.SetPointerUp (mComProtected.SliderRestTime.PointSlider, OnRestTimeUp);
			SGUIExt.SetCallback (mComProtected.ToggleSleepingEnable, OnSelectSleepingReminder);
			SGUIExt.SetCallback (mComProtected.ToggleBabyAlarmClockEnable, OnSelectBabyAlarmReminder);
			SGUIExt.SetSelect(mComProtected.DropdownSleepStart, OnSelectSleepingStart);
			SGUIExt.SetSelect(mComProtected.DropdownSleepEnd, OnSelectSleepingEnd);
			SGUIExt.SetSelect(mComProtected.DropdownBrushTeeth, OnSelectBrushTeeth);
			SGUIExt.SetSelect(mComProtected.DropdownLunch, OnSelectLunch);
			SGUIExt.SetSelect(mComProtected.DropdownLunchBreak, OnSelectLunchBreak);
			// Touching any of the five reminder dropdowns runs OnEnableSettingHint in addition to
			// that dropdown's select handler.
			SGUIExt.SetTouch(mComProtected.DropdownSleepStart,OnEnableSettingHint);
			SGUIExt.SetTouch(mComProtected.DropdownSleepEnd,OnEnableSettingHint);
			SGUIExt.SetTouch(mComProtected.DropdownBrushTeeth,OnEnableSettingHint);
			SGUIExt.SetTouch(mComProtected.DropdownLunch,OnEnableSettingHint);
			SGUIExt.SetTouch(mComProtected.DropdownLunchBreak,OnEnableSettingHint);
			// help data
			SGUIExt.SetCallback (mComHelp.ButtonSubmit, OnHelpSubmit);
			// aboutus data
			SGUIExt.SetCallback (mComAboutUs.ButtonWechat, OnWechat);
			if (SGData.IsChinaVersion) {
				mComAboutUs.ButtonFB.gameObject.SetActive (false);
			} else {
				SGUIExt.SetCallback (mComAboutUs.ButtonFB, OnFacebook);
			}

			for (int i=0;i<mComAccount.ToggleSex.Length;i++)
			{
				// The toggle and the index are copied into loop-local variables so that each
				// listener captures its own value; capturing i directly would give every listener
				// the final loop value.
				var t = mComAccount.ToggleSex [i];
				mComAccount.ToggleSex [i].onValueChanged.AddListener((bool b) => { OnSex(t);});
			}
			for (int i=0;i<mComAccount.ButtonKids.Length;i++) 
			{
				int index = i;
				mComAccount.ButtonKids [i].onClick.AddListener (() => {OnSelectKid(index);});
			}
			for (int i=0;i<mComAccount.ButtonFaces.Length;i++)
			{
				// Face buttons pass index + 1, so the first face is 1 and 0 stays free to mean no
				// face chosen.
				int index = i + 1;
				mComAccount.ButtonFaces [i].onClick.AddListener (() => {OnSelectFace(index);});
			}

			imgAdd = Resources.Load<Sprite> ("Textures/Kid_Add");
			imgBG[0] = Resources.Load<Sprite> ("Textures/Kid_BG_B");
			imgBG[1] = Resources.Load<Sprite> ("Textures/Kid_BG_G");
			imgFrame [0] = Resources.Load<Sprite> ("Textures/Kid_BG_B_02");
			imgFrame [1] = Resources.Load<Sprite> ("Textures/Kid_BG_G_02");
			imgSelectFace[0] = Resources.Load<Sprite> ("Textures/Kid_Face_Select_B");
			imgSelectFace[1] = Resources.Load<Sprite> ("Textures/Kid_Face_Select_G");
			for (int i=0;i<imgNumber.Length;i++) {
				// Loads Kid_Num_1 through Kid_Num_4 into the four-element array.
				imgNumber[i] = Resources.Load<Sprite> ("Textures/Kid_Num_" + (i + 1));
			}
			// Must run before any account refresh, because findAreaIndex and OnCode index
			// AreaCode, which initAreaCode may shrink.
			initAreaCode ();

			mComAccount.ToggleSocial.OnToggle();
			mComAccount.TogglePassword.OnToggle();
			// Starts with no child data and slot 0 selected, so the kid panel shows empty fields
			// until ReflashAccountUI supplies children.
			setChildren(null,0);

			// Only the Protected panel starts active; OpenPage(1) then turns on page toggle 1.
			mComponent.PanelProtected.SetActive(true);
			mComponent.PanelAccount.SetActive(false);
			mComponent.PanelNews.SetActive(false);
			mComponent.PanelHelp.SetActive(false);
			mComponent.PanelAboutUs.SetActive(false);
			OpenPage (1);
		}

		protected override void InitData ()
		{
			// Order matters: initProtectedRestTimeSetting sets the every-day and per-day toggles,
			// and initProtectedSliderData reads them to choose which TimeControl entry to show.
			initProtectedRestTimeSetting ();
			initProtectedSliderText();
			initProtectedSliderData ();
			initHelp ();
		}

		protected override void OnShow ()
		{
			base.OnShow ();
			// Stops all SGTimer timers while the window is open; OnClose later calls SetRestTimer.
			UISingleton<SGTimer>.Get.StopAllTimer ();
			// Sends a token login request each time the window is shown.
			UISingleton<SGNetwork>.Get.SendLoginByToken (SGData.Token);
		}

		public void DoBack()
		{
			// The IsInvoking check keeps repeated back presses within the 0.2 second delay from
			// queueing more than one OnClose.
			if (!IsInvoking ("OnClose")) {
				Invoke ("OnClose", 0.2f);
			}
		}
			
		public void OnClose() 
		{
			// Closing asks for confirmation first. Only the confirm delegate saves the protected
			// settings, calls SetRestTimer and hides the window; the null second argument gives
			// cancel no extra action.
			SGUIBase<SGMessageBox>.Get.ShowMessage(SGTextConst.S(1006),delegate {
				saveProtectedSetting();
				UISingleton<SGTimer>.Get.SetRestTimer();
				SGUIBase<UIUserCenter>.Visible = false;
			},null);
		}

		public void OpenPage(int index) 
		{
			// Pages are switched by turning a page toggle on, so index must fall inside
			// PageToggles.
			mComponent.PageToggles[index].isOn = true;
		}

		// -------------------  account  --------------	
		void initAccountLinded() {
			// Appends the S(1336) suffix to the account title when a phone is bound, and to the
			// social title when a Facebook or a WeChat id is present.
			if (mMember != null) {
				if (!string.IsNullOrEmpty (mMember.Phone)) {
					mComAccount.TextAccountTitle.text = SGTextConst.S(1303)+" ("+ SGTextConst.S(1336) +")";
				}
				if (!string.IsNullOrEmpty (mMember.FBID) || !string.IsNullOrEmpty (mMember.WeChatID)) {
					mComAccount.TextSocialTitle.text = SGTextConst.S(1309)+" ("+ SGTextConst.S(1336) +")";
				}
			}
		}

		#region Area Code Process
		
		void initAreaCode() {
			// The options are added so they line up index for index with AreaCode: option 0 goes
			// with "+886" and option 9 with "+1".
			mComAccount.DropdownArea.ClearOptions ();
			List<string> options = new List<string> ();
			if (SGData.IsChinaVersion) {
				// In the China version AreaCode is cut to the single entry "+86" with a single
				// option, and the method returns before a default is picked, so index 0 stays
				// selected.
				System.Array.Resize(ref AreaCode, 1);
				AreaCode [0] = "+86";
				options.Add(SGTextConst.S (2009));
				mComAccount.DropdownArea.AddOptions (options);
				return;
			}

			options.Add (SGTextConst.S (2001));
			options.Add (SGTextConst.S (2002));
			options.Add (SGTextConst.S (2003));
			options.Add (SGTextConst.S (2004));
			options.Add (SGTextConst.S (2005));
			options.Add (SGTextConst.S (2006));
			options.Add (SGTextConst.S (2007));
			options.Add (SGTextConst.S (2008));
			options.Add (SGTextConst.S (2009));
			options.Add (SGTextConst.S (2010));
			mComAccount.DropdownArea.AddOptions (options);

			int index = 0;
			// Picks the default option from the country code returned by the ext method. For "jp"
			// the index is 6, which is "+81" in AreaCode; any code not listed keeps index 0.
			string countryCode = SGU.RunExtMethod ("countryCode", string.Empty).Text;
			switch (countryCode) {
			case "hk":
				index = 1;
				break;
			case "mo":
				index = 2;
				break;
			case "my":
				index = 3;
				break;
			case "au":
				index = 4;
				break;
			case "sg":
				index = 5;
				break;
			case "jp":
				index = 6;
				break;
			case "kr":
				index = 7;
				break;
			case "cn":
				index = 8;
				break;
			case "en":
				index = 9;
				break;
			}
			mComAccount.DropdownArea.value = index;
		}

		#endregion

		public void ResizeAccountUI() {
			// The account panel is laid out again only while it is active in the hierarchy.
			if (mComAccount.RearrangeAccount.gameObject.activeInHierarchy) {
				mComAccount.PannelAccount.OnResize();
				mComAccount.RearrangeAccount.OnRearrange ();
			}
		}
		public void ReflashAccountUI(SGMember member) {
			// Cached for the later link, password and kid-save handlers, which read mMember.
			mMember = member;
			Debug.LogFormat("#### ReflashAccountUI:  ######");
			// account
			if (!string.IsNullOrEmpty(member.Phone)) {
				mCD = 0;
				mComAccount.DropdownArea.value = findAreaIndex (member.Area);
				mComAccount.TextPhoneNumber.text = member.Phone;
				mComAccount.TextPhoneNumber.enabled = false;
				mComAccount.DropdownArea.enabled = false;
				mComAccount.UICode.SetActive (false);
				mComAccount.UIPhonePassword.SetActive (false);
				mComAccount.UIBind.gameObject.SetActive (false);
				ResizeAccountUI ();
			}
			reflashSocialUI (member);
			Debug.LogFormat ("## phone = {0},kidindex={1} ##", member.Phone,member.KidIndex);
			if (mMember.Children != null && mMember.KidIndex >= 0 && mMember.KidIndex < mMember.Children.Count) {
				Debug.LogFormat ("## kidname = {0} ##", mMember.Children[mMember.KidIndex].Name);
			}
			// Child data is reloaded last, using the member's selected kid index.
			setChildren(member.Children,member.KidIndex);
		}

		/// <summary>
		/// Returns the position of area in AreaCode, or 0 when nothing matches. The loop runs to
		/// the dropdown option count, which initAreaCode keeps equal to AreaCode's length.
		/// </summary>
		int findAreaIndex(string area) {
			if (SGData.IsChinaVersion) {
				return 0;
			}
			int index = 0;
			var options = mComAccount.DropdownArea.options;
			for(int i = 0; i <options.Count; i++) {
				if (area == AreaCode[i]) {
					index = i;
					break;
				}
			}
			return index;
		}

		public void ClearChangePassword() {
			mComAccount.TextNewPassword.text = string.Empty;
			mComAccount.TextOldPassword.text = string.Empty;
			mComAccount.TextConfirmPassword.text = string.Empty;
		}

		void reflashSocialUI(SGMember member) {
			initAccountLinded ();
			// A bound id disables its bind button and changes its label to the S(1336) text;
			// nothing in this method turns them back on.
			if (!string.IsNullOrEmpty(member.FBID)) {
				mComAccount.ButtonBindFB.enabled = false;
				mComAccount.TextFB.text = SGTextConst.S(1336);
			}
			if (!string.IsNullOrEmpty(member.WeChatID)) {
				mComAccount.ButtonBindWeChat.enabled = false;
				mComAccount.TextWeChat.text = SGTextConst.S(1336);
			}
		}

		/// <summary>
		/// Checks only the number's length for each area, not its characters. "+886" rejects a
		/// leading 0 with hint 2101 and otherwise needs 9 characters; "+852" takes 8 or 9, "+853"
		/// 7, "+81", "+82" and "+86" 11, and "+1" 10. "+60", "+61" and "+65" accept any non-empty
		/// number. Every other failure, including an empty number or an unlisted area, shows hint
		/// 2102 and returns false.
		/// </summary>
		bool checkPhone(string area, string number) {
			if (number != string.Empty) {
				switch (area) {
				case "+886":
					if (number.Substring (0, 1) == "0") {
						SGUIBase<SGHint>.Get.ShowHint (2101);
						return false;
					}

					if (number.Length == 9) {
						return true;
					}
					break;
				case "+852":
					if (number.Length == 8 || number.Length == 9) {
						return true;
					}
					break;
				case "+853":
					if (number.Length == 7) {
						return true;
					}
					break;
				case "+60":
				case "+61":
				case "+65":
					return true;
				case "+81":
				case "+82":
				case "+86":
					if (number.Length == 11) {
						return true;
					}
					break;
				case "+1":
					if (number.Length == 10) {
						return true;
					}
					break;
				}
			}
			SGUIBase<SGHint>.Get.ShowHint(2102);
			return false;
		}

		/// <summary>
		/// One-second tick that reschedules itself, started by OnSendCodeSuccess. Starting from 180
		/// it runs 180 times and shows 179, 178 and so on. When it reaches 0 it turns the code
		/// button back on, restores the button label and shows hint 1331. If the window is not
		/// Visible, or mCD is already 0, it neither updates nor reschedules.
		/// </summary>
		void coolDownCode() {
			if (Visible && mCD > 0) {
				mCD--;
				mComAccount.TextCodeCD.text = mCD.ToString ();
				if (mCD <= 0) {
					mComAccount.ButtonCode.enabled = true;
					mComAccount.TextCodeCD.text = SGTextConst.S (1306);
					SGUIBase<SGHint>.Get.ShowHint(1331);
				} else {
					Invoke ("coolDownCode", 1);
				}
			}
		}

		/// <summary>
		/// The loading overlay shown by OnLinkFB and OnLinkWeChat is hidden for every code.
		/// </summary>
		public void onSDKCallback(int code, string msg, string rawData)
		{
			SGUIBase<SGLoading>.Visible = false;
			switch(code)
			{
			// Code 1801 refreshes the social rows, then checks for the placeholder ids written by
			// OnLinkFB and OnLinkWeChat. An id that still equals its placeholder was not replaced
			// by a real one, so a hint is shown and the field is cleared.
			case 1801:
				{
					reflashSocialUI(mMember);
					if (mMember.FBID == "linksgfbaccount") {
						SGUIBase<SGHint>.Get.ShowHint(1337);
						mMember.FBID = string.Empty;
					}
					if (mMember.WeChatID == "linksgwechataccount") {
						SGUIBase<SGHint>.Get.ShowHint(1338);
						mMember.WeChatID = string.Empty;
					}
				}
				break;
			}

			// Codes 1802 to 1899 show msg as a hint. When its second-to-last character is a double
			// quote the last two characters are dropped first, so x"} is shown as x.
			if (code > 1801 && code < 1900 && !string.IsNullOrEmpty (msg)) {
				if (msg [msg.Length - 2] == '\"') {
					msg = msg.Substring (0, msg.Length - 2);
				}
				SGUIBase<SGHint>.Get.ShowHint(msg);
			}
		}

		/// <summary>
		/// A confirmation code is requested only when the selected index exists in AreaCode and
		/// checkPhone accepts the number; the countdown starts in OnSendCodeSuccess.
		/// </summary>
		public void OnCode() {
			string number = mComAccount.TextPhoneNumber.text;
			int areaIndex = mComAccount.DropdownArea.value;
			if (areaIndex < AreaCode.Length && checkPhone (AreaCode [areaIndex], number)) {
				UISingleton<SGNetwork>.Get.SendConfirmCode (number, AreaCode [areaIndex]);
			}
		}

		/// <summary>
		/// Checks run in order: code, then password, then the same area and number checks as
		/// OnCode. Each failure shows its own hint and sends nothing.
		/// </summary>
		public void OnBindPhone() {
			if (!string.IsNullOrEmpty(mComAccount.TextCode.text)) {
				if (!string.IsNullOrEmpty(mComAccount.TextPhonePassword.text)) {
					string number = mComAccount.TextPhoneNumber.text;
					int areaIndex = mComAccount.DropdownArea.value;
					if (areaIndex < AreaCode.Length && checkPhone (AreaCode [areaIndex], number)) {
						UISingleton<SGNetwork>.Get.SendMyAccount (number,mComAccount.TextCode.text,AreaCode [areaIndex], mComAccount.TextPhonePassword.text);
					}
				} else {
					SGUIBase<SGHint>.Get.ShowHint(1307);
				}
			} else {
				SGUIBase<SGHint>.Get.ShowHint(1332);
			}
		}

		public void OnLinkFB() {
			// Starts the link through the ext method and shows the loading overlay with a 3 second
			// alive time; onSDKCallback hides it.
			SGU.RunExtMethod("linkFB", string.Empty);
			SGUIBase<SGLoading>.Visible = true;
			SGUIBase<SGLoading>.Get.SetAliveTime(3f);
			// A placeholder id is written only if none is bound yet, so that onSDKCallback can
			// tell whether the link produced a real id.
			if (string.IsNullOrEmpty(mMember.FBID)) {
				mMember.FBID = "linksgfbaccount";
			}
		}

		public void OnLinkWeChat() {
			SGU.RunExtMethod("linkWeChat", string.Empty);
			SGUIBase<SGLoading>.Visible = true;
			SGUIBase<SGLoading>.Get.SetAliveTime(3f);
			if (string.IsNullOrEmpty(mMember.WeChatID)) {
				mMember.WeChatID = "linksgwechataccount";
			}
		}

		/// <summary>
		/// Turns the code button off, shows 180 and schedules the first tick one second later.
		/// </summary>
		public void OnSendCodeSuccess() {
			mCD = CodeCD;
			mComAccount.TextCodeCD.text = CodeCD.ToString ();
			mComAccount.ButtonCode.enabled = false;
			Invoke ("coolDownCode",1.0f);
		}

		/// <summary>
		/// Requires a bound phone, then a non-empty old password, a non-empty new one, and a
		/// confirmation equal to the new one, in that order. Each failed check shows its own hint.
		/// </summary>
		public void OnChangePassword() {
			if (mMember != null && !string.IsNullOrEmpty(mMember.Phone)) {
				if (!string.IsNullOrEmpty (mComAccount.TextOldPassword.text)) {
					if (!string.IsNullOrEmpty (mComAccount.TextNewPassword.text)) {
						if (mComAccount.TextNewPassword.text == mComAccount.TextConfirmPassword.text) {
							UISingleton<SGNetwork>.Get.SendChangePassword (mComAccount.TextOldPassword.text, mComAccount.TextNewPassword.text, mComAccount.TextConfirmPassword.text);
						} else {
							SGUIBase<SGHint>.Get.ShowHint (1334);
						}
					} else {
						SGUIBase<SGHint>.Get.ShowHint (1314);
					}
				} else {
					SGUIBase<SGHint>.Get.ShowHint (1313);
				}
			} else {
				SGUIBase<SGHint>.Get.ShowHint(1339);
			}
		}

		/// <summary>
		/// Settings are saved before SGU.Logout so the current time limits are stored, then the
		/// window is hidden.
		/// </summary>
		public void OnLogout() {
			UISingleton<SGUINotification>.Get.HideUINotification();
			saveProtectedSetting ();
			SGU.Logout ();

			SGUIBase<UIUserCenter>.Visible = false;
		}

		// ------------------   kids  -----------------
		void setChildren(List<SGChild> children, int index) {
			// setKidData runs first because setKidUI and resetSexUI read the mKid, mSex and
			// mSelectFaceIndex values it fills.
			mSex = 0;
			mChildren = children;
			mSelectKidIndex = index;
			setKidData();
			setKidUI();
			resetSexUI();
		}

		void setKidData() {
			// Clears the working copy, then copies the selected child if the index is in range. An
			// out-of-range index, such as the add slot, leaves empty fields, face 0 and mSex 0.
			mKid.Name = string.Empty;
			mKid.Birthday = string.Empty;
			mKid.Face = string.Empty;
			mSex = 0;
			mSelectFaceIndex = 0;
			if (mChildren != null && mSelectKidIndex >= 0 && mSelectKidIndex < mChildren.Count) {
				var kid = mChildren[mSelectKidIndex];
				mKid.Name = kid.Name;
				mKid.Sex = kid.Sex;
				mKid.Birthday = kid.Birthday;
				mKid.Face = kid.Face;
				// A Face that is not a number leaves mSelectFaceIndex at 0, so the child counts as
				// having no face until one is picked.
				int.TryParse(mKid.Face, out mSelectFaceIndex);
				if (mKid.Sex == "2") {
					mSex = 1;
				}
			}
		}

		private void resetSexUI() {
			// The background, the frames and the sex toggles all follow mSex.
			mComAccount.ImageKidBG.sprite = imgBG[mSex];
			mComAccount.ImageNameFrame.sprite = imgFrame [mSex];
			mComAccount.ImageBirthdayFrame.sprite = imgFrame [mSex];
			mComAccount.ImageBirthdayDropdown.color = colorKidBtnSelect [mSex];

			for (int i=0;i<mComAccount.ImageSex.Length;i++) {
				mComAccount.ImageSex [i].color = colorKidBtnSelect [mSex];
				mComAccount.ImageSexCheckMark [i].color = colorKidBtnSelect [mSex];
			}

			// Each kid button takes the idle tint of its own child's sex; empty slots take the
			// tint for mSex and show the add sprite. With two children, buttons 0 and 1 show
			// number sprites and the rest show the add sprite.
			int size = 0;
			if (mChildren != null) {
				size = mChildren.Count;
			}
			for (int i=0;i<mComAccount.ButtonKids.Length;i++) {
				SetButtonColor(mComAccount.ButtonKids[i],colorKidBtnNormal[mSex]);
				if (i >= size) {
					mComAccount.ImageKids[i].sprite = imgAdd;
				} else {
					mComAccount.ImageKids[i].sprite = imgNumber[i];
					int index = 0;
					if (mChildren[i].Sex == "2") {
						index = 1;
					}
					SetButtonColor(mComAccount.ButtonKids[i],colorKidBtnNormal[index]);
				}
			}
			// The edited slot is then tinted as selected; an index outside the button range, such
			// as -1, marks button 0 instead.
			if (mSelectKidIndex >= 0 && mSelectKidIndex < mComAccount.ButtonKids.Length) {
				SetButtonColor (mComAccount.ButtonKids [mSelectKidIndex], colorKidBtnSelect[mSex]);
			} else {
				SetButtonColor (mComAccount.ButtonKids [0], colorKidBtnSelect[mSex]);
			}
		}

		private void setKidUI() {
			// Face sprites are named Kid plus the face number, so Face "3" loads Textures/Kid3; an
			// empty or unknown face falls back to the placeholder for the current sex.
			Sprite sprite = Resources.Load<Sprite>("Textures/Kid" + mKid.Face);
			if (sprite != null) {
				mComAccount.ImageSelectFace.sprite = sprite;
			} else {
				mComAccount.ImageSelectFace.sprite = imgSelectFace[mSex];
			}
			mComAccount.TextKidName.text = mKid.Name;
			mComAccount.TextKidBirthday.text = mKid.Birthday;
			// The picker is seeded with the stored birthday parsed by DateTime.Parse, or with
			// today when none is stored.
			if (!string.IsNullOrEmpty(mKid.Birthday)) {
				mComAccount.DatePicker.date = System.DateTime.Parse(mKid.Birthday);
			} else {
				mComAccount.DatePicker.date = System.DateTime.Now;
			}
			// Both sex toggles are set explicitly so that exactly one is on after the refresh.
			mComAccount.ToggleSex[mSex].isOn = true;
			if (mSex == 0) {
				mComAccount.ToggleSex [1].isOn = false;
			} else {
				mComAccount.ToggleSex [0].isOn = false;
			}
		}

		/// <summary>
		/// Coroutine that rewrites the birthday text from mKid after 0.2 seconds.
		/// </summary>
		public IEnumerator WaitSetBirthday() {
			yield return new WaitForSeconds(0.2f);
			mComAccount.TextKidBirthday.text = mKid.Birthday;
		}

		public void OnOpenFace() {
			mComAccount.UIOpenFace.SetActive (false);
			mComAccount.UISelectFace.SetActive (true);
		}

		/// <summary>
		/// mSex is taken from the second toggle alone before repainting; the toggle passed in is
		/// not read.
		/// </summary>
		public void OnSex(Toggle t) {
			mSex = 0;
			if (mComAccount.ToggleSex [1].isOn) {
				mSex = 1;
			}
			resetSexUI ();
		}

		/// <summary>
		/// Stores the face number, shows its sprite and closes the face grid opened by OnOpenFace.
		/// </summary>
		public void OnSelectFace(int i) {
			mSelectFaceIndex = i;
			Sprite sprite = Resources.Load<Sprite>("Textures/Kid" + i.ToString());
			mComAccount.ImageSelectFace.sprite = sprite;
			mComAccount.UIOpenFace.SetActive (true);
			mComAccount.UISelectFace.SetActive (false);
		}

		/// <summary>
		/// Opens or closes the picker. On opening it seeds the date from mKid.Birthday or today; on
		/// closing it keeps the displayed text as the new birthday.
		/// </summary>
		public void OnOpenDatePicker() {
			mComAccount.UIDatePicker.SetActive(!mComAccount.UIDatePicker.activeInHierarchy);
			if (mComAccount.UIDatePicker.activeInHierarchy) {
				if(!string.IsNullOrEmpty(mKid.Birthday)) {
					mComAccount.DatePicker.date = System.DateTime.Parse(mKid.Birthday);
				} else {
					mComAccount.DatePicker.date = System.DateTime.Now;
				}
			} else {
				mKid.Birthday = mComAccount.TextKidBirthday.text;
			}
		}

		public void OnCloseDatePicker() {
			mComAccount.UIDatePicker.SetActive(false);
			mKid.Birthday = mComAccount.TextKidBirthday.text;
		}

		/// <summary>
		/// Writes the text only while the picker is visible, so setting DatePicker.date during a
		/// refresh with the picker closed leaves the text alone. ToShortDateString and the later
		/// DateTime.Parse both use the current culture.
		/// </summary>
		public void OnDateChange() {
			if (mComAccount.UIDatePicker.activeInHierarchy) {
				mComAccount.TextKidBirthday.text = mComAccount.DatePicker.date.ToShortDateString ();
			}
		}

		/// <summary>
		/// With three children, slots 0 to 2 are existing children, slot 3 adds a new one, and any
		/// higher slot shows hint 1421. Picking the slot that is already selected does nothing.
		/// </summary>
		public void OnSelectKid(int index) {
			if (mSelectKidIndex != index) {
				int count = 0;
				if (mChildren != null) {
					count = mChildren.Count;
				}
				if (index > count) {
					SGUIBase<SGHint>.Get.ShowHint(1421);
					return;
				}
				mSelectKidIndex = index;
				setKidData();
				setKidUI();
				resetSexUI();
				// Moving to an existing child opens a message box whose confirm runs askSave,
				// which reads the fields as they stand after the refresh above.
				if (index < count) {
					SGUIBase<SGMessageBox>.Get.ShowMessage(SGTextConst.S(1423),askSave);
				}
			}
		}
		private void askSave() {
			// id is the selected slot when it holds an existing child, and -1 otherwise, which is
			// what SendMyKid receives for the add slot.
			int id = -1;
			if (mChildren != null && mChildren.Count > mSelectKidIndex) {
				id = mSelectKidIndex;
			}
			// mSex 1 is sent as "2", the same value setKidData reads back as mSex 1.
			string sex = "1";
			if (mSex == 1) {
				sex = "2";
			}
			UISingleton<SGNetwork>.Get.SendMyKid(mComAccount.TextKidName.text,sex,mComAccount.TextKidBirthday.text,mSelectFaceIndex.ToString(),id);
		}

		/// <summary>
		/// Requires a name, a face above 0 and a birthday text, in that order. If the member
		/// already has children, the save waits for confirmation in a message box; for a first
		/// child askSave runs at once.
		/// </summary>
		public void OnSaveKid() {
			if (!string.IsNullOrEmpty(mComAccount.TextKidName.text)) {
					if (mSelectFaceIndex > 0) {
						if (!string.IsNullOrEmpty(mComAccount.TextKidBirthday.text)) {
							if (mMember.Children != null && mMember.Children.Count > 0) {
								SGUIBase<SGMessageBox>.Get.ShowMessage(SGTextConst.S(1422),askSave);
							} else {
								askSave();
							}
						} else {
							SGUIBase<SGHint>.Get.ShowHint(1408);
						}
					} else {
						SGUIBase<SGHint>.Get.ShowHint(1401);
					}
			} else {
				SGUIBase<SGHint>.Get.ShowHint(1403);
			}
		}

		// ----------------  protected  --------------
		private void initProtectedSliderText() {
			// Fills the labels of both sliders; entry i labels position i, and a play value of 0
			// uses text 1116 instead of the minutes format.
			for (int i = 0; i < mPlayTime.Length; i++) {
				if (mPlayTime[i] == 0) {
					mComProtected.SliderPlayTime.TextTime[i].text	= SGTextConst.S(1116);
				} else {
					mComProtected.SliderPlayTime.TextTime[i].text 	= string.Format(SGTextConst.S(1110),mPlayTime[i]);
				}
				mComProtected.SliderRestTime.TextTime[i].text 		= string.Format(SGTextConst.S(1110),mRestTime[i]);
			}
		}
		private void initProtectedSliderData () {
			// Every-day mode reads TimeControl[0]. Per-day mode reads TimeControl[day], where day
			// is one more than the first per-day toggle that is on, or 1 if none is.
			if (mComProtected.ToggleEveryDay.isOn) {
				// Stored minutes that are not in the option arrays map to position 0.
				mComProtected.SliderPlayTime.PointSlider.value = convertPlayTimeToIndex ((int)SGTimeData.RestTime.TimeControl[0].PlayTime.TotalMinutes);
				mComProtected.SliderRestTime.PointSlider.value = convertRestTimeToIndex ((int)SGTimeData.RestTime.TimeControl[0].RestTime.TotalMinutes);
			} else {
				int day = 1;
				for (int i=0;i<mComProtected.TogglePerDay.Length;i++) {
					if (mComProtected.TogglePerDay [i].isOn) {
						day = i + 1;
						break;
					}
				}
				mComProtected.SliderPlayTime.PointSlider.value = convertPlayTimeToIndex ((int)SGTimeData.RestTime.TimeControl[day].PlayTime.TotalMinutes);
				mComProtected.SliderRestTime.PointSlider.value = convertRestTimeToIndex ((int)SGTimeData.RestTime.TimeControl[day].RestTime.TotalMinutes);
			}
		}

		private void setProtectedSliderData (bool isPlayTime) {
			// The slider values are cast to int and used as indexes into mPlayTime and mRestTime.
			int playIndex = (int)mComProtected.SliderPlayTime.PointSlider.value;
			int restIndex = (int)mComProtected.SliderRestTime.PointSlider.value;
			// A play change also resets RemainPlayTime to the new limit, while a rest change only
			// sets RestTime. For example, the play slider at position 3 in every-day mode sets
			// both TimeControl[0] play values to 60 minutes.
			if (mComProtected.ToggleEveryDay.isOn) {
				if (isPlayTime) {
					SGTimeData.RestTime.TimeControl[0].PlayTime 		= new TimeSpan (0, mPlayTime [playIndex], 0);
					SGTimeData.RestTime.TimeControl[0].RemainPlayTime	= new TimeSpan (0, mPlayTime [playIndex], 0);
				} else {
					SGTimeData.RestTime.TimeControl[0].RestTime 		= new TimeSpan (0, mRestTime [restIndex], 0);
				}
			} else {
				// This loop does not break, so when several per-day toggles are on, the last one
				// decides the day.
				int day = 1;
				for (int i=0;i<mComProtected.TogglePerDay.Length;i++) {
					if (mComProtected.TogglePerDay [i].isOn) {
						day = i + 1;
					}
				}
				if (isPlayTime) {
					SGTimeData.RestTime.TimeControl[day].PlayTime = new TimeSpan (0, mPlayTime [playIndex], 0);
					SGTimeData.RestTime.TimeControl[day].RemainPlayTime = new TimeSpan (0, mPlayTime [playIndex], 0);
				} else {
					SGTimeData.RestTime.TimeControl[day].RestTime = new TimeSpan (0, mRestTime [restIndex], 0);
				}
			}
		}

		private void initProtectedRestTimeSetting() {
			// Sets the mode toggle first, then the reminder flags, then each dropdown to the
			// option matching the stored hour and minute.
			if (SGTimeData.RestTime.IsEveryday) {
				mComProtected.ToggleEveryDay.isOn = true;
			} else {
				mComProtected.TogglePeroid.isOn = true;
				initPerDayWeek ();
			}
			mComProtected.ToggleSleepingEnable.isOn = SGTimeData.RestTime.BreakReminder.SleepingReminder;
			mComProtected.ToggleBabyAlarmClockEnable.isOn = SGTimeData.RestTime.BreakReminder.BabyAlarmReminder;
			mComProtected.DropdownSleepStart.value = getTime (mComProtected.DropdownSleepStart.options, SGTimeData.RestTime.BreakReminder.SleepStart);
			mComProtected.DropdownSleepEnd.value = getTime (mComProtected.DropdownSleepEnd.options, SGTimeData.RestTime.BreakReminder.SleepEnd);
			mComProtected.DropdownBrushTeeth.value = getTime (mComProtected.DropdownBrushTeeth.options, SGTimeData.RestTime.BreakReminder.BrushTeeth);
			mComProtected.DropdownLunch.value = getTime (mComProtected.DropdownLunch.options, SGTimeData.RestTime.BreakReminder.Lunch);
			mComProtected.DropdownLunchBreak.value = getTime (mComProtected.DropdownLunchBreak.options, SGTimeData.RestTime.BreakReminder.LunchBreak);
		}

		/// <summary>
		/// Acts only in per-day mode. Today is mapped to a toggle position, Monday as 0 through
		/// Sunday as 6, and only that toggle is turned on, so on Wednesday toggle 2 is on and the
		/// sliders read TimeControl[3].
		/// </summary>
		private void initPerDayWeek() {
			if (!mComProtected.TogglePeroid.isOn) {
				return;
			}
			int day = 0;
			switch (System.DateTime.Now.DayOfWeek) {
				case DayOfWeek.Monday:
				day = 0;
				break;
			case DayOfWeek.Tuesday:
				day = 1;
				break;
			case DayOfWeek.Wednesday:
				day = 2;
				break;
			case DayOfWeek.Thursday:
				day = 3;
				break;
			case DayOfWeek.Friday:
				day = 4;
				break;
			case DayOfWeek.Saturday:
				day = 5;
				break;
			case DayOfWeek.Sunday:
				day = 6;
				break;
			}
			for (int i = 0; i < mComProtected.TogglePerDay.Length; i++) {
				mComProtected.TogglePerDay[i].isOn = (i == day); 
			}
		}

		/// <summary>
		/// Linear search that returns 0 when min is not offered, so a stored 20 minutes of play
		/// shows at position 0.
		/// </summary>
		private int convertPlayTimeToIndex(int min) {
			for (int i = 0; i < mPlayTime.Length; i++) {
				if (mPlayTime [i] == min) {
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Same search for rest minutes; 30 maps to position 4, and an unlisted value maps to 0.
		/// </summary>
		private int convertRestTimeToIndex(int min) {
			for (int i = 0; i < mRestTime.Length; i++) {
				if (mRestTime [i] == min) {
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// Finds the option whose text is the stored time as a two-digit hour and minute, so 7:05
		/// looks for "07:05"; with no match it returns option 0.
		/// </summary>
		private int getTime(List<Dropdown.OptionData> options, DateTime record) {
			string time = string.Format("{0:00}:{1:00}",record.Hour,record.Minute);
			for (int i =0;i < options.Count; i++) {
				if (options [i].text == time) {
					return i;
				}
			}
			return 0;
		}

		private void saveProtectedSetting() {
			// Stores the mode, then reruns the handlers of each enabled reminder group so the
			// dropdowns' current choices are written back before SaveRestTime. Those handlers
			// never read their argument, so passing null works.
			SGTimeData.RestTime.IsEveryday = mComProtected.ToggleEveryDay.isOn;
			if (SGTimeData.RestTime.BreakReminder.SleepingReminder) {
				OnSelectSleepingStart (null);
				OnSelectSleepingEnd (null);
			}
			if (SGTimeData.RestTime.BreakReminder.BabyAlarmReminder) {
				OnSelectBrushTeeth (null);
				OnSelectLunch (null);
				OnSelectLunchBreak (null);
			}
			SGTimeData.SaveRestTime ();
		}

		/// <summary>
		/// Slider changes are applied when the pointer is released, not on every value change.
		/// </summary>
		public void OnPlayTimeUp(PointerEventData data) {
			setProtectedSliderData (true);
		}
		public void OnRestTimeUp(PointerEventData data) {
			setProtectedSliderData (false);
		}
		public void OnSelectEveryday(bool isSelect) {
			// Leaving every-day mode selects today's per-day toggle before the sliders are
			// reloaded for the new mode.
			if (!isSelect) {
				initPerDayWeek ();
			}
			initProtectedSliderData ();
		}
		public void OnSelectPerDay(bool isSelect) {
			// Per-day toggles report turning off as well as on; only the one turning on reloads
			// the sliders.
			if (isSelect) {
				initProtectedSliderData ();
			}
		}
		public void OnSelectSleepingReminder(bool isSelect) {
			// The hint appears only while ToggleTimeControl is off; the flag is stored either way,
			// and the alarm handler below follows the same pattern.
			if (!mComProtected.ToggleTimeControl.isOn) {
				SGUIBase<SGHint>.Get.ShowHint(isSelect ? 1212 : 1211, 1f);
			}
			SGTimeData.RestTime.BreakReminder.SleepingReminder = isSelect;
		}
		public void OnSelectBabyAlarmReminder(bool isSelect) {
			if (!mComProtected.ToggleTimeControl.isOn) {
				SGUIBase<SGHint>.Get.ShowHint(isSelect ? 1214 : 1213, 1f);
			}
			SGTimeData.RestTime.BreakReminder.BabyAlarmReminder = isSelect;
		}
		public void OnEnableSettingHint (BaseEventData data) {
			// Shows hint 1128 with a 0 argument when the touch event has no selected object.
			if (data.selectedObject == null) {
				SGUIBase<SGHint>.Get.ShowHint(1128, 0f);
			}
		}
		public void OnSelectSleepingStart(BaseEventData data) {
			int newValue = mComProtected.DropdownSleepStart.value;
			// When now is at or past SleepEnd, SleepStart is moved to today's date, keeping its
			// hour and minute, before saveTime applies the chosen option text.
			if (DateTime.Compare(DateTime.Now, SGTimeData.RestTime.BreakReminder.SleepEnd) >= 0) {
				SGTimeData.RestTime.BreakReminder.SleepStart = new DateTime (DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day,
					SGTimeData.RestTime.BreakReminder.SleepStart.Hour, SGTimeData.RestTime.BreakReminder.SleepStart.Minute,0);
			}
			saveTime (ref SGTimeData.RestTime.BreakReminder.SleepStart, mComProtected.DropdownSleepStart.options [newValue].text);
		}
		public void OnSelectSleepingEnd(BaseEventData data) {
			int newValue = mComProtected.DropdownSleepEnd.value;
			// This handler and the three below roll their time to tomorrow's date, keeping the
			// hour and minute, once now has reached it. For example, a 12:30 lunch checked at
			// 13:00 becomes 12:30 the next day before saveTime applies the dropdown text.
			if (DateTime.Compare(DateTime.Now, SGTimeData.RestTime.BreakReminder.SleepEnd) >= 0) {
				var tomorrow = DateTime.Now.AddDays(1);
				SGTimeData.RestTime.BreakReminder.SleepEnd = new DateTime (tomorrow.Year, tomorrow.Month, tomorrow.Day,
					SGTimeData.RestTime.BreakReminder.SleepEnd.Hour, SGTimeData.RestTime.BreakReminder.SleepEnd.Minute,0);
			}
			saveTime(ref SGTimeData.RestTime.BreakReminder.SleepEnd,mComProtected.DropdownSleepEnd.options[newValue].text);
		}
		public void OnSelectBrushTeeth(BaseEventData data) {
			int newValue = mComProtected.DropdownBrushTeeth.value;
			if (DateTime.Compare(DateTime.Now, SGTimeData.RestTime.BreakReminder.BrushTeeth) >= 0) {
				var tomorrow = DateTime.Now.AddDays(1);
				SGTimeData.RestTime.BreakReminder.BrushTeeth = new DateTime (tomorrow.Year, tomorrow.Month, tomorrow.Day,
					SGTimeData.RestTime.BreakReminder.BrushTeeth.Hour, SGTimeData.RestTime.BreakReminder.BrushTeeth.Minute,0);
			}
			saveTime(ref SGTimeData.RestTime.BreakReminder.BrushTeeth,mComProtected.DropdownBrushTeeth.options[newValue].text);
		}
		public void OnSelectLunch(BaseEventData data) {
			int newValue = mComProtected.DropdownLunch.value;
			if (DateTime.Compare(DateTime.Now, SGTimeData.RestTime.BreakReminder.Lunch) >= 0) {
				var tomorrow = DateTime.Now.AddDays(1);
				SGTimeData.RestTime.BreakReminder.Lunch = new DateTime (tomorrow.Year, tomorrow.Month, tomorrow.Day,
					SGTimeData.RestTime.BreakReminder.Lunch.Hour, SGTimeData.RestTime.BreakReminder.Lunch.Minute,0);
			}
			saveTime(ref SGTimeData.RestTime.BreakReminder.Lunch,mComProtected.DropdownLunch.options[newValue].text);
		}
		public void OnSelectLunchBreak(BaseEventData data) {
			int newValue = mComProtected.DropdownLunchBreak.value;
			if (DateTime.Compare(DateTime.Now, SGTimeData.RestTime.BreakReminder.LunchBreak) >= 0) {
				var tomorrow = DateTime.Now.AddDays(1);
				SGTimeData.RestTime.BreakReminder.LunchBreak = new DateTime (tomorrow.Year, tomorrow.Month, tomorrow.Day,
					SGTimeData.RestTime.BreakReminder.LunchBreak.Hour, SGTimeData.RestTime.BreakReminder.LunchBreak.Minute,0);
			}
			saveTime(ref SGTimeData.RestTime.BreakReminder.LunchBreak,mComProtected.DropdownLunchBreak.options[newValue].text);
		}

		// ------------------  news ----------------
		public void UpdateNews(TNews[] news) {
			// Old items are destroyed and the list cleared before rebuilding; a null or empty
			// array only clears.
			for (int i=0;i<mNewsItems.Count;i++) {
				GameObject.Destroy (mNewsItems[i]);
			}
			mNewsItems.Clear ();
			if (news != null && news.Length > 0) {
				// The rearranger's four arrays are resized to the item count and filled by index,
				// so item i's parts sit at index i in each array.
				System.Array.Resize (ref mComNews.NewsRearrage.TopItems, news.Length);
				System.Array.Resize (ref mComNews.NewsRearrage.TitleBars, news.Length);
				System.Array.Resize (ref mComNews.NewsRearrage.RectBGs, news.Length);
				System.Array.Resize (ref mComNews.NewsRearrage.ImageBGs, news.Length);
				for (int i=0;i<news.Length;i++) {
					GameObject newsItem = GameObject.Instantiate (mComNews.NewsItem);
					newsItem.SetActive(true);
					newsItem.transform.parent = mComNews.NewsAnchor;
					newsItem.transform.localScale = Vector3.one;
					UINewsComponent item = newsItem.GetComponent<UINewsComponent> ();

					item.Kind.text = news[i].Kind + " " + SGTextConst.AfterTime(news[i].UpdateDate);
					item.Title.text = news[i].Title;
					// The image is downloaded only when a URL is given.
					if (!string.IsNullOrEmpty (news [i].ImageURL)) {
						item.EventImage.Download (news[i].ImageURL);
					}
					// An event URL turns the item into a link: expanding is turned off, and the
					// URL, copied into a local for the closure, opens on click. Without one,
					// content text makes the item expandable; with neither, the item cannot
					// expand.
					if (!string.IsNullOrEmpty (news [i].EventURL)) {
						item.ToggleContent.enabled = false;
						item.DropdownIcon.SetActive(false);
						string url = news [i].EventURL;
						item.OpenURL.onClick.AddListener(() => { OnEventURL(url);});
					} else if (!string.IsNullOrEmpty (news [i].Content)) {
						item.Content.text = news [i].Content;
					} else {
						item.ToggleContent.enabled = false;
						item.DropdownIcon.SetActive(false);
					}

					mComNews.NewsRearrage.TopItems [i] = newsItem;
					mComNews.NewsRearrage.TitleBars [i] = item.TitleBar;
					mComNews.NewsRearrage.RectBGs [i] = item.RectBG;
					mComNews.NewsRearrage.ImageBGs [i] = item.ImageBG;

					item.PageToggleContent.OnToggle ();
					// Items are stacked 700 plus Spacing apart, starting at y = -20; with Spacing
					// 10, item 2 sits at y = -1440.
					newsItem.transform.localPosition = new Vector3 (760,-(700 + mComNews.Spacing)*i - 20,0); 
					mNewsItems.Add (newsItem);
				}
				// The layout pass runs once, after every item has been registered.
				mComNews.NewsRearrage.OnRearrange ();
			}
		}
		public void OnEventURL(string url) {
			Application.OpenURL (url);
		}

		// -------------------  help  ----------------
		public void OnHelpSubmit() {
			// Walks all help toggles. The last toggle is the free-text topic: it needs
			// InputContent, whose text and mail are then sent, while the other toggles send their
			// topic label with empty content. If no toggle is on, hint 1712 is shown.
			string content = string.Empty;
			string mail = string.Empty;
			bool isCheck = false;
			for (int i = 0; i < mComHelp.ToggleHelp.Length; i++) {
				if (mComHelp.ToggleHelp [i].isOn) {
					isCheck = true;
					if (i == mComHelp.ToggleHelp.Length - 1) {
						if (string.IsNullOrEmpty (mComHelp.InputContent.text)) {
							SGUIBase<SGHint>.Get.ShowHint(1715);
							break;
						} else {
							content = mComHelp.InputContent.text;
							mail = mComHelp.InputMail.text;
						}
					}
					// The first send clears the inputs and that toggle, sends the feedback and
					// closes the gate for SUBMIT_TIME seconds. Any further checked toggle in the
					// same click, or any click in the next 30 seconds, gets hint 1713 instead.
					if (mCanSumbit) {
						mComHelp.InputContent.text = string.Empty;
						mComHelp.InputMail.text = string.Empty;
						mComHelp.ToggleHelp [i].isOn = false;
						UISingleton<SGNetwork>.Get.SendFeedback(i, mComHelp.TextHelp[i].text, content, mail);
						SGUIBase<SGHint>.Get.ShowHint(1714);
						mCanSumbit = false;
						Invoke ("onWaitHelpSubmit", SUBMIT_TIME);
					} else {
						SGUIBase<SGHint>.Get.ShowHint(1713);
					}
				}
			}
			if (!isCheck) {
				SGUIBase<SGHint>.Get.ShowHint(1712);
			}
		}

		/// <summary>
		/// Scheduled by name through Invoke from OnHelpSubmit.
		/// </summary>
		private void onWaitHelpSubmit() {
			mCanSumbit = true;
		}

		// -------------------  about us  ----------
		private void initHelp() {
			// Opens the submission gate and appends SGData.Version to the version label's current
			// text.
			mCanSumbit = true;
			mComAboutUs.TextVersion.text += SGData.Version;
		}

		/// <summary>
		/// Opens a fixed page through Application.OpenURL.
		/// </summary>
		public void OnFacebook() {
			Application.OpenURL ("https://www.facebook.com/example.page");
		}

		/// <summary>
		/// Uses Android Java interop to ask the package manager for a launch intent for the package
		/// named in the call, and starts that activity only when the intent is not null. The using
		/// blocks dispose each Java reference.
		/// </summary>
		public void OnWechat() {
			using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
				using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
					using (AndroidJavaObject pm = currentActivity.Call<AndroidJavaObject>("getPackageManager")) {
						using (AndroidJavaObject launchIntent = pm.Call<AndroidJavaObject>("getLaunchIntentForPackage","com.tencent.mm")) {
							if(launchIntent != null) {
								currentActivity.Call("startActivity",launchIntent);
							}
						}
					}
				}
			}
		}


	}
}
