/*
 * At Start, resizes the left and right panels so they meet the centre panel's on-screen edges,
 * turning its screen corners into anchor fractions of the screen width.
 */
using UnityEngine;

public class EaselViewLayout : MonoBehaviour
{
    private RectTransform parent;

    [SerializeField] private Camera mainCamera;
    [SerializeField] private RectTransform leftSide, center, rightSide;

    void Start()
    {
        parent = GetComponent<RectTransform>();

        Layout();
    }

    void Layout()
    {
        Vector3[] corners = center.GetScreenCorners(mainCamera);

        // corners[0] is used as the left edge and corners[2] as the right, and the right panel
        // starts 10 pixels further out: a centre right edge at 1200 on a 1600-wide screen gives
        // 1210 / 1600 ≈ 0.756.
        LayoutLeft(corners[0].x / Screen.width);
        LayoutRight((corners[2].x + 10)/ Screen.width);
    }

    void LayoutLeft(float w)
    {
        Vector2 maxAnchor = leftSide.anchorMax;
        leftSide.anchorMax = new Vector2(w, maxAnchor.y);
    }

    void LayoutRight(float x)
    {
        Vector2 minAnchor = rightSide.anchorMin;
        rightSide.anchorMin = new Vector2(x, minAnchor.y);
    }
}
