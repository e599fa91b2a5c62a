/*
 * Disables vsync at start so Unity honours the 120 fps target rate.
 */
using UnityEngine;

public class GameSettings : MonoBehaviour
{
    int TargetFrameRate = 120;

    // Use this for initialization
    void Start()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = TargetFrameRate;
    }

}
