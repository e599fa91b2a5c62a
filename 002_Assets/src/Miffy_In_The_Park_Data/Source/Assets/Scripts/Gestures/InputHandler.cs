/*
 * Turns Unity touch input into gesture events each frame. With one touch it reports press,
 * release, click, swipe, drag and hold. With several touches it keeps m_touches keyed by finger ID
 * and reports which kinds of change happened. A single touch that begins over a UI graphic not
 * listed in ignoreGraphicsGOs raises no press; GetGraphicGOContainingScreenPos makes this check
 * using the first GraphicRaycaster it finds. The press time and position are stored on press and
 * read on release for the click and swipe tests. SnappedDirection is a static helper that reduces
 * a vector to the nearest axis direction.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InputHandler : MonoBehaviour
{
    public delegate void MovementHandler(Vector2 position, Vector2 delta); // position, delta
    public delegate void SwipeHandler(Vector2 startPosition, Vector2 endPosition); // start position, end position
    public delegate void PressHandler(Vector2 position);
    public delegate void MultiPointerHandler(Dictionary<int, Touch> positions); // key is touch ID used for mapping to dictionary

    public event MovementHandler OnMoved;
    public event MovementHandler OnDragged; // fires during a single touch pointer move
    public event SwipeHandler OnSwiped; // fires when touch up occurs quickly and over a long enough distance
    public event PressHandler OnPressed; // fires when a single touch begins outside the UI
    public event PressHandler OnReleased; // fires when a single touch ends
    public event PressHandler OnHold; // fires while a single touch stays without moving
    public event PressHandler OnClicked; // fires on touch release, only if it hasn't moved far since OnPressed event
    public event MultiPointerHandler OnMultiPressed; // fires when multiple touch pointers begin press
    public event MultiPointerHandler OnMultiReleased; // fires when multiple touch pointers end press
    public event MultiPointerHandler OnMultiMoved; // fires when multiple touch pointers move

    private static InputHandler _instance;

    public static InputHandler GetInstance() {
        if(_instance == null) {
            _instance = FindObjectOfType<InputHandler>();
        }
        return _instance;
    }

    /// <summary>
    /// A swipe must end within this many seconds of its press.
    /// </summary>
    public float swipeTimeThreshold = 0.5f;
    /// <summary>
    /// The swipe distance is a fraction of screen height. For example, 0.2 on a screen 1080 pixels
    /// high means at least 216 pixels.
    /// </summary>
    public float swipeDistanceThreshold = 0.2f;
    Dictionary<int, Touch> m_touches = new Dictionary<int, Touch>();
    Vector2 m_pressedPosition = new Vector2();
    /// <summary>
    /// Starts at -10, so a release with no recorded press lies far outside the swipe time window.
    /// </summary>
    float m_lastPress = -10.0f;
    Vector3 m_mousePosition;
    bool m_mousePressed;

    GraphicRaycaster uiRaycaster;
	public List<GameObject> ignoreGraphicsGOs; // include GameObjects in this list you don't want to prevent this classes events from firing.

    void Start()
    {
		uiRaycaster = (GraphicRaycaster) FindObjectOfType(typeof(GraphicRaycaster));
    }

    public int GetTouchCount()
    {
        return Input.touchCount;
    }

    void Update()
    {

        if (Input.touchCount > 0)
        {
            Touch[] tempTouches = Input.touches;

            //Single Touch Handling
            if (Input.touchCount == 1) {

                // A touch that starts over UI is not added to m_touches and raises no press. Its
                // later Ended phase still raises release, click and swipe, which then use the last
                // stored press position.
                if (tempTouches[0].phase == TouchPhase.Began && GetGraphicGOContainingScreenPos(tempTouches[0].position) == null) 
                {
                    // Dictionary.Add throws if the finger ID is already a key, for example when an
                    // earlier touch with that ID was never seen ending or being cancelled.
                    m_touches.Add(tempTouches[0].fingerId, tempTouches[0]);
                    m_pressedPosition = tempTouches[0].position;
                    m_lastPress = Time.realtimeSinceStartup;
                    if (OnPressed != null) OnPressed (tempTouches[0].position);
                } 
                else if (tempTouches[0].phase == TouchPhase.Ended) 
                {
                    if (OnReleased != null) OnReleased (tempTouches[0].position);
                    // The click test compares Input.mousePosition with the press point. The limit
                    // is 2% of screen height, which is 21.6 pixels on a 1080-pixel screen.
                    if (OnClicked != null && Vector3.Distance (Input.mousePosition, new Vector3(m_pressedPosition.x, m_pressedPosition.y, 0)) < Screen.height * 0.02f)
                        OnClicked (m_pressedPosition);

                    if (OnSwiped != null && Time.realtimeSinceStartup - m_lastPress <= swipeTimeThreshold && 
                        Vector2.Distance (m_pressedPosition, tempTouches[0].position) >= swipeDistanceThreshold * Screen.height)
                        OnSwiped (m_pressedPosition, tempTouches[0].position);
                        
                    // Remove returns false instead of throwing when the ID is absent, so releasing
                    // a touch that began over UI does not throw.
                    m_touches.Remove (tempTouches[0].fingerId);
                } 
                else if (tempTouches[0].phase == TouchPhase.Moved) 
                {
                    if (OnDragged != null) OnDragged (tempTouches[0].position, tempTouches[0].deltaPosition);
                }
                else if (tempTouches[0].phase == TouchPhase.Stationary) 
                {
                    if (OnHold != null) OnHold (tempTouches[0].position);
                }
                else if (tempTouches[0].phase == TouchPhase.Canceled) 
                {
                    m_touches.Remove (tempTouches[0].fingerId);
                }

            } 
            else //Multi Touch Handling
            {

                // The flags collect phases across all touches, so each multi-touch event fires at
                // most once per frame and receives the whole dictionary.
                bool startTriggered = false;
                bool endTriggered = false;
                bool moveTriggered = false;

                for (int i=0; i<tempTouches.Length; i++) {

                    if (tempTouches[i].phase == TouchPhase.Began) 
                    {
                        m_touches.Add (tempTouches[i].fingerId, tempTouches[i]);
                        startTriggered = true;
                    }
                    else if (tempTouches[i].phase == TouchPhase.Ended || tempTouches[i].phase == TouchPhase.Canceled) 
                    {
                        m_touches.Remove (tempTouches[i].fingerId);
                        endTriggered = true;
                    }
                    else if (tempTouches[i].phase == TouchPhase.Moved) 
                    {
                        // Only Moved touches refresh their stored Touch; stationary ones keep the
                        // earlier value. Assigning through the indexer adds the key if it is
                        // missing.
                        m_touches[tempTouches[i].fingerId] = tempTouches[i];
                        moveTriggered = true;
                    }

                }


                if (startTriggered && OnMultiPressed != null) OnMultiPressed(m_touches);
                if (endTriggered && OnMultiReleased != null) OnMultiReleased(m_touches);
                if (moveTriggered && OnMultiMoved != null) OnMultiMoved(m_touches);

            }
        } 
    }
    
    public static Vector2 SnappedDirection(Vector2 point1, Vector2 point2)
    {
        var dir = point2 - point1;
        
        // Ties go horizontal: (3,-3) returns right, and a zero vector also returns right.
        if (Mathf.Abs(dir.x) >= Mathf.Abs(dir.y))
        {
            if (dir.x < 0)
                return Vector2.left;
            else
                return Vector2.right;    
        }
        else
        {
            if (dir.y < 0)
                return Vector2.down;
            else
                return Vector2.up;
        }
    }

    public GameObject GetGraphicGOContainingScreenPos(Vector2 screenPos) {
		List<RaycastResult> hitList = new List<RaycastResult>(); 
		PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = screenPos;

        // The raycaster is looked up again here because none may have existed when Start ran.
        if (uiRaycaster == null) {
            uiRaycaster = (GraphicRaycaster) FindObjectOfType(typeof(GraphicRaycaster));
            if(uiRaycaster == null) {
                //Must have none UI environment. Return null
                return null;
            }
        }

        uiRaycaster.Raycast(pointerData, hitList);

		// Results are checked in the order Raycast filled them, and the first graphic not in
		// ignoreGraphicsGOs is returned.
		for(int i=0; i<hitList.Count; i++) {
			if(!ignoreGraphicsGOs.Contains (hitList[i].gameObject)) {
				return hitList[i].gameObject;
			}
		}

        return null;
    }

}
