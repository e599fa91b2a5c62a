using UnityEngine;

// A seat (couch, toilet) that sends the character to sit on it when tapped.
public class SeatView : PressableObject
{
    // Where the character walks to before sitting, facing the way the pivot faces.
    public Transform m_frontPivot;
}
