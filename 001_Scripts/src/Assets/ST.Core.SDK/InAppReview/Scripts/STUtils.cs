using PriveTec.Core;
using UnityEngine;

/// <summary>
/// The ST SDK's scene object: starts the remote config and the app metrics once per launch, and the in app review when it is enabled.
/// </summary>
public class STUtils : MonoBehaviour
{
    public bool _isInAppReviewEnabled;

    void Awake()
    {
        if (STRemoteConfig.instance == null)
        {
            ServiceContainer.AddService(new STRemoteConfig());
        }

        if (STAppMetrics.instance == null)
        {
            STAppMetrics appMetrics = new STAppMetrics();
            ServiceContainer.AddService(appMetrics);
            ServiceUpdater.Instance.Add(appMetrics);
        }

        if (_isInAppReviewEnabled)
        {
            gameObject.AddComponent<STInAppReview>();
        }
    }
}
