/*
 * Moves a transform toward one destination or along a waypoint list, frame by frame, keeping it on
 * the floor and turning it toward the next waypoint. Either Move overload resets the path, picks a
 * target speed from the distance, raises a start or path-change event depending on whether it is
 * already moving, and hands itself to the CharacterMovementManager found at Start for obstacle
 * handling. Update walks through the waypoints and ends the run through ArrivedAtPosition, while
 * Stop ends it through CancelMovement. Both clear the waypoints and raise their own event. The
 * single-destination Move does nothing when Start found no manager.
 */
using UnityEngine;

public class NavigatorBehaviour : MonoBehaviour
{
    public delegate void NavigationHandler(Transform navigator, Vector3 destination, bool userInput);
    public delegate void NavigationArriveHandler(Transform navigator, Vector3 destination);

    public event NavigationHandler OnMoveToPosition;
    public event NavigationHandler OnChangedPath;
    public event NavigationArriveHandler OnArrivedAtPosition;
    public event NavigationHandler OnCanceledMovement;
    
    public Vector3 movementDestination;
    public Vector3[] waypoints;
    public int currentWaypoint;
    public Collider currentObstacle;
    public Renderer mainRenderer;
    public float speedWalking = 3.0f;

    /// <summary>
    /// True from a Move call until arrival or cancellation; it decides whether a Move raises
    /// OnMoveToPosition or OnChangedPath.
    /// </summary>
    public bool Moving { get; private set; }
    
    protected Quaternion m_desiredRotation;

    private float targetSpeed = 3.0f;
    private float currentSpeed = 3.0f;
    
    private CharacterMovementManager m_movementManager;

    /// <summary>
    /// Returns currentSpeed divided by speedWalking; with the default values, both 3, this gives 1.
    /// </summary>
    public float GetRelativeSpeed()
    {
        return currentSpeed / speedWalking;
    }

    /// <summary>
    /// Subclasses override this to refuse movement; the single-destination Move returns early when
    /// it is false.
    /// </summary>
    public virtual bool CanMove()
    {
        return true;
    }

    void Start()
    {
        m_movementManager = FindObjectOfType<CharacterMovementManager>();
    }

    public virtual void Move(Vector3 destination, bool userInput)
    {
        if (!CanMove() || m_movementManager == null)
            return;
        
        float distance = Vector3.Distance(destination, transform.position);
        // Target speed grows with the squared distance, capped at full walking speed: 0.5 units
        // away gives 0.25 * 3 = 0.75, and 1 unit or more gives 3.
        targetSpeed = Mathf.Clamp01(distance * distance) * speedWalking;

        currentObstacle = null;
        movementDestination = destination;
        currentWaypoint = 0;

        // A single destination is stored as a one-element waypoint list so Update handles both
        // overloads the same way.
        waypoints = new [] { movementDestination };

        if (!Moving)
        {
            if (OnMoveToPosition != null)
            {
                OnMoveToPosition(transform, destination, userInput);
            }
        }
        else if (OnChangedPath != null)
        {
            OnChangedPath(transform, destination, userInput);
        }
        
        m_movementManager.AvoidObstacles(this);
        Moving = true;
    }

    /// <summary>
    /// The last waypoint is the destination, so the array needs at least one element; it is kept by
    /// reference, not copied.
    /// </summary>
    public virtual void Move(Vector3[] waypoints)
    {
        for (int i = 0; i < waypoints.Length; i++)
        {
            Debug.DrawLine(waypoints[i], waypoints[i] + Vector3.up, Color.cyan, 3.0f);
        }

        this.waypoints = waypoints;

        movementDestination = waypoints[waypoints.Length - 1];
        currentWaypoint = 0;
        
        var distance = Vector3.Distance(movementDestination, transform.position);
        // Same squared-distance rule with a floor of 0.1: 0.2 units away gives 0.04, clamped to
        // 0.1, times 3 = 0.3.
        targetSpeed = Mathf.Clamp(distance * distance, 0.1f, 1.0f) * speedWalking;
        
        if (!Moving)
        {
            if (OnMoveToPosition != null)
            {
                // Waypoint moves always report userInput as false.
                OnMoveToPosition(transform, waypoints[waypoints.Length - 1], false);
            }
        }
        else if (OnChangedPath != null)
        {
            OnChangedPath(transform, waypoints[waypoints.Length - 1], false);
        }
        
        m_movementManager.AvoidObstacles(this);
        Moving = true;
    }

    public virtual void Update()
    {
        if (Moving)
        {
            currentSpeed = speedWalking;
            
            float distanceToNextWaypoint = Vector3.Distance(transform.position, waypoints[currentWaypoint]);
            bool arrived = false;
            // A waypoint counts as reached once it is closer than one frame's travel at walking
            // speed: at 60 fps and speed 3, that is within 0.05 units.
            if (distanceToNextWaypoint >= Time.deltaTime * speedWalking)
            {
                StayGrounded();
                m_movementManager.AvoidObstacles(this);
                // Puts the waypoint at the navigator's height so the look rotation below stays
                // level and later distance checks ignore height.
                waypoints[currentWaypoint].y = transform.position.y;
            }
            else
            {
                // Advance to the next waypoint; passing the last one ends the run.
                currentWaypoint++;
                if (currentWaypoint >= waypoints.Length)
                {
                    arrived = true;
                    ArrivedAtPosition();
                }
            }

            // After arrival the waypoints are null, so the look-and-translate step has to be
            // skipped.
            if (!arrived)
            {
                m_desiredRotation = Quaternion.LookRotation(waypoints[currentWaypoint] - transform.position);
                // Moves along the current facing, not straight at the waypoint, so the path curves
                // while the rotation catches up.
                transform.Translate(transform.forward * Time.deltaTime * currentSpeed, Space.World);
            }
            

            // Turns at 720 degrees per second, raised to 900 within 3 units of the waypoint or
            // when facing 120 degrees or more away.
            var turnSpeed = 720f;
            if (distanceToNextWaypoint <= 3.0f || Quaternion.Angle(m_desiredRotation, transform.rotation) >= 120f)
            {
                turnSpeed *= 1.25f;
            }

            transform.rotation = Quaternion.RotateTowards(transform.rotation, m_desiredRotation, Time.deltaTime * turnSpeed);
        }
    }
    
    /// <summary>
    /// Casts down from 3 units above the navigator, up to 100 units, against the floor layer and
    /// snaps the height to the hit; with no hit the height stays as it is.
    /// </summary>
    protected void StayGrounded()
    {
        var ray = new Ray(transform.position + Vector3.up * 3f, Vector3.down);

        RaycastHit hitInfo;
        if(Physics.Raycast(ray, out hitInfo, 100f, LayerMasksDefinitions.GetInstance().floorLayerMask.value))
        {
            var pos = transform.position;
            pos.y = hitInfo.point.y;
            transform.position = pos;
        }
    }

    /// <summary>
    /// Only an active movement is cancelled, so an idle navigator raises no OnCanceledMovement.
    /// </summary>
    public void Stop()
    {
        if (Moving)
        {
            CancelMovement();
        }
    }

    /// <summary>
    /// Arrival reports the navigator's current position, not the requested destination.
    /// </summary>
    protected void ArrivedAtPosition()
    {
        Moving = false;
        currentObstacle = null;
        waypoints = null;
        
        if (OnArrivedAtPosition != null)
        {
            OnArrivedAtPosition(transform, transform.position);
        }
    }

    /// <summary>
    /// Cancellation reports the last requested destination, with userInput set to false.
    /// </summary>
    protected void CancelMovement()
    {
        Moving = false;
        currentObstacle = null;
        waypoints = null;
        
        if (OnCanceledMovement != null)
        {
            OnCanceledMovement(transform, movementDestination, false);
        }
    }
}
