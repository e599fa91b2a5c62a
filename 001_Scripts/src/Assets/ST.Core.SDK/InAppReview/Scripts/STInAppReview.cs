/*
 * Decides whether to show the In App Review dialog and shows it at most once per component
 * instance. Awake publishes the component through the static instance and records whether the user
 * has purchased, refreshing that record whenever the app resumes. TryShowInAppReview combines
 * remote config values, session metrics from STAppMetrics and the recorded purchase state, then
 * calls the Android wrapper.
 */
using System;
using UnityEngine;

public class STInAppReview : MonoBehaviour
{
    const bool _sIsPurchaseRequiredDefault = true;
    const int _sMinRunsDefault = 3;
    const float _sMinTimeInAppDefault = 180f;

    /// <summary>
    /// Unknown holds only until Awake runs UpdatePurchaseState; after that the state is one of the
    /// other two.
    /// </summary>
    enum PurchaseState
    {
        Unknown,
        PurchasesMade,
        NoPurchasesMade,
    }

    PurchaseState _purchaseState = PurchaseState.Unknown;

    public static STInAppReview instance { get { return _instance; } }
    static STInAppReview _instance;

    bool _hasShownInAppReview;

    /// <summary>
    /// Call to validate criteria and attempt to display in app review if possible.
    /// </summary>
    public void TryShowInAppReview()
    {
        if (CanShowInAppReview())
        {
            ShowInAppReview();
            // Set only after a show and kept only in memory, so a new instance of the component
            // starts over.
            _hasShownInAppReview = true;
        }
    }

    void Awake()
    {
        _instance = this;
        UpdatePurchaseState();
    }

    private void OnApplicationPause(bool isPaused)
    {
        if (isPaused)
        {
            return;
        }

        UpdatePurchaseState();
    }

    bool CanShowInAppReview()
    {
        if (!STRemoteConfig.instance.isReady || _hasShownInAppReview)
        {
            return false;
        }

        // Only the Enabled key is mandatory; missing other keys fall back to the constants above,
        // so with no MinimumRuns key and sessionCount 2 the check fails because 2 < 3.
        if (!STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.Enabled"))
        {
            return false;
        }

        bool isEnabled;
        bool isPurchaseRequired;
        int minLaunches;
        float minTimeInApp;

        try
        {
            isEnabled = STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.Enabled"].ToLower() == "true";
            isPurchaseRequired = STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.PurchaseRequired") ? STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.PurchaseRequired"].ToLower() == "true" : _sIsPurchaseRequiredDefault;
            // These float parses use the thread's current culture; any exception is logged and the
            // dialog is not shown.
            minLaunches = STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.MinimumRuns") ? (int)float.Parse(STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.MinimumRuns"]) : _sMinRunsDefault;
            minTimeInApp = STRemoteConfig.instance.configVars.ContainsKey("Common.Marketing.InAppReview.MinimumRunTimeS") ? float.Parse(STRemoteConfig.instance.configVars["Common.Marketing.InAppReview.MinimumRunTimeS"]) : _sMinTimeInAppDefault;
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
            return false;
        }

        if (!isEnabled || (STAppMetrics.instance.sessionDuration < minTimeInApp) || (STAppMetrics.instance.sessionCount < minLaunches))
        {
            return false;
        }

        /// Purchase is not required so return early.
        if (!isPurchaseRequired)
        {
            return true;
        }

        // When a purchase is required, both Unknown and NoPurchasesMade block the dialog.
        return _purchaseState == PurchaseState.PurchasesMade;
    }

    private void UpdatePurchaseState()
    {
        _purchaseState = HasUserMadePurchase() ? PurchaseState.PurchasesMade : PurchaseState.NoPurchasesMade;
    }

#region Wrappers for Android calls

    static void ShowInAppReview()
    {
        STInAppReview_Android.ShowInAppReviewDialog();
    }

    static bool HasUserMadePurchase()
    {
        return STInAppReview_Android.HasUserMadePurchase();
    }

#endregion
}
