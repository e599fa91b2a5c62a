/*
 * Each frame raises a high-pass filter's cutoff with the square of the normalised distance to the
 * listener; with minCutoff 0, a distance of 19 gives 0.5²·5000 = 1250, and distances outside 8–30
 * are clamped.
 */
using UnityEngine;

public class HighPassFilerWithDistance : MonoBehaviour
{
    [SerializeField] private AudioHighPassFilter m_filter = null;
    [SerializeField] private Transform m_audioListener = null;

    public float minDistance = 8;

    public float maxDistance = 30;

    public float maxCutoff = 5000;

    public float minCutoff;

    void Update()
    {
        float distance = Vector3.Distance(m_audioListener.position, transform.position);
        float capDistance = Mathf.Clamp(distance, minDistance, maxDistance);
        float distancePercentage = (capDistance - minDistance) / (maxDistance - minDistance);
        m_filter.cutoffFrequency = minCutoff + (maxCutoff - minCutoff) * distancePercentage * distancePercentage;
    }
}
