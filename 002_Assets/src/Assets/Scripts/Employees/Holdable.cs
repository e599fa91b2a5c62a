/*
 * Data-only component: an integer arm position plus a position offset and Euler angles for other
 * code to read.
 */
using UnityEngine;

public class Holdable : MonoBehaviour
{
    public int armsPosition;    
    public Vector3 positionOffset;
    public Vector3 eulerAngles;
}
