using PriveTec;
using PriveTec.Core;
using UnityEngine;

/// <summary>
/// Counts the sessions (one per launch, kept in PlayerPrefs) and measures the current session's duration.
/// </summary>
public class STAppMetrics : IUpdatable
{
    const string _sSessionCountKey = "STAppMetrics.SessionCount";

    public static STAppMetrics instance { get { return ServiceContainer.GetService<STAppMetrics>(); } }

    /// <summary>
    /// The number of sessions, this one included.
    /// </summary>
    public int sessionCount { get; private set; }

    /// <summary>
    /// The seconds spent in the current session.
    /// </summary>
    public float sessionDuration { get; private set; }

    public STAppMetrics()
    {
        sessionCount = PlayerPrefs.GetInt(_sSessionCountKey) + 1;
        PlayerPrefs.SetInt(_sSessionCountKey, sessionCount);
        PlayerPrefs.Save();
    }

    public void Update()
    {
        sessionDuration += Time.unscaledDeltaTime;
    }
}
