/*
 * Drives the parent center the way a player reaches it: a JSON event on the SDK callback object
 * opens the parental lock, the helpers read the lock's question and press its digits, and the
 * center then signs in and shows its pages. Most tests call StartSdk first because the center's
 * requests need a signed-in account. Most steps go through Tap, so the loading indicator and
 * pending HTTP answers have settled before the assertions run. Results are checked against the
 * fake server's received requests, the hint text, SGData and PlayerPrefs, and two tests relaunch
 * the game to see what survives.
 */
using System;
using System.Globalization;
using System.Linq;
using Common;
using RENNOTIA;
using SGSdk;
using SGServer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class ParentCenterTests : SdkWorld
    {
        /// <summary>
        /// An eleven-digit number used both as the phone to bind and as the key for reading the
        /// fake server's SMS code; the reopening test expects it back in the phone field.
        /// </summary>
        const string Phone = "13812345678";

        // Frames until the condition holds; HTTP answers arrive between frames.
        static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            return Engine.RunUntil(() => WWW.WaitAll() && condition(), seconds);
        }

        // Until the parent center's requests are answered.
        static void Settle()
        {
            // Fails the test if the loading indicator is still showing after the default 30 s.
            Assert.True(RunUntil(() => !SGLoading.Visible));
        }

        static string Hint()
        {
            // Null when no hint is up, which lets a test assert that a refused request showed
            // nothing.
            return SGHint.Visible ? SGHint.Get.TextHint.text : null;
        }

        static void Tap(Button button)
        {
            // Settling right after the click means any request the click sent has been answered
            // before the caller reads hints or fields.
            button.onClick.Invoke();
            Settle();
        }

        GameServer.Request[] Sent(string path)
        {
            // Where keeps the server's receipt order, so callers can index the result, for example
            // [1] for the second my-kid request.
            return m_Server.Received.Where(r => r.Path == path).ToArray();
        }

        // The game starts the SDK, which signs the device account in.
        static void StartSdk()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // Login finishes asynchronously, so frames run until SGData.IsLogin turns true.
            Assert.True(RunUntil(() => SGData.IsLogin));
        }

        // The digits the lock asks, in the order of its question.
        static int[] Asked(UIParentalLockComponent view)
        {
            // Each digit d has its own text S(2120 + d); digits whose text occurs in the question
            // are kept and sorted by where that text first appears. If the texts for 7, 2 and 5
            // appear in that order, the result is [7, 2, 5]. A digit named twice would appear only
            // once, so the first lock test's check for three entries also rules out repeats.
            string question = view.TextQuestion.text;
            return Enumerable.Range(0, 10).Where(d => question.Contains(SGTextConst.S(2120 + d))).OrderBy(d => question.IndexOf(SGTextConst.S(2120 + d), StringComparison.Ordinal)).ToArray();
        }

        static void Answer(UIParentalLockComponent view)
        {
            foreach (int digit in Asked(view))
            {
                // Digits are pressed in the order of the question.
                view.ButtonNumbers[digit].onClick.Invoke();
                // A short run of engine time follows each press before the next one.
                Engine.Run(0.3f);
            }
        }

        // The SDK's parent-center button (event 2401), the parent answers the lock, the center signs in.
        static UIUserCenterComponent OpenParentCenter()
        {
            // SendMessage runs OnMessage synchronously, so the lock view already exists when the
            // next line looks for it.
            GameObject.Find("(sgutil_callback)").SendMessage("OnMessage", "{\"Code\":2401}");
            Answer(UnityEngine.Object.FindObjectOfType<UIParentalLockComponent>());
            Settle();
            // Fails here, rather than in a later page lookup, if the right answer did not bring
            // the center up.
            Assert.True(UIUserCenter.Visible);
            return UnityEngine.Object.FindObjectOfType<UIUserCenterComponent>();
        }

        static T Page<T>(UIUserCenterComponent view, int tab) where T : Component
        {
            // Switching a page toggle on selects that page; in these tests 0 is the account page,
            // 2 news, 3 help and 4 about.
            view.PageToggles[tab].isOn = true;
            Settle();
            // GetComponentInChildren skips inactive objects by default, so only the page just
            // switched on is found.
            return view.GetComponentInChildren<T>();
        }

        static void Close(UIUserCenterComponent view)
        {
            // Back first asks for confirmation, and OK on that message box saves the settings and
            // hides the center, as the closing test checks.
            view.ButtonBack.onClick.Invoke();
            SGMessageBox.Get.ButtonOK.onClick.Invoke();
        }

        void BindPhone(UIUserCenterComponentAccount account)
        {
            account.TextPhoneNumber.text = Phone;
            Tap(account.ButtonCode);
            // The code typed in is whatever the fake server generated for that area code and
            // phone, so binding succeeds without knowing the code in advance.
            account.UICode.GetComponentInChildren<InputField>().text = m_Server.SmsCode("+86", Phone);
            account.TextPhonePassword.text = "secret1";
            // The account ends up bound with password secret1, which the password test uses as the
            // right current password.
            Tap(account.ButtonBindPhone);
        }

        // K4
        [Fact]
        public void TheLockAsksThreeDigitsInOrderAndAWrongPressAsksAgain()
        {
            StartSdk();
            // The event is sent twice before the lock view is looked up; the rest of the test
            // works on the one view FindObjectOfType returns.
            GameObject.Find("(sgutil_callback)").SendMessage("OnMessage", "{\"Code\":2401}");
            GameObject.Find("(sgutil_callback)").SendMessage("OnMessage", "{\"Code\":2401}");
            var lockView = UnityEngine.Object.FindObjectOfType<UIParentalLockComponent>();
            int[] asked = Asked(lockView);
            Assert.Equal(3, asked.Length);
            // Each of the three slots must be one of the ten digit characters, joined by a comma
            // and a joining word exactly as the pattern shows.
            Assert.Matches("^[零一二三四五六七八九], [零一二三四五六七八九] 和 [零一二三四五六七八九]$", lockView.TextQuestion.text);

            // Adding one modulo 10 always picks a digit other than the first one asked; for
            // example, 9 becomes 0.
            Button wrong = lockView.ButtonNumbers[(asked[0] + 1) % 10];
            wrong.onClick.Invoke();
            // A wrong press disables the pressed button at once, and the button comes back after
            // 0.3 s of frames while the center stays closed.
            Assert.False(wrong.enabled);
            Engine.Run(0.3f);
            Assert.True(wrong.enabled);
            Assert.False(UIUserCenter.Visible);

            // the three digits tapped within 0.2 s
            foreach (int digit in Asked(lockView))
                lockView.ButtonNumbers[digit].onClick.Invoke();
            // After three quick presses, one 0.3 s run is enough for the lock to close and the
            // center to open.
            Engine.Run(0.3f);
            Assert.False(UIParentalLock.Visible);
            Assert.True(UIUserCenter.Visible);
            Settle();
            // Exactly one loginbytoken request reached the server, and its token is the one the
            // fake SDK issued at sign-in.
            Assert.Equal(m_Sdk.Token, Sent("loginbytoken").Single().Fields["token"]);
            Assert.Equal("en", Sent("").Single().Fields["clang"]);
            NoErrors();
        }

        // K4: account
        [Fact]
        public void APhoneCodeCountsDownBindsThePhoneAndTheNextOpeningShowsTheAccount()
        {
            StartSdk();
            UIUserCenterComponent view = OpenParentCenter();
            var account = Page<UIUserCenterComponentAccount>(view, 0);
            Assert.True(account.UICode.activeSelf);

            // Seven digits are refused on the device: a hint appears and no confirm-code request
            // is sent.
            account.TextPhoneNumber.text = "1381234";
            Tap(account.ButtonCode);
            Assert.Equal("请先确认电话号码。", Hint());
            Assert.Empty(Sent("confirm-code"));

            account.TextPhoneNumber.text = Phone;
            Tap(account.ButtonCode);
            // A valid number sends one confirm-code request with the +86 area code and the number,
            // and the code button then stays disabled while its countdown runs.
            Assert.Equal(("+86", Phone), (Sent("confirm-code").Single().Fields["area"], Sent("confirm-code").Single().Fields["phone"]));
            Assert.False(account.ButtonCode.enabled);
            Engine.Run(3.5f);
            // The countdown text is pinned after 3.5 s of frames, so changing its length or
            // rounding breaks this check.
            Assert.Equal("177", account.TextCodeCD.text);

            // The server refuses a wrong code and its message becomes the hint; the code row stays
            // visible for another try.
            account.UICode.GetComponentInChildren<InputField>().text = "000000";
            account.TextPhonePassword.text = "secret1";
            Tap(account.ButtonBindPhone);
            Assert.Equal("The verification code is wrong.", Hint());
            Assert.True(account.UICode.activeSelf);

            account.UICode.GetComponentInChildren<InputField>().text = m_Server.SmsCode("+86", Phone);
            Tap(account.ButtonBindPhone);
            Assert.Equal("会员资料更新完成", Hint());
            // After a successful bind, both the code row and the bind row are hidden.
            Assert.False(account.UICode.activeSelf || account.UIBind.activeSelf);
            string countdown = account.TextCodeCD.text;
            Engine.Run(3f);
            // Three more seconds leave the countdown text unchanged, so binding stops the
            // countdown.
            Assert.Equal(countdown, account.TextCodeCD.text);

            Tap(account.ButtonBindWeChat);
            Engine.Step();
            Assert.Equal("已绑定", account.TextWeChat.text);
            Assert.Equal("成功绑定微信帐号", Hint());

            Close(view);
            Assert.False(UIUserCenter.Visible);
            // Reopening goes through the lock and sign-in again. The account page then shows the
            // bound phone, with the phone field disabled and no code row.
            account = Page<UIUserCenterComponentAccount>(OpenParentCenter(), 0);
            Assert.Equal(Phone, account.TextPhoneNumber.text);
            Assert.False(account.TextPhoneNumber.enabled || account.UICode.activeSelf);
            Assert.Equal("绑定手机帐号 (已绑定)", account.TextAccountTitle.text);
        }

        // K4: account; a refused answer shows the server's message and changes nothing
        [Fact]
        public void ThePasswordChangesWithABoundPhoneAndTheRightCurrentPasswordOnly()
        {
            StartSdk();
            var account = Page<UIUserCenterComponentAccount>(OpenParentCenter(), 0);
            account.TextOldPassword.text = "secret1";
            account.TextNewPassword.text = account.TextConfirmPassword.text = "secret2";
            Tap(account.ButtonChangePassword);
            // Without a bound phone, the change is refused on the device and no change-password
            // request is sent.
            Assert.Equal("绑定手机号码后才能更改密码", Hint());
            Assert.Empty(Sent("change-password"));

            BindPhone(account);
            account.TextOldPassword.text = "secret9";
            Tap(account.ButtonChangePassword);
            // The server refuses the wrong current password and its message is shown. The
            // new-password fields keep their text, so only the old password has to be retyped.
            Assert.Equal("The current password is wrong.", Hint());
            Assert.Equal("secret2", account.TextNewPassword.text);

            account.TextOldPassword.text = "secret1";
            Tap(account.ButtonChangePassword);
            Assert.Equal("新密码已经设定，下次登录系统请使用新密码", Hint());
            // Success clears all three password fields.
            Assert.Equal(("", "", ""), (account.TextOldPassword.text, account.TextNewPassword.text, account.TextConfirmPassword.text));
            // Both attempts reached the server, in the order they were made.
            Assert.Equal(new[] { "secret9", "secret1" }, Sent("change-password").Select(r => r.Fields["currentpw"]));
        }

        // K4: kids
        [Fact]
        public void AKidIsAddedAndEditedAndBecomesTheGamesKid()
        {
            StartSdk();
            var account = Page<UIUserCenterComponentAccount>(OpenParentCenter(), 0);
            string changed = null;
            // The handler records name and face as "name/face" each time the kid changes, for
            // example "Ann/3".
            SGNetwork.OnKidChange += (name, face) => changed = name + "/" + face;

            account.TextKidName.text = "Ann";
            // Saving with a name but no face shows a hint, and the later Single() on my-kid shows
            // that no request was sent.
            Tap(account.ButtonSave);
            Assert.Equal("请选择儿童头像", Hint());
            account.ButtonSelectFace.onClick.Invoke();
            Assert.True(account.UISelectFace.activeSelf);
            account.ButtonFaces[2].onClick.Invoke();
            // Face button 2 picks sprite Kid3, and the face field is sent as "3", one more than
            // the button index; sex toggle 1 is sent as "2".
            Assert.Equal("Kid3", account.ImageSelectFace.sprite.name);
            account.ToggleSex[1].isOn = true;
            account.ButtonSelectBirthday.onClick.Invoke();
            // The birthday is sent as DateTime.ToShortDateString, so its text follows the current
            // culture.
            account.DatePicker.date = new DateTime(2019, 5, 4);
            account.ButtonDatePicker.onClick.Invoke();
            Tap(account.ButtonSave);

            GameServer.Request added = Sent("my-kid").Single();
            Assert.Equal(("Ann", "2", "3", new DateTime(2019, 5, 4).ToShortDateString()), (added.Fields["name"], added.Fields["sex"], added.Fields["face"], added.Fields["birthday"]));
            // A new kid's request carries no index field; the later edit sends index "0".
            Assert.False(added.Fields.ContainsKey("index"));
            // The saved kid becomes the game's kid at once: SGData and the OnKidChange handler
            // both see it.
            Assert.Equal(("Ann", "3", "Ann/3"), (SGData.KidName, SGData.KidFace, changed));
            Assert.Equal("Kid_Num_1", account.ImageKids[0].sprite.name);

            // With one kid saved, slot 2 is refused with a hint because kids must be added in
            // order; the edit that follows is sent with index "0".
            account.ButtonKids[2].onClick.Invoke();
            Assert.Equal("请依序增加儿童资料", Hint());
            account.TextKidName.text = "Anna";
            // Saving an existing kid asks first; only OK sends the request and switches the game's
            // kid.
            account.ButtonSave.onClick.Invoke();
            Assert.Equal("更新并选择这个小孩进行游戏?", SGMessageBox.Get.TextMessage.text);
            Tap(SGMessageBox.Get.ButtonOK);

            Assert.Equal("0", Sent("my-kid")[1].Fields["index"]);
            Assert.Equal(("Anna", "Anna/3"), (SGData.KidName, changed));
            Assert.Equal("Anna", account.TextKidName.text);

            // a boy after the girl: the sex toggles exclude each other
            account.ButtonKids[1].onClick.Invoke();
            account.TextKidName.text = "Ben";
            account.ButtonFaces[0].onClick.Invoke();
            // Tapping through the event system, rather than setting isOn, lets the toggle group
            // turn the other sex toggle off, so the request carries "1" and not "2".
            EventSystem.Tap(account.ToggleSex[0].gameObject);
            account.ButtonSelectBirthday.onClick.Invoke();
            account.ButtonDatePicker.onClick.Invoke();
            account.ButtonSave.onClick.Invoke();
            Tap(SGMessageBox.Get.ButtonOK);
            // The third my-kid request of the test.
            GameServer.Request boy = Sent("my-kid")[2];
            Assert.Equal(("Ben", "1"), (boy.Fields["name"], boy.Fields["sex"]));
        }

        // K4: help
        [Fact]
        public void FeedbackNeedsAReasonAndTextForOtherAndWaitsThirtySecondsBetweenSends()
        {
            StartSdk();
            var help = Page<UIUserCenterComponentHelp>(OpenParentCenter(), 3);
            // With no reason chosen, the submit is refused.
            Tap(help.ButtonSubmit);
            Assert.Equal("请选择您遇到的问题！", Hint());
            // Reason 5 is the one that also needs text; reason 0 is later sent without any.
            help.ToggleHelp[5].isOn = true;
            Tap(help.ButtonSubmit);
            Assert.Equal("请填写您要反馈的内容！", Hint());
            Assert.Empty(Sent("feedback"));

            help.InputContent.text = "The music stops";
            help.InputMail.text = "mum@example.com";
            Tap(help.ButtonSubmit);
            Assert.Equal("您的建议已成功提交，感谢您的支持！", Hint());
            GameServer.Request sent = Sent("feedback").Single();
            // The id is the reason's index as text, and the reason field carries that reason's
            // label.
            Assert.Equal(("5", "其它", "The music stops", "mum@example.com"), (sent.Fields["id"], sent.Fields["reason"], sent.Fields["question"], sent.Fields["contact"]));
            // A sent form is reset: the reason toggle is off and the text is empty.
            Assert.False(help.ToggleHelp[5].isOn);
            Assert.Equal("", help.InputContent.text);

            help.ToggleHelp[0].isOn = true;
            Tap(help.ButtonSubmit);
            // A second submit right after the first is refused as too frequent; after 30 s of
            // frames it goes through.
            Assert.Equal("您的操作过于频繁，请稍后再试！", Hint());
            Engine.Run(30f);
            Tap(help.ButtonSubmit);
            Assert.Equal(new[] { "5", "0" }, Sent("feedback").Select(r => r.Fields["id"]));
            // Reason 0 with no text sends no question field at all.
            Assert.False(Sent("feedback")[1].Fields.ContainsKey("question"));
        }

        // K4: news and about
        [Fact]
        public void TheNewsPageListsTheServersNewsAndAboutShowsTheVersion()
        {
            StartSdk();
            UIUserCenterComponent view = OpenParentCenter();
            var news = Page<UIUserCenterComponentNews>(view, 2);
            // The news request carries the game key.
            Assert.Equal("YOUR_GAME_KEY", Sent("news").Single().Fields["gamekey"]);

            UINewsComponent[] items = news.NewsAnchor.GetComponentsInChildren<UINewsComponent>();
            Assert.Equal(new[] { "Miffy's garden is open", "Draw with Miffy" }, items.Select(i => i.Title.text));
            // Each kind label is followed by the item's age in the relative-time format that
            // AfterTime produces.
            Assert.Equal(new[] { "Notice 3小时前", "Event 2天前" }, items.Select(i => i.Kind.text));
            Assert.Equal("Plant seeds and water them every day.", items[0].Content.text);
            Assert.False(items[0].RectBG.gameObject.activeSelf);
            Assert.False(items[1].DropdownIcon.activeSelf || items[1].ToggleContent.enabled);

            // Leaving the news page and coming back sends no second news request.
            view.PageToggles[1].isOn = true;
            view.PageToggles[2].isOn = true;
            Settle();
            Assert.Single(Sent("news"));

            var about = Page<UIUserCenterComponentAboutUs>(view, 4);
            // The version text comes from Application.version.
            Assert.Equal("版本号 : " + Application.version, about.TextVersion.text);
            // Switching to the about page hides the news panel.
            Assert.False(view.PanelNews.activeSelf);
        }

        // K4: closing
        [Fact]
        public void ClosingAsksFirstAndOkSavesTheSettingsAndHidesTheCenter()
        {
            StartSdk();
            UIUserCenterComponent view = OpenParentCenter();
            view.ButtonBack.onClick.Invoke();
            // Back alone only shows the confirmation.
            Assert.Equal("确定退出家长中心吗？", SGMessageBox.Get.TextMessage.text);
            SGMessageBox.Get.ButtonCancel.onClick.Invoke();
            Assert.True(UIUserCenter.Visible);
            // Cancel keeps the center open and writes no screen-time setting.
            Assert.False(PlayerPrefs.HasKey("RestTime_IsEveryDay"));

            Close(view);
            Assert.False(UIUserCenter.Visible);
            // OK writes the defaults: one rule for every day, with 15 minutes of play and 3 of
            // rest in slot TC0.
            Assert.Equal((1, 15, 3), (PlayerPrefs.GetInt("RestTime_IsEveryDay"), PlayerPrefs.GetInt("RestTime_TC0_PlayTime"), PlayerPrefs.GetInt("RestTime_TC0_RestTime")));
        }

        static void Choose(SGSlider slider, int point)
        {
            // The value is set first, and then a tap through the event system makes the slider act
            // on the new point.
            slider.PointSlider.value = point;
            EventSystem.Tap(slider.gameObject);
        }

        static void Choose(Dropdown dropdown, string time)
        {
            // The dropdown is opened and closed around the change as a player would do it;
            // FindIndex returns -1 when no option has the given text.
            dropdown.Show();
            dropdown.value = dropdown.options.FindIndex(o => o.text == time);
            dropdown.Hide();
        }

        // K5
        [Fact]
        public void ScreenTimeChosenForOneWeekdayIsSavedAndComesBackOnANewLaunch()
        {
            StartSdk();
            UIUserCenterComponent view = OpenParentCenter();
            var rules = view.PanelProtected.GetComponent<UIUserCenterComponentProtected>();
            // TogglePerDay is indexed from Monday, so today is (DayOfWeek + 6) % 7 and day is two
            // places later. On a Wednesday, DayOfWeek is 3, today is 2 and day is 4, which is
            // Friday; it is saved under TC5 because the keys count Monday 1 to Sunday 7.
            int day = ((int)DateTime.Now.DayOfWeek + 1) % 7;
            rules.TogglePeroid.isOn = true;
            // Switching to per-day rules selects today's toggle first.
            Assert.True(rules.TogglePerDay[((int)DateTime.Now.DayOfWeek + 6) % 7].isOn);
            rules.TogglePerDay[day].isOn = true;
            // Point 3 of the play slider is 60 minutes and point 4 is unlimited; point 2 of the
            // rest slider is saved as 15 minutes.
            Choose(rules.SliderPlayTime, 3);
            Choose(rules.SliderRestTime, 2);
            Assert.Equal(("60分钟", "不限"), (rules.SliderPlayTime.TextTime[3].text, rules.SliderPlayTime.TextTime[4].text));
            rules.ToggleSleepingEnable.isOn = true;
            Choose(rules.DropdownSleepStart, "20:30");
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The culture is changed before saving and changed again before the next launch, so
            // the saved sleep start must not depend on culture.
            CultureInfo.CurrentCulture = new CultureInfo("zh-TW");
            Close(view);

            // Only the chosen weekday's slot gets the new values; TC0, the every-day slot, keeps
            // its default of 15 minutes of play.
            Assert.Equal((0, 60, 15, 1), (PlayerPrefs.GetInt("RestTime_IsEveryDay"), PlayerPrefs.GetInt("RestTime_TC" + (day + 1) + "_PlayTime"), PlayerPrefs.GetInt("RestTime_TC" + (day + 1) + "_RestTime"), PlayerPrefs.GetInt("RestTime_BR_SleepingReminder")));
            Assert.Equal(15, PlayerPrefs.GetInt("RestTime_TC0_PlayTime"));

            Application.Quit();
            Relaunch();
            m_Sdk.Install();
            // the device language changed between the two launches
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            StartSdk();
            view = OpenParentCenter();
            rules = view.PanelProtected.GetComponent<UIUserCenterComponentProtected>();
            Assert.True(rules.TogglePeroid.isOn);
            // Selecting the same weekday on the new launch shows the saved slider points, sleep
            // switch and start time.
            rules.TogglePerDay[day].isOn = true;
            Assert.Equal((3f, 2f), (rules.SliderPlayTime.PointSlider.value, rules.SliderRestTime.PointSlider.value));
            Assert.True(rules.ToggleSleepingEnable.isOn);
            Assert.Equal("20:30", rules.DropdownSleepStart.options[rules.DropdownSleepStart.value].text);
            // Restores the culture that was current when the test began.
            CultureInfo.CurrentCulture = culture;
        }

        // K5
        [Fact]
        public void WhenThePlayTimeIsUpTheRestScreenCoversTheGameUntilTheRestTimeIsOver()
        {
            StartSdk();
            // Opening and closing the center once saves the defaults of 15 minutes of play and 3
            // of rest.
            Close(OpenParentCenter());
            // the next launch counts play time from the SDK start
            Application.Quit();
            Relaunch();
            m_Sdk.Install();
            StartSdk();

            // Play time runs in half-second steps: two seconds short of 15 minutes no rest has
            // started, and three seconds later it has.
            Engine.Run(15 * 60 - 2, 0.5f);
            Assert.False(SGRest.Visible);
            Engine.Run(3f);
            Assert.True(SGRest.Visible);
            // The remaining time reads as minutes and seconds with 02 or 03 minutes, and the
            // stored end of the rest lies 2.9 to 3.0 minutes ahead.
            Assert.Matches("^还剩下 0[23]:[0-5][0-9]$", SGRest.Get.TextRemain.text);
            Assert.InRange((Convert.ToDateTime(PlayerPrefs.GetString("RestTime_TC0_RestEnd")) - DateTime.Now).TotalMinutes, 2.9, 3.0);

            // a parent ends the rest behind the lock; then play time counts again
            SGRest.Get.ButtonClose.onClick.Invoke();
            Answer(UnityEngine.Object.FindObjectOfType<UIParentalLockComponent>());
            Assert.False(SGRest.Visible);
            // The next 15 minutes of play bring the rest back, and 3 more minutes end it without
            // the lock, after which the play-time count is still being invoked.
            Engine.Run(15 * 60 + 1, 0.5f);
            Assert.True(SGRest.Visible);
            Engine.Run(3 * 60 + 1, 0.5f);
            Assert.False(SGRest.Visible);
            Assert.True(UISingleton<SGTimer>.Get.IsInvoking("countPlayTime"));
        }

        // K5
        [Fact]
        public void AnUnlimitedPlayTimeNeverRests()
        {
            StartSdk();
            UIUserCenterComponent view = OpenParentCenter();
            // Point 4 is the unlimited play time. It is stored as 0, and two hours of frames show
            // no rest.
            Choose(view.PanelProtected.GetComponent<UIUserCenterComponentProtected>().SliderPlayTime, 4);
            Close(view);

            Assert.Equal(0, PlayerPrefs.GetInt("RestTime_TC0_PlayTime"));
            Engine.Run(2 * 60 * 60, 1f);
            Assert.False(SGRest.Visible);
        }

        // TRestTime: one setting for every day, or the setting of today's weekday (Monday 1 ... Sunday 7)
        [Fact]
        public void TheRulesOfTodayAreTheEveryDayOnesOrThoseOfTodaysWeekday()
        {
            // Built with true, the rules use slot 0 for every day.
            var rules = new TRestTime(true);
            Assert.Same(rules.TimeControl[0], rules.NowTimeControl);

            rules.IsEveryday = false;
            // DayOfWeek maps Monday 1 to Saturday 6 directly, and Sunday, which is 0 there,
            // becomes 7.
            int today = DateTime.Now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)DateTime.Now.DayOfWeek;
            Assert.Same(rules.TimeControl[today], rules.NowTimeControl);
            var control = new TTimeControl();
            // The setter writes today's slot, not the every-day slot 0.
            rules.NowTimeControl = control;
            Assert.Same(control, rules.TimeControl[today]);
            Assert.NotSame(control, rules.TimeControl[0]);
        }

        [Theory]
        [InlineData(0, "1minute(s) ago")]
        [InlineData(59, "59minute(s) ago")]
        [InlineData(60, "1hour(s) ago")]
        [InlineData(24 * 60 - 1, "23hour(s) ago")]
        [InlineData(24 * 60, "1day(s) ago")]
        [InlineData(30 * 24 * 60 - 1, "29day(s) ago")]
        [InlineData(30 * 24 * 60, "1month(s) ago")]
        [InlineData(365 * 24 * 60 - 1, "12month(s) ago")]
        [InlineData(365 * 24 * 60, "1year(s) ago")]
        public void AfterTimeCountsWholeUnitsBack(int minutes, string text)
        {
            SGTextConst.InitText();
            // The extra second puts the time just past the given minutes, and the result counts
            // whole units down, never below 1. For example, 0 minutes gives 1 minute, 59 stays in
            // minutes and 60 switches to hours. A month is 30 days and a year 365, so 365 days
            // less a minute is 364.99 / 30 = 12.2, shown as 12 months.
            Assert.Equal(text, SGTextConst.AfterTime(DateTime.Now.AddMinutes(-minutes).AddSeconds(-1)));
        }

        // SGNetwork: an answer the server refuses ({err:...}) changes nothing and shows nothing
        [Fact]
        public void ARequestOutsideASessionIsRefusedAndChangesNothing()
        {
            StartSdk();
            string kid = SGData.KidName;
            // The kid request is sent directly, without opening the parent center, so no
            // loginbytoken session exists for it.
            UISingleton<SGNetwork>.Get.SendMyKid("Bob", "1", "2020-01-01", "2", -1);
            Settle();

            // The request still reaches the server once; the refusal leaves the kid's name as it
            // was and shows no hint.
            Assert.Single(Sent("my-kid"));
            Assert.Equal(kid, SGData.KidName);
            Assert.Null(Hint());
        }
    }
}
