/*
 * Transform hierarchy helpers that clear children, search for or collect descendants depth-first,
 * and turn a RectTransform's corners into screen points and a screen-normalised rect.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TransformExtensions
{
    public static Transform Clear(this Transform transform)
    {
        // Object.Destroy takes effect at the end of the frame, so the children stay in place while
        // this loop walks them.
        foreach (Transform child in transform)
            Object.Destroy(child.gameObject);
        return transform;
    }


    public static Transform FindDeepChild(this Transform aParent, string aName)
    {
        // Each level checks its own direct children first and then recurses into them in order;
        // returns null when nothing matches.
        var result = aParent.Find(aName);
        if (result != null)
            return result;
        foreach (Transform child in aParent)
        {
            result = child.FindDeepChild(aName);
            if (result != null)
                return result;
        }
        return null;
    }

    public static void GetAllChildren(this Transform parent, ref List<Transform> children)
    {
        // Appends descendants depth-first in pre-order onto the caller's list without clearing it;
        // the list must be non-null.
        foreach (Transform c in parent)
        {
          children.Add(c);
          c.GetAllChildren(ref children);
        }
    }

    public static Vector3[] GetScreenCorners(this RectTransform transform, Camera camera)
    {
        Vector3[] corners = new Vector3[4];
        transform.GetWorldCorners(corners);
        corners[0] = RectTransformUtility.WorldToScreenPoint(camera, corners[0]);
        corners[1] = RectTransformUtility.WorldToScreenPoint(camera, corners[1]);
        corners[2] = RectTransformUtility.WorldToScreenPoint(camera, corners[2]);
        corners[3] = RectTransformUtility.WorldToScreenPoint(camera, corners[3]);
        return corners;
    }
    public static Rect GetViewport(this RectTransform transform, Camera camera)
    {
        Vector3[] corners = transform.GetScreenCorners(camera);
        
        float totalWidth = Screen.width;
        float totalHeight = Screen.height;

        // GetWorldCorners orders corners bottom-left, top-left, top-right, bottom-right; a rect
        // from (100,50) to (500,350) on a 1000×500 screen gives x 0.1, y 0.1, width 0.4, height
        // 0.6.
        float x = corners[0].x / totalWidth;
        float y = corners[0].y / totalHeight;
        float width = (corners[2].x - corners[1].x) / totalWidth;
        float height = (corners[1].y - corners[0].y) / totalHeight;

        return new Rect(x, y, width, height);
    }
}
