/*
 * Turns screen input from an InputHandler into hover, press, release and click calls on
 * PressableObjects found by raycasts from the active camera, and raises matching events for
 * listeners. A press picks the nearest pressable under the pointer and remembers it; the following
 * release decides from elapsed time and pointer travel whether it was also a click. Input is
 * ignored while SuspendInput is set, which Awake turns on, and RestrictInput can limit presses to
 * a chosen list of objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class WorldInteractionManager : MonoBehaviour
{
    private static WorldInteractionManager _instance;

    [SerializeField]
    private InputHandler m_inputHandler;
    /// <summary>
    /// Screen position of the last press, compared against the release position for the click
    /// distance test.
    /// </summary>
    private Vector2 m_pressPosition = Vector2.zero;
    private PressableObject m_pressed;
    private PressableObject m_hovered;
    private PressableObject m_lastPressed;
    private float m_pressedTime;

    /// <summary>
    /// Null or empty means no restriction; otherwise only listed objects can be pressed, or
    /// released without a prior press.
    /// </summary>
    private List<PressableObject> m_restrictedObjects;

    public delegate void PressableObjectHandler(PressableObject pressableObject, Vector3 pressedPosition);
    public event PressableObjectHandler OnPressedObject;
    public event PressableObjectHandler OnReleasedObject;
    public event PressableObjectHandler OnClickedObject;
    public event PressableObjectHandler OnHoverObjectEnter;
    public event PressableObjectHandler OnHoverObjectExit;

    public delegate void EmptyPressHandler(Vector2 screenPosition);
    public event EmptyPressHandler OnPressedNothing;

    public bool SuspendInput { get; set; }

    /// <summary>
    /// Seconds; ClickDistanceThreshold is in screen pixels and is recalculated in Awake.
    /// </summary>
    public static float ClickTimeThreshold = 0.2f;
    public static float ClickDistanceThreshold = 10;

    public PressableObject LastPressedObject
    {
        get { return m_lastPressed; }
    }

    public static WorldInteractionManager GetInstance()
    {
        // Found lazily and cached; returns null when no instance exists in the scene.
        if (_instance == null)
            _instance = FindObjectOfType<WorldInteractionManager>();
        return _instance;
    }

    private void Awake()
    {
        // Input starts suspended, so nothing is processed until another component sets
        // SuspendInput to false.
        SuspendInput = true;
        // 5% of screen height, so 54 pixels on a 1080-pixel-tall screen; the field is static, so
        // the last awakened instance's value applies.
        ClickDistanceThreshold = Screen.height * 0.05f;

        m_inputHandler.OnPressed += CheckPress;
        m_inputHandler.OnReleased += CheckRelease;
        // Drag and hold both feed hover tracking; the drag delta is dropped.
        m_inputHandler.OnDragged += (position, delta) => CheckMovement(position);
        m_inputHandler.OnHold += CheckMovement;
    }

    private LayerMask GetLayerMask()
    {
        return LayerMasksDefinitions.GetInstance().GetInteractionMask();
    }

    private void CheckMovement(Vector2 screenPosition)
    {
        if (SuspendInput)
            return;

        Camera camera = CameraManager.GetInstance().GetActiveCamera();
        Ray ray = camera.ScreenPointToRay(screenPosition);
        RaycastHit hit;

        // Only the first hit counts. Hitting a collider without a PressableObject leaves the
        // current hover untouched; only a complete miss clears it. Restrictions are not applied to
        // hover.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, GetLayerMask()))
        {
            PressableObject hovered = hit.transform.GetComponent<PressableObject>();

            if (hovered != null && hovered != m_hovered)
            {
                if (m_hovered != null)
                {
                    m_hovered.HoverExit();
                    if (OnHoverObjectExit != null) OnHoverObjectExit(m_hovered, m_hovered.transform.position);
                }

                m_hovered = hovered;
                hovered.HoverEnter();
                if (OnHoverObjectEnter != null) OnHoverObjectEnter(m_hovered, hit.point);
            }
        }
        else
        {
            if (m_hovered != null)
            {
                m_hovered.HoverExit();
                if (OnHoverObjectExit != null) OnHoverObjectExit(m_hovered, m_hovered.transform.position);
                m_hovered = null;
            }
        }
    }

    private void CheckPress(Vector2 screenPosition)
    {
        if (SuspendInput)
            return;

        Camera camera = CameraManager.GetInstance().GetActiveCamera();
        Ray ray = camera.ScreenPointToRay(screenPosition);

        RaycastHit[] hits;

        // RaycastAll returns hits in no guaranteed order, so the loop picks the pressable closest
        // to the camera itself.
        hits = Physics.RaycastAll(ray, 3000, GetLayerMask());

        PressableObject pressedObject = null;
        float minDist = 0;
        Vector3 hitPosition = new Vector3();

        foreach (RaycastHit hit in hits)
        {
            PressableObject pressable = hit.transform.GetComponent<PressableObject>();

            if (pressable != null)
            {
                if (!ValidateRestriction(pressable))
                    continue;

                float dist = Vector3.Distance(hit.point, camera.transform.position);
                // The null check makes the first valid candidate win even though minDist starts at
                // 0.
                if (pressedObject == null || dist < minDist)
                {
                    pressedObject = pressable;
                    minDist = dist;
                    hitPosition = hit.point;
                }
            }
        }

        if (pressedObject != null)
        {
            m_pressed = pressedObject;
            m_pressedTime = Time.time;

            pressedObject.Pressed();

            if (OnPressedObject != null) OnPressedObject(pressedObject, hitPosition);
        }
        else
        {
            if (OnPressedNothing != null) OnPressedNothing(screenPosition);
        }

        m_pressPosition = screenPosition;
    }

    private void CheckRelease(Vector2 screenPosition)
    {
        if (SuspendInput)
            return;

        if (m_hovered != null)
        {
            m_hovered.HoverExit();
            if (OnHoverObjectExit != null) OnHoverObjectExit(m_hovered, m_hovered.transform.position);
            m_hovered = null;
        }

        if (m_pressed != null)
        {
            m_pressed.Released();

            if (OnReleasedObject != null) OnReleasedObject(m_pressed, m_pressed.transform.position);

            // With thresholds of 0.2 s and 54 px, a release 0.15 s after the press and 20 px away
            // clicks; 80 px away clicks only if the release ray still hits the pressed object;
            // after 0.25 s there is no click at all.
            if (Time.time - m_pressedTime <= ClickTimeThreshold)
            {
                if (Vector2.Distance(m_pressPosition, screenPosition) <= ClickDistanceThreshold)
                {
                    m_pressed.Clicked();

                    if (OnClickedObject != null) OnClickedObject(m_pressed, m_pressed.transform.position);
                }
                else
                {
                    Camera camera = CameraManager.GetInstance().GetActiveCamera();
                    Ray ray = camera.ScreenPointToRay(screenPosition);

                    RaycastHit[] hits;

                    // This re-check does not consult restrictions; the pressed object already
                    // passed them at press time.
                    hits = Physics.RaycastAll(ray, 3000, GetLayerMask());

                    foreach (RaycastHit hit in hits)
                    {
                        PressableObject pressable = hit.transform.GetComponent<PressableObject>();

                        if (m_pressed == pressable)
                        {
                            m_pressed.Clicked();
                            if (OnClickedObject != null) OnClickedObject(m_pressed, m_pressed.transform.position);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Without a tracked press, the release goes to the first object under the pointer if
            // it passes the restriction, and no click is possible.
            Camera camera = CameraManager.GetInstance().GetActiveCamera();
            Ray ray = camera.ScreenPointToRay(screenPosition);
            RaycastHit hit;

            if (Physics.Raycast(ray, out hit, Mathf.Infinity, GetLayerMask()))
            {
                var pressable = hit.transform.GetComponent<PressableObject>();
                if (pressable != null && ValidateRestriction(pressable))
                {
                    pressable.Released();

                    if (OnReleasedObject != null) OnReleasedObject(pressable, hit.point);
                }
            }
        }

        m_pressed = null;
    }

    public void ManualPress(PressableObject pressable)
    {
        if (SuspendInput)
            return;

        // Any current press is released first, so listeners see a release before the new press.
        if (m_pressed != null)
        {
            m_pressed.Released();
            if (OnReleasedObject != null) OnReleasedObject(m_pressed, m_pressed.transform.position);
        }

        m_pressed = pressable;
        // Restarting the press timer lets the next real release count as a click if it comes
        // within ClickTimeThreshold; the restriction list is not checked here and pressable must
        // be non-null.
        m_pressedTime = Time.time;
        m_pressed.Pressed();
        if (OnPressedObject != null) OnPressedObject(m_pressed, m_pressed.transform.position);
    }

    public void RestrictInput(List<PressableObject> pressableObjects)
    {
        // Stores the caller's list itself, so later changes to that list change which objects are
        // allowed.
        m_restrictedObjects = pressableObjects;
    }

    public void UnrestrictInput()
    {
        m_restrictedObjects = null;
    }    

    private bool ValidateRestriction(PressableObject pressableObject)
    {
        if (m_restrictedObjects == null || m_restrictedObjects.Count == 0)
            return true;

        return m_restrictedObjects.Contains(pressableObject);
    }
}
