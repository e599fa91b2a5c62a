using UnityEngine;

/// <summary>
/// Static hooks that STInAppReview routes its review and purchase queries through.
/// </summary>
public class STInAppReview_Android
{
    /// <summary>
    /// Attempts to show the native In App Review dialog.
    /// </summary>
    public static void ShowInAppReviewDialog()
    {
        Debug.LogWarning("ShowNativeInAppReview() - Not implemented!");
    }

    /// <summary>
    /// Checks if the user has made any purchases.
    /// </summary>
    public static bool HasUserMadePurchase()
    {
        Debug.LogWarning("HasUserMadePurchase() - Not implemented!");

        return false;
    }
}
