/*
 * Tests the demo's in-app review gating by running the demo scene in a simulated engine and
 * reading the verdict the demo writes into its Text. A test can first write a remoteconfig.xml
 * into its own Resources folder, then call Launch one or more times, with Relaunch between
 * launches. Across relaunches the session count accumulates, but the run-time clock starts over.
 * Shown dialogs are counted through the log line the review call emits. The last test checks
 * ServiceUpdater's per-frame updating on its own.
 */
using System;
using System.IO;
using System.Linq;
using PriveTec;
using PriveTec.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class InAppReviewTests : World
    {
        /// <summary>
        /// ReviewDialogsShown counts log entries equal to this message, and each one is taken as
        /// one review dialog.
        /// </summary>
        const string ReviewDialog = "ShowNativeInAppReview() - Not implemented!";
        /// <summary>
        /// Suffix of the verdict while the minimum run time is pending; the number before it is the
        /// seconds still needed.
        /// </summary>
        const string MoreSeconds = "\nmore seconds until showing app rate dialog";

        /// <summary>
        /// Demo component from the latest Launch; tests call TryShowInAppReviewDialog on it.
        /// </summary>
        Demo_InAppReview m_Demo;

        /// <summary>
        /// RemoteConfig writes into this folder, and Launch registers it for resource loads.
        /// </summary>
        string ResourcesFolder { get { return Path.Combine(PersistentPath, "Resources"); } }

        /// <summary>One launch of the demo scene (with this test's Resources folder, searched before the build's): the SDK's "STUtils" object and the demo with its text, then the first frame.</summary>
        Text Launch(bool inAppReviewEnabled = true)
        {
            // When no remoteconfig.xml was written here, loads fall back to the build's resources,
            // which the shipped-config test relies on.
            Resources.TestRoots.Add(ResourcesFolder);
            Text text = null;
            Engine.Build(() =>
            {
                // Set inside Build, before the first frame, so the SDK object's setup sees it;
                // false leaves the object without an STInAppReview component.
                Make<STUtils>("STUtils")._isInAppReviewEnabled = inAppReviewEnabled;
                text = Make<Text>("Verdict");
                m_Demo = Make<Demo_InAppReview>("Demo");
                m_Demo._textBlock = text;
            });
            // One frame lets the demo compute its first verdict before the Text is returned and
            // read.
            Engine.Step();
            return text;
        }

        /// <summary>The local remoteconfig.xml this test's launches read.</summary>
        void RemoteConfig(bool enabled, bool purchaseRequired, int minimumRuns, float minimumRunTimeS)
        {
            Directory.CreateDirectory(ResourcesFolder);
            // Each call overwrites the whole file, so a later launch sees only the newest values.
            File.WriteAllText(Path.Combine(ResourcesFolder, "remoteconfig.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<RemoteConfig>\n" +
                "  <Var Key=\"Common.Marketing.InAppReview.Enabled\">" + (enabled ? "true" : "false") + "</Var>\n" +
                "  <Var Key=\"Common.Marketing.InAppReview.PurchaseRequired\">" + (purchaseRequired ? "True" : "False") + "</Var>\n" +
                "  <Var Key=\"Common.Marketing.InAppReview.MinimumRuns\">" + minimumRuns + "</Var>\n" +
                "  <Var Key=\"Common.Marketing.InAppReview.MinimumRunTimeS\">" + minimumRunTimeS + "</Var>\n" +
                "</RemoteConfig>\n");
        }

        int ReviewDialogsShown()
        {
            // Counts over the whole Debug.Logs list, so a repeated review call changes the result
            // only if it logs the message again.
            return Debug.Logs.Count(l => l.message == ReviewDialog);
        }

        [Fact]
        public void ShippedConfigWaitsThreeSessionsAndThreeMinutesThenStillNeedsAPurchase()
        {
            Text text = Launch();
            // The first launch counts as session 1, so "2 more" means the shipped config requires
            // 3 runs.
            Assert.Equal("2 more sessions required to show review", text.text);

            Relaunch();
            Launch();
            Relaunch();
            text = Launch();
            // After the third launch the session minimum is met, and only the 180 s run-time
            // minimum remains.
            Assert.Equal("180" + MoreSeconds, text.text);

            // 181 s passes the 180 s minimum by one second.
            Engine.Run(181f);
            Assert.Equal("Can Show Dialog if purchase has been made.", text.text);

            m_Demo.TryShowInAppReviewDialog();
            // The purchase check is not implemented here, so no review dialog follows.
            Assert.Contains(Debug.Logs, l => l.message == "HasUserMadePurchase() - Not implemented!");
            Assert.Equal(0, ReviewDialogsShown());
        }

        [Fact]
        public void ReviewIsOffWhenTheSdkObjectOrTheRemoteConfigDisablesIt()
        {
            RemoteConfig(true, false, 0, 0f);
            Text text = Launch(false);
            Assert.Equal("In App Review disabled in editor", text.text);
            // With the SDK object's flag off, the review component is never added.
            Assert.Null(GameObject.Find("STUtils").GetComponent<STInAppReview>());

            Relaunch();
            RemoteConfig(false, false, 0, 0f);
            text = Launch();
            Assert.Equal("In App Review disabled in remote config", text.text);
            m_Demo.TryShowInAppReviewDialog();
            Assert.Equal(0, ReviewDialogsShown());
        }

        [Fact]
        public void WithoutAPurchaseRequiredTheReviewShowsAtMostOnce()
        {
            RemoteConfig(true, false, 0, 0f);
            Text text = Launch();
            Assert.Equal("Can Show Dialog", text.text);
            m_Demo.TryShowInAppReviewDialog();
            m_Demo.TryShowInAppReviewDialog();
            // The second call logs nothing, so the dialog appears once.
            Assert.Equal(1, ReviewDialogsShown());
        }

        [Fact]
        public void SessionsAreCountedPerLaunchUpToTheMinimumRuns()
        {
            RemoteConfig(true, false, 2, 0f);
            Text text = Launch();
            Assert.Equal("1 more sessions required to show review", text.text);
            m_Demo.TryShowInAppReviewDialog();
            Assert.Equal(0, ReviewDialogsShown());

            Relaunch();
            text = Launch();
            Assert.Equal("Can Show Dialog", text.text);
            m_Demo.TryShowInAppReviewDialog();
            Assert.Equal(1, ReviewDialogsShown());
        }

        [Fact]
        public void TheCurrentSessionMustLastTheMinimumRunTime()
        {
            RemoteConfig(true, false, 0, 30f);
            Text text = Launch();
            Assert.Equal("30" + MoreSeconds, text.text);

            Engine.Run(20f);
            Assert.EndsWith(MoreSeconds, text.text);
            // After 20 of 30 s about 10 s remain; the parsed number before the newline may be off
            // by a frame step, hence 9.9 to 10.1.
            Assert.InRange(float.Parse(text.text.Substring(0, text.text.IndexOf('\n'))), 9.9f, 10.1f);
            m_Demo.TryShowInAppReviewDialog();
            Assert.Equal(0, ReviewDialogsShown());

            Engine.Run(10.1f);
            Assert.Equal("Can Show Dialog", text.text);
            m_Demo.TryShowInAppReviewDialog();
            Assert.Equal(1, ReviewDialogsShown());

            Relaunch();
            text = Launch();
            // A new launch restarts the run-time count, even after the dialog was shown.
            Assert.Equal("30" + MoreSeconds, text.text);
        }

        class FrameCounter : IUpdatable
        {
            public int Frames;
            public void Update() { Frames++; }
        }

        [Fact]
        public void ServiceUpdaterUpdatesEachAddedUpdatableEveryFrameUntilRemoved()
        {
            var first = new FrameCounter();
            var second = new FrameCounter();
            ServiceUpdater.Instance.Add(first);
            ServiceUpdater.Instance.Add(second);

            Engine.Step();
            Engine.Step();
            Engine.Step();
            // Removed after three frames, so first stays at 3 while second reaches 5.
            ServiceUpdater.Instance.Remove(first);
            Engine.Step();
            Engine.Step();

            Assert.Equal(3, first.Frames);
            Assert.Equal(5, second.Frames);
        }
    }
}
