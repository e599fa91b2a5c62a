/*
 * Checks the game's side of the SDK. Booting loads scenes, signs in, fetches the product list and
 * asks the server for the licence record, while purchases, restores, texts, screenshots and raw
 * callback events are driven directly. Boot registers a scene order whose first scene builds a
 * GameLoader, and RunUntil waits on frames for the asynchronous results. Raw events go as JSON
 * through SendMessage to the callback object, and Entity records what the callback forwards to a
 * callback entity. Checks read SGData, IAPManager, PlayerPrefs, Debug.Logs, m_Sdk and the requests
 * on m_Server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using RENNOTIA;
using SGSdk;
using SGServer;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SdkTests : SdkWorld
    {
        static void Boot()
        {
            // Scene 0 must be Boot, since LoadScene(0) loads it and its registered builder creates
            // the GameLoader that starts the game; Intro is the scene the tests wait for.
            SceneManager.SetBuildScenes("Boot", "Intro", "MiffysDay");
            SceneManager.RegisterSceneBuilder("Boot", () => new GameObject("GameLoader").AddComponent<GameLoader>());
            SceneManager.LoadScene(0);
        }

        // Frames until the condition holds; HTTP answers arrive between frames.
        static bool RunUntil(Func<bool> condition, float seconds = 30f)
        {
            return Engine.RunUntil(() => WWW.WaitAll() && condition(), seconds);
        }

        static List<SGUProduct> Products()
        {
            // The product list lives in a non-public field, which is read by name and cast to its
            // list type.
            return (List<SGUProduct>)Get(SGUSDKCallback.Instance, "mProductList");
        }

        static bool Logged(string message)
        {
            // A prefix match with ordinal comparison, so a log line only needs to begin with
            // message.
            return Debug.Logs.Any(l => l.message.StartsWith(message, StringComparison.Ordinal));
        }

        static void SendToSdkCallback(string method, string json)
        {
            // SendMessage calls the named method on the callback object at once.
            GameObject.Find("(sgutil_callback)").SendMessage(method, json);
        }

        // An SGUCallbackEntity of the test's own: the calls that the SDK makes on it.
        public class Entity : DispatchProxy
        {
            /// <summary>
            /// One entry per call, in call order, with the method name and its arguments.
            /// </summary>
            public readonly List<(string method, object[] args)> Calls = new List<(string, object[])>();
            /// <summary>
            /// Each call is recorded and answered with null.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) { Calls.Add((method.Name, args)); return null; }
        }

        // K1
        [Fact]
        public void BootLogsInFetchesProductsChecksTheLicenceAndLoadsTheNextSceneAndALogoutLogsInAgain()
        {
            Boot();
            // Reaching Intro means the loader has finished its startup work.
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Intro"));

            Assert.True(SGData.IsInit && SGData.IsLogin);
            Assert.Equal((m_Sdk.OpenID, m_Sdk.Token, m_Sdk.SessionID), (SGData.OpenID, SGData.Token, SGData.SessionID));
            Assert.Equal("com.privetec.miffy.unlockcorecontent", Products().Single().ProductID);
            // The licence record is the only request the game server received during boot.
            Assert.Equal("gamerecord", m_Server.Received.Single().Path);

            string session = SGData.SessionID;
            SGU.Logout();
            // After a logout the game signs in again, with a new session from the fake SDK.
            Assert.True(RunUntil(() => SGData.IsLogin && SGData.SessionID != session));
            Assert.Equal(m_Sdk.SessionID, SGData.SessionID);
        }

        // K1
        [Fact]
        public void OffAndroidTheSdkIsNotTheAndroidOne()
        {
            RuntimePlatform platform = Application.platform;
            // The platform is changed only for this test and is put back in finally even if an
            // assertion fails.
            Application.platform = RuntimePlatform.WindowsPlayer;
            try
            {
                Boot();
                Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Intro"));
                Assert.Equal("?", SGU.GetChannelName());
            }
            finally
            {
                Application.platform = platform;
            }
        }

        // K1
        [Fact]
        public void AFailedLoginIsTriedAgainUntilItSucceeds()
        {
            // With no network for 2.5 s of frames, the login fails at least twice, so failures are
            // retried; once the network is back, the boot goes on to Intro.
            Application.internetReachability = NetworkReachability.NotReachable;
            Boot();
            Engine.Run(2.5f);
            Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

            Assert.False(SGData.IsLogin);
            Assert.True(Debug.Logs.Count(l => l.message == "OnLogin, result:RESULT_FAIL, account is null:True") >= 2);
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Intro"));
            Assert.Equal(m_Sdk.OpenID, SGData.OpenID);
        }

        // K2
        [Fact]
        public void TheLicenceCheckSendsGameKeyAndOpenIdAndItsRefusalKeepsTheContentLocked()
        {
            Boot();
            // Waits for the log line the game writes while it waits for the licence answer, then
            // inspects the single request.
            Assert.True(RunUntil(() => Logged("waitGameRecord")));

            GameServer.Request record = m_Server.Received.Single();
            Assert.Equal("gamerecord", record.Path);
            Assert.Equal(("YOUR_GAME_KEY", m_Sdk.OpenID), (record.Fields["GameKey"], record.Fields["OpenID"]));
            Assert.Equal("YOUR_GAME_KEY", SGData.GameKey);
            // A refused record leaves the content locked and writes no unlock key.
            Assert.False(IAPManager.FreemiumUnlocked);
            Assert.False(PlayerPrefs.HasKey(PlayerPrefKeys.UnlockCoreContent));
        }

        // The store panel and the information dialog of the game's scene.
        static (Button buy, Text dialog) StoreScene()
        {
            Button buy = null;
            Text dialog = null;
            // Objects are made inside Engine.Build and handed out through the captured locals.
            Engine.Build(() =>
            {
                buy = Make<Button>("Buy");
                // The inner Set's result is the target of the outer Set, so both buttons are set
                // in one chain.
                Set(Set(Make<IAPView>("IAPView"), "m_buttonBuy", buy), "m_buttonClose", Make<Button>("Close"));
                dialog = Make<Text>("Message");
                // The dialog manager gets the Text that the test later reads.
                Make<InformationDialogManager>("InformationDialog").text = dialog;
            });
            return (buy, dialog);
        }

        // K3
        [Fact]
        public void AnUnpaidPurchaseUnlocksNothingAndAPaidOneIsDeliveredAndUnlocks()
        {
            Boot();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Intro" && Products().Count > 0));
            (Button buy, Text dialog) = StoreScene();
            int unlocked = 0;
            IAPManager.Instance.OnUnlockedFreemium += () => unlocked++;

            buy.onClick.Invoke();
            // Without PayNextPurchase the fake SDK's payment fails, and ten seconds of frames show
            // the failure log and no unlock.
            Engine.Run(10f);
            Assert.True(Logged("#### OnPay: resultCode=RESULT_FAIL ####"));
            Assert.False(IAPManager.FreemiumUnlocked);

            // Only the next purchase is paid, and its order reaches the delivered state before the
            // content unlocks.
            m_Sdk.PayNextPurchase();
            buy.onClick.Invoke();
            Assert.True(RunUntil(() => IAPManager.FreemiumUnlocked));

            Assert.True(Logged("OnOrderState, resultCode:RESULT_ITEM, state:delivered"));
            // The unlock event fires once, and the dialog shows the localised restore-success
            // text.
            Assert.Equal(1, unlocked);
            Assert.Equal(LocalisationManager.Instance.GetText("IAP/RESTORE_PURCHASES_SUCCEEDED_MESSAGE"), dialog.text);
            // The unlock key is still 1 after a relaunch, so it was saved.
            Relaunch();
            Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefKeys.UnlockCoreContent));
        }

        // K3
        [Fact]
        public void ARestoreUnlocksOnlyWhenTheAccountHasAPaidPurchase()
        {
            Boot();
            Assert.True(RunUntil(() => Products().Count > 0));
            // Before any purchase, a restore unlocks nothing.
            SGU.RunExtMethod("Restore", string.Empty);
            Engine.Run(1f);
            Assert.False(IAPManager.FreemiumUnlocked);

            m_Sdk.PayNextPurchase();
            SGUSDKCallback.Instance.Buy();
            Assert.True(RunUntil(() => IAPManager.FreemiumUnlocked));

            // the game is installed again: its data is gone, the account keeps its purchase
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
            Relaunch();
            m_Sdk.Install();
            Boot();
            Assert.True(RunUntil(() => SceneManager.GetActiveScene().name == "Intro"));
            StoreScene();
            int unlocked = 0;
            IAPManager.Instance.OnUnlockedFreemium += () => unlocked++;

            // Restore answers RESULT_ASYNC at once; the unlock arrives later through the frames,
            // exactly once.
            Assert.Equal(SGUResult.RESULT_ASYNC, SGU.RunExtMethod("Restore", string.Empty).resultCode);
            Assert.True(RunUntil(() => IAPManager.FreemiumUnlocked));
            Assert.Equal(1, unlocked);
            Relaunch();
            Assert.Equal(1, PlayerPrefs.GetInt(PlayerPrefKeys.UnlockCoreContent));
        }

        // K6
        [Theory]
        [InlineData(SystemLanguage.ChineseTraditional, "我的帳號")]
        [InlineData(SystemLanguage.ChineseSimplified, "我的帐号")]
        [InlineData(SystemLanguage.Chinese, "我的帐号")]
        [InlineData(SystemLanguage.English, "My Account")]
        [InlineData(SystemLanguage.German, "My Account")]
        public void SdkTextsAreInTheSystemLanguage(SystemLanguage language, string text)
        {
            // Texts are chosen at InitText from Application.systemLanguage. Traditional Chinese
            // has its own text, plain Chinese gets the simplified one, and other languages, German
            // included, fall back to English.
            Application.systemLanguage = language;
            SGTextConst.InitText();
            Assert.Equal(text, SGTextConst.S(1002));
        }

        // K6
        [Fact]
        public void TheChinaVersionSpeaksSimplifiedChineseAnUnknownIdShowsItselfAndAfterTimeCountsBack()
        {
            SGTextConst.InitText();
            // An id with no text returns the id as a string.
            Assert.Equal("9999", SGTextConst.S(9999));
            Assert.Equal("5minute(s) ago", SGTextConst.AfterTime(DateTime.Now.AddMinutes(-5)));
            // Only whole units count: 3.5 hours is 3 hours, 65 days is 65 / 30 = 2.2, so 2 months,
            // and 400 days is 1 year.
            Assert.Equal("3hour(s) ago", SGTextConst.AfterTime(DateTime.Now.AddHours(-3.5)));
            Assert.Equal("2month(s) ago", SGTextConst.AfterTime(DateTime.Now.AddDays(-65)));
            Assert.Equal("1year(s) ago", SGTextConst.AfterTime(DateTime.Now.AddDays(-400)));

            // After SGUInitialize the texts are simplified Chinese, and 1.5 days reads as 1 day.
            SGUSDKCallback.Instance.SGUInitialize();
            Assert.Equal("我的帐号", SGTextConst.S(1002));
            Assert.Equal("1天前", SGTextConst.AfterTime(DateTime.Now.AddDays(-1.5)));
        }

        // K8
        [Fact]
        public void AScreenshotIsWrittenUnderThePersistentFolder()
        {
            SGUSDKCallback.Instance.DoScreenShot();

            var image = new Texture2D(2, 2);
            // LoadImage decodes the file and resizes the texture, so the 2 by 2 size given first
            // is replaced by the screenshot's size.
            Assert.True(image.LoadImage(File.ReadAllBytes(Path.Combine(PersistentPath, "ScreenShot"))));
            Assert.Equal((Screen.width, Screen.height), (image.width, image.height));
        }

        // SGUCallback.OnMessage: the SDK's event codes
        [Fact]
        public void ALoginEventSetsTheAccountAndSelectedKidAndLogsTheGameIn()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // KidIndex 1 picks Children[1], so the kid's name is the second child's.
            SendToSdkCallback("OnMessage", "{\"Code\":201,\"Data\":{\"OpenID\":\"o7\",\"SessionID\":\"s7\",\"Token\":\"t7\",\"KidIndex\":1,\"KidFace\":\"3\",\"Children\":[{\"Name\":\"Ann\"},{\"Name\":\"Bob\"}]}}");

            Assert.Equal(("o7", "s7", "t7"), (SGData.OpenID, SGData.SessionID, SGData.Token));
            Assert.Equal((1, "3", "Bob"), (SGData.KidIndex, SGData.KidFace, SGData.KidName));
            Assert.True(SGData.IsLogin);
            // The login also sends a game request carrying the new OpenID.
            Assert.True(RunUntil(() => m_Server.Received.Any(r => r.Fields["OpenID"] == "o7")));
        }

        [Fact]
        public void AKidEventSelectsTheKidAndKeepsTheAccount()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // A kid event changes only the kid; with no earlier login, the OpenID stays null.
            SendToSdkCallback("OnMessage", "{\"Code\":801,\"Data\":{\"OpenID\":\"o7\",\"KidIndex\":0,\"KidFace\":\"2\",\"Children\":[{\"Name\":\"Ann\"}]}}");

            Assert.Equal((0, "2", "Ann"), (SGData.KidIndex, SGData.KidFace, SGData.KidName));
            Assert.Null(SGData.OpenID);
            Assert.False(SGData.IsLogin);
        }

        [Fact]
        public void TheInitEventLogsIn()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // The init event starts a login at the fake SDK, which then has a session.
            SendToSdkCallback("OnMessage", "{\"Code\":101}");

            Assert.True(SGData.IsInit);
            Assert.NotNull(m_Sdk.SessionID);
        }

        [Fact]
        public void TheLogoutEventClearsTheAccountAndLogsInAgain()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            SendToSdkCallback("OnMessage", "{\"Code\":201,\"Data\":{\"OpenID\":\"o7\",\"SessionID\":\"s7\",\"KidIndex\":1,\"KidFace\":\"3\"}}");
            SendToSdkCallback("OnMessage", "{\"Code\":1601}");

            // Logout resets the account and kid fields to empty strings and 0, and a new login
            // follows.
            Assert.Equal(("", "", "", 0), (SGData.OpenID, SGData.SessionID, SGData.KidFace, SGData.KidIndex));
            Assert.False(SGData.IsLogin);
            Assert.True(RunUntil(() => SGData.IsLogin));
            Assert.Equal(m_Sdk.OpenID, SGData.OpenID);
        }

        [Fact]
        public void TheProductAndTreasureListEventsHandOnEveryItem()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // Message is itself a JSON string inside the event's JSON; a second message that is
            // not a list leaves the first list in place.
            SendToSdkCallback("OnMessage", "{\"Code\":2501,\"Message\":\"{\\\"products\\\":[{\\\"ProductID\\\":\\\"a\\\",\\\"Price\\\":1.5},{\\\"ProductID\\\":\\\"b\\\"}]}\"}");
            SendToSdkCallback("OnMessage", "{\"Code\":2501,\"Message\":\"not a list\"}");

            Assert.Equal(new[] { "a", "b" }, Products().Select(p => p.ProductID));
            Assert.Equal(1.5f, Products()[0].Price);

            SGUCallbackEntity entity = DispatchProxy.Create<SGUCallbackEntity, Entity>();
            GameObject.Find("(sgutil_callback)").GetComponent<SGUCallback>().initialize(entity);
            // OnTreasureList receives the treasure as its second argument.
            SendToSdkCallback("OnMessage", "{\"Code\":2601,\"Message\":\"{\\\"treasures\\\":[{\\\"Name\\\":\\\"star\\\",\\\"Value\\\":3}]}\"}");
            var treasure = (SGUTreasure)((Entity)entity).Calls.Single(c => c.method == "OnTreasureList").args[1];
            Assert.Equal(("star", 3), (treasure.Name, treasure.Value));
        }

        [Fact]
        public void AnUnknownEventOrBrokenMessageChangesNothing()
        {
            SGUSDKCallback.Instance.SGUInitialize();
            // Event 1801 is answered with OnExtMethod RESULT_OK in the log, and text that is not
            // JSON changes no login, unlock or account state.
            SendToSdkCallback("OnMessage", "{\"Code\":1801,\"Message\":\"my account\"}");
            SendToSdkCallback("OnMessage", "not json");

            Assert.True(Logged("OnExtMethod, result:RESULT_OK"));
            Assert.False(SGData.IsLogin || IAPManager.FreemiumUnlocked);
            Assert.Null(SGData.OpenID);
        }
    }
}
