/*
 * Turns pointer input into movement for one controlled navigator. A press raycasts onto the Floor
 * layer to pick a destination. Holding or dragging while the navigator moves keeps it following
 * the pointer. Reaching past an environment border asks the EnvironmentManager to transition
 * instead of moving. Pressing a world object blocks movement until one frame after it is released.
 * The current Environment is updated from transition events and bounds every destination in x and
 * z. AvoidObstacles and WayAroundCollider build detour waypoints around furniture.
 * MoveToEnvironment sends a navigator to a target, first placing it just outside the camera view
 * if it is not visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterMovementManager : MonoBehaviour
{
    /// <summary>
    /// This is the fraction of the distance to the current waypoint used as the obstacle ray
    /// length, so a waypoint 10 units away gives a 3.5-unit ray.
    /// </summary>
    public const float ObstacleAvoidanceDistanceTweak = 0.35f;
    /// <summary>
    /// A tap must be more than 1.25 units away in x to start a move, while a navigator that is
    /// already moving follows the pointer down to 0.5 units.
    /// </summary>
    public const float StartMovingDistanceThreshold = 1.25f;
    public const float StopMovingDistanceThreshold = 0.5f;

    [SerializeField] InputHandler m_inputHandler = null;
    [SerializeField] EnvironmentManager m_dragEnvironmentManager = null;
    WorldInteractionManager m_worldInteractionManager;
    [SerializeField] NavigatorBehaviour m_controlledNavigator = null;

    bool m_canMove = true;
    Vector3 m_lastPoint = Vector3.zero;
    /// <summary>
    /// Set while a world object is pressed, and cleared one frame after its release; it blocks new
    /// moves and following.
    /// </summary>
    bool m_pressedObject = false;

    /// <summary>
    /// Supplies the border and depth bounds; it is replaced as soon as a transition begins.
    /// </summary>
    Environment m_environment;

    private void Start()
    {
        m_worldInteractionManager = WorldInteractionManager.GetInstance();

        m_inputHandler.OnPressed += delegate (Vector2 position)
        {
            TryMoveToPosition(position, m_controlledNavigator);
        };

        m_inputHandler.OnReleased += delegate (Vector2 position)
        {
            // On release, a moving navigator gets one last destination at the release point.
            // movingInput is then cleared, so hold and drag stop following until the next Floor
            // hit.
            if (m_controlledNavigator.Moving)
            {
                TryMoveToPosition(position, m_controlledNavigator);
            }
            movingInput = false;
        };

        m_inputHandler.OnHold += delegate (Vector2 position)
        {
            if (m_controlledNavigator.Moving)
            {
                FollowPointer(position, m_controlledNavigator);
            }
        };

        m_inputHandler.OnDragged += delegate (Vector2 position, Vector2 delta)
        {
            if (m_controlledNavigator.Moving)
            {
                FollowPointer(position, m_controlledNavigator);
            }
            else
            {
                // A drag while the navigator is idle is handled like a new press.
                TryMoveToPosition(position, m_controlledNavigator);
            }
        };

        m_dragEnvironmentManager.BeginTransition += delegate (EnvironmentTransitionEventArgs t)
        {
            // The bounds of the destination environment apply from the moment its transition
            // begins.
            m_environment = t.Environment;
        };

        m_environment = m_dragEnvironmentManager.CurrentEnvirontment;

        m_worldInteractionManager.OnPressedObject += delegate (PressableObject pressed, Vector3 pressedPosition)
        {
            // This cancels a pending reset, so a quick re-press keeps movement blocked.
            if(unselectedRoutine != null)
            {
                StopCoroutine(unselectedRoutine);
            }
            m_pressedObject = true;
        };
        m_worldInteractionManager.OnReleasedObject += delegate (PressableObject released, Vector3 releasedPosition)
        {
            // The flag is cleared a frame later, so input handled during the rest of this frame
            // still sees it set.
            unselectedRoutine = StartCoroutine(UnselectedObject());
        };
    }

    //From inputs to the characters are destinations and avoidance calculations

    bool movingInput = false;
    Coroutine unselectedRoutine;
    IEnumerator UnselectedObject()
    {
        // yield return 0 resumes on the next frame.
        yield return 0;
        m_pressedObject = false;
    }

    void FollowPointer(Vector2 position, NavigatorBehaviour navigator)
    {
        if (!movingInput) return;

        // There is no following while the navigator has a current obstacle, which AvoidObstacles
        // sets when it plans a detour.
        if (!m_canMove || m_pressedObject || navigator.currentObstacle != null) return;

        Camera cam = CameraManager.GetInstance().GetActiveCamera();
        ClampZAxis();
        // Projects the pointer to the navigator's distance from the camera, then takes the
        // navigator's z, so only x matters below.
        m_lastPoint = cam.ScreenToWorldPoint(new Vector3(position.x, position.y, Vector3.Distance(cam.transform.position, navigator.transform.position)));
        m_lastPoint.z = navigator.transform.position.z;
        // Keeps the point between the environment's foreground and midground depths.
        ClampZAxis();

        //Movement outisde the bounds of the environment
        if (navigator.transform.position.x <= m_environment.BorderLimitRight.x
            && m_lastPoint.x < m_environment.BorderLimitRight.x
            && m_lastPoint.x < navigator.transform.position.x)
        {
            // When the navigator is at or past the right border's x and the pointer lies further
            // on that side, a transition is requested instead of a move. The result of Transition
            // is ignored here.
            m_dragEnvironmentManager.Transition(Vector2.right);
        }
        else if (navigator.transform.position.x >= m_environment.BorderLimitLeft.x
            && m_lastPoint.x > m_environment.BorderLimitLeft.x
            && m_lastPoint.x > navigator.transform.position.x)
        {
            m_dragEnvironmentManager.Transition(Vector2.left);
        }
        else if(Mathf.Abs(m_lastPoint.x - navigator.transform.position.x) > StopMovingDistanceThreshold)
        {
            // Otherwise the navigator follows only when the pointer is more than 0.5 units away.
            // With the navigator at x 3, a pointer at 3.4 does nothing and one at 3.6 moves it.
            MoveToPosition(m_lastPoint, true, navigator);
        }
    }

    void TryMoveToPosition(Vector2 position, NavigatorBehaviour navigator)
    {
        if (!m_canMove || m_pressedObject) return;

        // Only the first Floor hit in the RaycastAll array is used, and that array is not sorted
        // by distance.
        Ray ray = CameraManager.GetInstance().GetActiveCamera().ScreenPointToRay(position);
        RaycastHit[] hits;
        hits = Physics.RaycastAll(ray, Mathf.Infinity);
        for (int i = 0; i < hits.Length; i++)
        {
            if (hits[i].transform.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                // This lets hold and drag follow the pointer even when the tap was too close to
                // start a move.
                movingInput = true;
                m_lastPoint = hits[i].point;
                ClampZAxis();

                //Horizontal axis restrictions
                bool dragged = false;
                if (m_lastPoint.x < m_environment.BorderLimitRight.x)
                {
                    // Unlike FollowPointer, the move happens only if Transition succeeds. The
                    // unclamped target is then shifted 2 units further toward the new environment.
                    if (navigator.transform.position.x <= m_environment.BorderLimitRight.x
                        && m_lastPoint.x < navigator.transform.position.x
                        && m_dragEnvironmentManager.Transition(Vector2.right))
                    {
                        MoveToPosition(m_lastPoint + Vector3.left * 2f, false, navigator);
                        dragged = true;
                    }
                }
                else if (m_lastPoint.x > m_environment.BorderLimitLeft.x)
                {
                    if (navigator.transform.position.x >= m_environment.BorderLimitLeft.x
                        && m_lastPoint.x > navigator.transform.position.x
                        && m_dragEnvironmentManager.Transition(Vector2.left))
                    {
                        MoveToPosition(m_lastPoint + Vector3.right * 2f, false, navigator);
                        dragged = true;
                    }
                }

                if (!dragged)
                {
                    // With the navigator at x 0, a tap at 1.0 is ignored and a tap at 1.5 starts a
                    // move.
                    if (Mathf.Abs(m_lastPoint.x - navigator.transform.position.x) > StartMovingDistanceThreshold)
                    {
                        MoveToPosition(m_lastPoint, true, navigator);
                    }
                }

                break;
            }
        }
    }

    void ClampZAxis()
    {
        // Foreground and midground may lie in either z order, so the lower and upper bounds are
        // chosen before clamping.
        if (m_environment.Foreground.z > m_environment.Midground.z)
        {
            m_lastPoint.z = Mathf.Clamp(m_lastPoint.z, m_environment.Midground.z, m_environment.Foreground.z);
        }
        else
        {
            m_lastPoint.z = Mathf.Clamp(m_lastPoint.z, m_environment.Foreground.z, m_environment.Midground.z);
        }
    }

    public void MoveToPosition(Vector3 position, bool userInput, NavigatorBehaviour navigator)
    {
        if (userInput)
        {
            // With BorderLimitRight.x at -10 and BorderLimitLeft.x at 10, x is kept within
            // -12..12, which is 2 units beyond each border.
            position.x = Mathf.Clamp(position.x, m_environment.BorderLimitRight.x - 2f, m_environment.BorderLimitLeft.x + 2f);
        }
        navigator.Move(position, userInput);
    }

    public bool AvoidObstacles(NavigatorBehaviour n)
    {
        // The ray starts 0.5 units above the navigator's origin and covers 35% of the way to the
        // current waypoint, testing only the furniture mask.
        float distance = Vector3.Distance(n.transform.position + new Vector3(0,0.5f,0), n.waypoints[n.currentWaypoint]) * ObstacleAvoidanceDistanceTweak;
        Ray ray = new Ray(n.transform.position + new Vector3(0,0.5f,0), (n.waypoints[n.currentWaypoint] - n.transform.position).normalized);
        Debug.DrawRay(n.transform.position + new Vector3(0, 0.5f, 0), (n.waypoints[n.currentWaypoint] - n.transform.position).normalized * distance);
        RaycastHit hit;
        bool hitCollider = false;
        if (Physics.Raycast(ray, out hit, distance, LayerMasksDefinitions.GetInstance().furnitureLayerMask.value))
        {
            // A detour is planned only for a different collider, so hitting the same obstacle
            // again does not restart the route; the method still returns true.
            if (hit.collider != n.currentObstacle)
            {
                n.currentObstacle = hit.collider;
                WayAroundCollider(hit.collider, n);
            }
            hitCollider = true;
            Debug.Log("Avoid Obstacles: "+hitCollider);
        }
        return hitCollider;
    }

    void WayAroundCollider(Collider col, NavigatorBehaviour n)
    {
        Vector3[] points = new Vector3[3];
        Vector3 final = n.movementDestination;
        // sign is +1 when the destination has the larger x and -1 otherwise; Mathf.Sign gives 1
        // for 0.
        float sign = Mathf.Sign(final.x - n.transform.position.x);

        // These are corners 1 unit beyond the obstacle's bounds in x and +z. points[0] is on the
        // navigator's side, points[1] on the far side, and the destination comes last.
        points[0] = col.bounds.center + new Vector3((col.bounds.extents.x + 1) * -sign, 0, col.bounds.extents.z + 1);
        points[1] = col.bounds.center + new Vector3((col.bounds.extents.x + 1) * sign, 0, col.bounds.extents.z + 1);
        points[2] = final;

        // If the navigator is already past the near corner in its direction of travel, that
        // waypoint keeps the navigator's x, so the navigator does not walk back.
        if (((sign == 1 && n.transform.position.x < points[0].x) || (sign == -1 && n.transform.position.x > points[0].x)))
        {
            points[0].x = n.transform.position.x;
        }

        // If the destination lies short of the far corner, it fills both later slots. It takes the
        // z of the corner nearer in x, so the navigator stops beside the obstacle instead of
        // rounding it.
        if (sign == 1 && final.x < points[1].x || sign == -1 && final.x > points[1].x)
        {
            final.z = Mathf.Abs(points[0].x - final.x) <= Mathf.Abs(points[1].x - final.x) ? points[0].z : points[1].z;
            points[1] = final;
            points[2] = final;
        }

        if(Mathf.Sign(points[0].x - n.transform.position.x) != sign)
        {
            points[0].x = n.transform.position.x;
        }

        n.Move(points);
    }

    const float spawnHorizontalOffset = 2;
    public void MoveToEnvironment(Vector3 target, NavigatorBehaviour n, float spawnXOffset = spawnHorizontalOffset)
    {
        //Out of sight mechanic
        if (!n.mainRenderer.isVisible)
        {
            Camera mainCamera = CameraManager.GetInstance().GetMainCamera();
            Vector3 cameraPos = new Vector3(mainCamera.transform.position.x, target.y, target.z);
            float sign = Mathf.Sign(n.transform.position.x - cameraPos.x);
            float distance = mainCamera.GetComponent<CameraBehaviour>().Offset.z;
            float fovRad = mainCamera.fieldOfView * Mathf.Deg2Rad;
            // Converts the vertical field of view to a horizontal one: 2·atan(tan(v/2)·aspect).
            float FOVx = 2 * Mathf.Atan(Mathf.Tan(fovRad / 2) * mainCamera.aspect);
            float FOVxDeg = 180 / Mathf.PI * FOVx;

            float half = FOVxDeg / 2;
            float arco2 = 180 - (90 + half);
            // This uses the law of sines with the Rad2Deg factors cancelling. The result equals
            // distance·tan(half), the half-width of the view at the camera offset; an offset of 10
            // with a 45° half-angle gives 10.
            float hypotenuse = (distance * (Mathf.Sin(half * Mathf.Deg2Rad) * Mathf.Rad2Deg)) /
                (Mathf.Sin(arco2 * Mathf.Deg2Rad) * Mathf.Rad2Deg);

            // The navigator is placed that half-width plus spawnXOffset (2 by default) away from
            // the camera's x.
            n.transform.position = cameraPos + new Vector3((hypotenuse + spawnXOffset) * sign, 0, 0);
        }

        // A navigator that is already moving keeps its route and is not sent to the target.
        if (!n.Moving)
        {
            n.Move(target, false);
        }
    }

    bool IsPointInScreenRegion(Vector3 point)
    {
        // The bounds are inclusive, so a point exactly on a screen edge counts as inside.
        return point.x >= 0 && point.x <= Screen.width && point.y >= 0 && point.y <= Screen.height;
    }
}
