/*
 * Displays on a UI text how far the app is from meeting the In App Review conditions, using the
 * same remote config keys and STAppMetrics values as STInAppReview. Start checks
 * _isInAppReviewEnabled on the STUtils component of the object named STUtils. When it is set,
 * Start runs a coroutine that waits for remote config, polls each frame until the four keys exist,
 * parses them and reports the first unmet condition. TryShowInAppReviewDialog only forwards to
 * STInAppReview, whose checks are independent of this display.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Demo_InAppReview : MonoBehaviour
{
    public Text _textBlock;

    /// <summary>
    /// Attempts to show the In App Review dialog, if certain criteria is matched.
    /// </summary>
    public void TryShowInAppReviewDialog()
    {
        STInAppReview.instance.TryShowInAppReview();
    }

    void Start()
    {
        var utils = GameObject.Find("STUtils").GetComponent<STUtils>();
        if (utils._isInAppReviewEnabled)
        {
            _textBlock.text = "Waiting for remote config...";
            // Wait until remote config isReady before we can check for feature toggle, etc.
            StartCoroutine(GetIapStatus());
        }
        else
        {
            _textBlock.text = "In App Review disabled in editor";
        }
    }

    private IEnumerator GetIapStatus()
    {
        while (!STRemoteConfig.instance.isReady)
        {
            yield return null;
        }

        // Loops every frame while any of the four keys is missing, so the coroutine never moves on
        // if the config lacks one; STInAppReview instead falls back to defaults for all but
        // Enabled.
        while (!STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.Enabled") ||
            !STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.PurchaseRequired") ||
            !STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.MinimumRuns") ||
            !STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.MinimumRunTimeS"))
        {
            _textBlock.text = "Local remoteconfig.xml does not contain required vars.";
            yield return null;
        }

        bool isPurchaseRequired;
        bool isEnabled;
        int minLaunches;
        float minTimeInApp;

        try
        {
            isPurchaseRequired = STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.PurchaseRequired"].ToLower() == "true";
            isEnabled = STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.Enabled"].ToLower() == "true";
            // Parsed as float and then cast, so a value of 3.9 truncates to 3; the invariant
            // culture keeps '.' as the decimal separator in every locale.
            minLaunches = (int)float.Parse(STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.MinimumRuns"], System.Globalization.CultureInfo.InvariantCulture);
            minTimeInApp = float.Parse(STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.MinimumRunTimeS"], System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (System.Exception exception)
        {
            _textBlock.text = "Error parsing remoteconfig.xml values.";
            Debug.LogException(exception);
            yield break;
        }

        if (!isEnabled)
        {
            _textBlock.text = "In App Review disabled in remote config";
            yield break;
        }
        
        // Ends rather than waiting: with MinimumRuns 3 and sessionCount 1 the text reads "2 more
        // sessions required to show review" and is not updated again.
        if (minLaunches > STAppMetrics.instance.sessionCount)
        {
            _textBlock.text = string.Format("{0} more sessions required to show review", minLaunches - STAppMetrics.instance.sessionCount);
            yield break;
        }
        
        // Refreshes the countdown every frame until the session is long enough; with 180 required
        // and 42.5 elapsed it shows 137.5.
        while (minTimeInApp > STAppMetrics.instance.sessionDuration)
        {
            _textBlock.text = string.Format("{0}\nmore seconds until showing app rate dialog", minTimeInApp - STAppMetrics.instance.sessionDuration);
            yield return null;
        }

        if (isPurchaseRequired)
        {
            _textBlock.text = "Can Show Dialog if purchase has been made.";
        }
        else
        {
            _textBlock.text = "Can Show Dialog";
        }
    }
}
