/*
 * Drives a pet dog through a fetch game. It waits at a spot, gets excited when the ball is picked
 * up, runs to the thrown ball and carries it back along randomised waypoints, then drops it, or
 * eats it when the ball is a treat. BallActivityManager events start these reactions, hover events
 * from the pressable base start and end petting, and coroutines move the dog frame by frame. Each
 * movement routine increments m_routineIndex, keeps a copy, and goes on only while the two still
 * match, so any later increment cancels it at its next check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DogBehaviour : PressableObject
{

    /// <summary>
    /// Shared no-argument signature for the dog's five events; Stop clears four of them and
    /// OnDestroy clears two.
    /// </summary>
    public delegate void DogActionHandler();
    public event DogActionHandler OnEatenTreat;
    public event DogActionHandler OnDroppedBall;
    public event DogActionHandler OnPickedBall;
    public event DogActionHandler OnPettingStart;
    public event DogActionHandler OnPettingEnd;

    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    private Transform m_ball;
    public  Transform master;
    [SerializeField]
    private Holder m_holder;
    public Transform head;

    [SerializeField]
    private BallActivityManager m_ballActivityManager;

    /// <summary>
    /// Generation counter for coroutines: a routine stores the value after incrementing it and
    /// stops once another increment changes it.
    /// </summary>
    private int m_routineIndex;
    /// <summary>
    /// While true, hover petting is ignored; it is set when a treat is dropped and cleared when
    /// EatTreat finishes.
    /// </summary>
    private bool m_eatingTreat;
    private bool m_sleeping;
    /// <summary>
    /// Set when a throw arrives during petting, so RollEnd can start the chase once petting ends.
    /// </summary>
    private bool m_chaseBall;
    private bool m_isBallTreat;
    [SerializeField]
    private float m_runSpeed = 5;
    [SerializeField]
    private float m_walkSpeed = 3;
    [SerializeField]
    private AudioClip m_eating;
    [SerializeField]
    private AudioClip[] m_barks;
    [SerializeField]
    private AudioClip m_groan;
    [SerializeField]
    private AudioClip m_happy_growl;
    [SerializeField]
    private AudioClip[] m_pantings;
    [SerializeField]
    private AudioClip m_pantingLoop;

    [SerializeField]
    private Collider m_colliderMain;
    [SerializeField]
    private Collider m_colliderPetting;

    public Transform waitingSpot;
    public Transform userBallSpot;
    /// <summary>
    /// Yield instructions cached once and reused by every run of the coroutines.
    /// </summary>
    private WaitForSeconds secondDelay = new WaitForSeconds(1);
    private WaitForSeconds pickBallDelay = new WaitForSeconds(0.3f);
    private WaitForSeconds returnToMiffyDelay = new WaitForSeconds(10);
    /// <summary>
    /// Makes trips alternate: after a carry to the user spot the next carry goes to the master, and
    /// PrepareToPlay schedules ReturnBallToMiffy while it is true.
    /// </summary>
    private bool m_returnToUser;

    /// <summary>
    /// Values set in this class are 0 idle, 1 running, 2 excited, 3 very excited or picking up, 4
    /// petting and 11 walking; only 1 selects the run speed.
    /// </summary>
    private int m_state; // 0=idle, 1=running

    [SerializeField]
    private GameObject m_tongue;

    public bool Sleeping
    {
        get
        {
            return m_sleeping;
        }
        set
        {
            m_sleeping = value;
        }
    }

    /// <summary>
    /// True only when the holder's held object is the dog's current ball transform.
    /// </summary>
    public bool HoldingBall
    {
        get
        {
            if (m_ball == null)
            {
                return false;
            }
            return m_holder.HeldObject == m_ball;
        }
    }

    // Use this for initialization
    void Start()
    {
        // Replaces any manager assigned in the Inspector with the first one found in the scene.
        m_ballActivityManager = FindObjectOfType<BallActivityManager>();
        OnHoverEnter += RollBack;
        OnHoverExit += RollEnd;
    }

    /// <summary>
    /// Each call adds another subscription to both manager events, then sends the dog to the
    /// waiting spot.
    /// </summary>
    public void StartActivity()
    {
        m_ballActivityManager.OnBallPicked += BallPickedUpExcitement;
        m_ballActivityManager.OnBallThrown += ChaseBall;
        StartCoroutine(PrepareToPlay());
    }


    /// <summary>
    /// Starts petting when the pointer hovers the dog, unless it is already petting, eating or
    /// asleep.
    /// </summary>
    void RollBack()
    {
        if (m_state == 4 || m_eatingTreat || m_sleeping)
        {
            return;
        }
        // The increment ends any counter-checked routine, such as a chase or LookAtBall.
        m_routineIndex++;
        StopCoroutine("LookAtBall");
        // Camera offset in the dog's local space; a positive x rolls the dog to -25 degrees around
        // z, anything else to +25.
        Vector3 relativeVector = transform.InverseTransformDirection(CameraManager.GetInstance().GetActiveCamera().transform.position - transform.position);

        Quaternion targetRotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, relativeVector.x > 0 ? -25 : 25);
        StartCoroutine(RotateToPosition(targetRotation));
        m_state = 4;
        m_animator.SetTrigger("Petting");
        StartPanting();
        m_colliderPetting.enabled = true;
        if (OnPettingStart != null)
        {
            OnPettingStart();
        }
    }
    /// <summary>
    /// Ends petting: it stops every coroutine, silences the panting loop, returns to idle, and then
    /// either runs the chase that was deferred during petting or goes back to watching the ball.
    /// </summary>
    void RollEnd()
    {
        if (m_eatingTreat || m_sleeping)
        {
            return;
        }
        StopAllCoroutines();
        m_routineIndex++;
        StopSounds();
        Idle();
        if (OnPettingEnd != null)
        {
            OnPettingEnd();
        }
        if (m_chaseBall)
        {
            ChaseBall(m_ball.GetComponent<Rigidbody>());
        }
        else
        {
            StartCoroutine("LookAtBall");
        }
        m_colliderPetting.enabled = false;
    }

    /// <summary>
    /// Assigns the ball and its treat flag; only a positive delay also schedules a chase.
    /// </summary>
    public void SetBall(Transform ball, bool isTreat = false, float chaseDelay = 0)
    {
        m_ball = ball;
        m_isBallTreat = isTreat;
        if (chaseDelay > 0)
        {
            StartCoroutine(ChaseBallDelayed(chaseDelay));
        }
    }

    IEnumerator ChaseBallDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        StartCoroutine(ChaseBallRoutine());
    }

    /// <summary>
    /// Re-enables the main collider that ChaseBall disables and shows the tongue again.
    /// </summary>
    public void Idle()
    {
        m_state = 0;
        m_animator.SetTrigger("Idle");
        m_colliderMain.enabled = true;
        m_tongue.SetActive(true);
    }

    /// <summary>
    /// Ignored while petting.
    /// </summary>
    public void BallPickedUpExcitement(Rigidbody ball)
    {
        if (m_state == 4)
        {
            return;
        }
        // GetComponentInChildren searches this GameObject too, so the collider disabled is the
        // first one found on it or below it.
        GetComponentInChildren<Collider>().enabled = false;
        m_routineIndex++;
        m_ball = ball.transform;
        // Range(0, 100) yields 0 to 99, so values 0 to 59 (60%) pick the milder reaction.
        int rand = UnityEngine.Random.Range(0, 100);
        if (rand < 60)
        {//Excited
            m_state = 2;
            m_animator.SetTrigger("Excitement_0");
            Groan();
        }
        else
        {//VERY Excited
            m_state = 3;
            m_animator.SetTrigger("Excitement_1");
            Growl();
        }
        StartCoroutine(LookAtBall());
        m_tongue.SetActive(false);
    }

    /// <summary>
    /// During petting the throw is only remembered; otherwise the main collider is turned off and
    /// the chase is started by name.
    /// </summary>
    public void ChaseBall(Rigidbody ball)
    {
        if (m_state == 4)
        {
            m_chaseBall = true;
            return;
        }
        m_routineIndex++;
        m_ball = ball.transform;
        m_colliderMain.enabled = false;
        m_chaseBall = false;
        StartCoroutine("ChaseBallRoutine");
    }

    // Runs towards the ball position
    // After reaching, picks up the ball and carries to waypoints or user position
    IEnumerator ChaseBallRoutine()
    {
        // Takes its own generation, so a delayed or repeated start cancels an earlier chase; after
        // the one-second pause it runs and barks only if no other routine began meanwhile.
        m_routineIndex++;
        int index = m_routineIndex;
        yield return secondDelay;

        if (index == m_routineIndex)
        {
            Run();
            Bark();
        }
        
        // The last waypoint is refreshed every frame to follow a rolling ball, and kept at the
        // dog's height so LookAt never tilts the body.
        var ballPosition = m_ball.position;
        ballPosition.y = transform.position.y;
        Vector3[] waypoints = new Vector3[]{
                    ballPosition,
                };

        int waypoint = 0;
        int obstaclesFound = 0;

        while (index == m_routineIndex && waypoint < waypoints.Length)
        {
            ballPosition = m_ball.position;
            ballPosition.y = transform.position.y;
            waypoints[waypoints.Length - 1] = ballPosition;
            transform.LookAt(waypoints[waypoint]);
            // At most five detours per leg; after that the dog heads straight for the waypoint.
            if (obstaclesFound < 5 && AvoidObstacles(ref waypoints, ref waypoint))
            {
                ++obstaclesFound;
            }
            transform.Translate(0, 0, GetMoveSpeed() * Time.deltaTime);
            // Arrival threshold is two frames of movement; running at 5 units/s at 60 fps, that is
            // about 0.17 units.
            if (Vector3.Distance(transform.position, waypoints[waypoint]) <= GetMoveSpeed() * 2 * Time.deltaTime)
            {
                if (waypoint == waypoints.Length - 1)
                { //last waypoint
                    //Jump Excitement
                    m_state = 3;
                    m_animator.SetTrigger("Excitement_1");

                    bool continueChasing = false;
                    // A ball more than 1 unit above the dog is still in the air, so the dog jumps
                    // in place until it lands or moves away.
                    while ((index == m_routineIndex) && (m_ball.position.y - transform.position.y) > 1)
                    {
                        ballPosition = m_ball.position;
                        ballPosition.y = 0;

                        // m_state is 3 here, so GetMoveSpeed gives the walk speed; with the
                        // default 3, the chase restarts if the ball is more than 6 units away,
                        // measured to the ball projected onto y = 0.
                        if (Vector3.Distance(transform.position, ballPosition) > GetMoveSpeed() * 2)
                        {
                            Run();
                            continueChasing = true;
                            break;
                        }
                        yield return null;
                    }
                    if (continueChasing)
                    {
                        yield return null;
                        // Skips the waypoint increment, so the same last waypoint is chased again.
                        continue;
                    }

                }
                ++waypoint;
            }
            yield return null;
        }

        // At this point the dog is in the same position as the ball
        // Pick the ball up
        if (index == m_routineIndex)
        {
            //Pick up ball
            m_state = 3;
            m_animator.SetTrigger("PickBall");
            PickupBall();
            Bark();
            yield return pickBallDelay;
            // Equal chance of trotting or running back.
            if (Random.Range(0.0f, 100.0f) > 50)
            {
                Walk();
            }
            else
            {
                Run();
            }
        }

        // After the ball is picked, determine where to carry the ball to.
        // Option 1 : carry ball to master/waiting place
        // Option 2 : carry ball to user ball location
        Vector3 masterPosition = m_isBallTreat ? this.waitingSpot.position : master.position + new Vector3(-1, 0, 1);

        // Treats always go to the waiting spot; any other ball goes to the master offset by (-1,
        // 0, 1). After a trip to the user spot the flag is cleared, so this trip goes to the
        // master; otherwise a non-treat has a 30% chance of going to the user spot.
        if (m_returnToUser)
        {
            m_returnToUser = false;
        }
        else if (!m_isBallTreat && Random.Range(0f, 100f) > 70)
        { //30% chance of dropping at user spot;
            m_returnToUser = true;
            masterPosition = userBallSpot.position;
        }

        masterPosition.y = transform.position.y;

        var direction = (masterPosition - transform.position);

        // Two intermediate points at one third and two thirds of the way, each turned by a random
        // yaw; a 9-unit trip gets points 3 and 6 units out, up to 60 and 45 degrees off the
        // straight line.
        waypoints = new Vector3[]{
                    transform.position + Quaternion.Euler(0, Random.Range(-60f, 60f), 0) * (direction * 0.33f),     //first waypoint in a random direction
                    transform.position + Quaternion.Euler(0, Random.Range(-45f, 45f), 0) * (direction * 0.66f),     //second waypoint in the direction of target
                    masterPosition
                };

        waypoint = 0;
        obstaclesFound = 0;

        // Carrying ball to waiting spot / user ball position
        while (index == m_routineIndex && waypoint < waypoints.Length)
        {
            masterPosition.y = transform.position.y;
            transform.LookAt(waypoints[waypoint]);
            if (obstaclesFound < 5 && AvoidObstacles(ref waypoints, ref waypoint))
            {
                ++obstaclesFound;
            }
            // Faces the waypoint again, in case AvoidObstacles just made a detour the current
            // waypoint.
            transform.LookAt(waypoints[waypoint]);
            transform.Translate(0, 0, GetMoveSpeed() * Time.deltaTime);
            if (Vector3.Distance(transform.position, waypoints[waypoint]) <= GetMoveSpeed() * 2 * Time.deltaTime)
            {
                ++waypoint;
            }
            yield return null;
        }

        // At this point the dog arrived at waiting position/user ball
        // Drop the ball
        if (index == m_routineIndex)
        {
            // Snaps onto the target so the ball lands exactly 1 unit above it.
            transform.position = masterPosition;
            // For a normal ball, DropBall also starts PrepareToPlay, which walks the dog back to
            // the waiting spot.
            DropBall();
            m_ball.position = masterPosition + Vector3.up;
            m_eatingTreat = false;
            if (m_isBallTreat)
            {
                m_ball.position += m_ball.forward + Vector3.forward * 0.75f;
                Debug.Log("StartCoroutine - Eating");
                // Ends other counter-checked routines before eating; m_eatingTreat then blocks
                // petting until EatTreat clears it.
                ++m_routineIndex;
                m_eatingTreat = true;
                // Layer 0 is Unity's Default layer.
                m_ball.gameObject.layer = 0;
                StartCoroutine(EatTreat());
            }
        }
    }

    IEnumerator EatTreat()
    {
        m_animator.SetTrigger("Eat");
        StopSounds();
        // The eating sound starts 0.75 s after the Eat trigger, and the treat counts as eaten 1 s
        // after that.
        yield return new WaitForSeconds(0.75f);
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().PlaySound(source, m_eating, false, true);
        yield return new WaitForSeconds(1f);
        m_eatingTreat = false;
        if (OnEatenTreat != null)
        {
            OnEatenTreat();
        }
    }

    /// <summary>
    /// After 10 seconds with no other routine started, the dog chases the ball again from wherever
    /// it lies.
    /// </summary>
    IEnumerator ReturnBallToMiffy()
    {
        ++m_routineIndex;
        int index = m_routineIndex;
        yield return returnToMiffyDelay;
        if (index == m_routineIndex)
        {
            StartCoroutine(ChaseBallRoutine());
        }
    }

    // Check for obstacles while running. Improved pathing coming from the ball to the user.
    bool AvoidObstacles(ref Vector3[] waypoints, ref int waypoint)
    {
        // Casts a 3-unit ray forward from 1 unit above the dog's feet against character and
        // furniture layers.
        var ray = new Ray(transform.position + Vector3.up, transform.forward);

        if (Physics.Raycast(ray, out var hit, 3, LayerMasksDefinitions.GetInstance().characterFurnitureLayerMask))
        {
            // Holds one detour plus the waypoints not yet reached; with 3 waypoints at index 1,
            // the result is detour, old[1], old[2], and the index resets to 0.
            Vector3[] newWaypoints = new Vector3[waypoints.Length - waypoint + 1];
            // The detour sits 3 units to the dog's right of the hit object's pivot, not of the hit
            // point.
            newWaypoints[0] = hit.transform.position + transform.right * 3;
            newWaypoints[0].y = transform.position.y;

            for (int i = 1; i < newWaypoints.Length; ++i)
            {
                newWaypoints[i] = waypoints[waypoint + i - 1];
                newWaypoints[i].y = transform.position.y;
            }

            waypoints = newWaypoints;
            waypoint = 0;

            return true;
        }

        return false;
    }

    // On ball drop, walks to waiting spot.
    IEnumerator PrepareToPlay()
    {
        // The increment also ends the chase routine when DropBall calls this.
        ++m_routineIndex;
        int index = m_routineIndex;

        // Random offset of up to 1 unit on x and z, so the dog doesn't stop on exactly the same
        // point.
        Vector3 waitPosition = waitingSpot.position + new Vector3(Random.Range(-1f, 1f), 0, Random.Range(-1f, 1f));
        Walk();

        while (index == m_routineIndex && Vector3.Distance(transform.position, waitPosition) > m_walkSpeed * 2 * Time.deltaTime)
        {
            waitPosition.y = transform.position.y;
            transform.LookAt(waitPosition);
            transform.Translate(0, 0, m_walkSpeed * Time.deltaTime);
            yield return null;
        }

        if (index == m_routineIndex)
        {
            var target = m_ball.position;
            target.y = transform.position.y;
            transform.LookAt(target);
            Idle();
            Panting();

            // A ball left at the user spot is fetched again later by ReturnBallToMiffy.
            if (m_returnToUser)
            {
                StartCoroutine(ReturnBallToMiffy());
            }
        }
    }
    /// <summary>
    /// Keeps turning toward the ball on the horizontal plane until another routine increments the
    /// counter; does nothing while sleeping.
    /// </summary>
    IEnumerator LookAtBall()
    {
        if (m_sleeping)
        {
            yield break;
        }
        m_routineIndex++;
        int index = m_routineIndex;
        while (index == m_routineIndex)
        {
            var ballPosition = m_ball.position;
            ballPosition.y = transform.position.y;
            // A Lerp factor of deltaTime*10 closes about 17% of the remaining angle per frame at
            // 60 fps, so the turn eases out.
            this.transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.LookRotation(ballPosition - transform.position), Time.deltaTime * 10);
            yield return null;
        }

    }
    /// <summary>
    /// Not tied to the counter; it ends within 1 degree of the target or when StopAllCoroutines
    /// runs.
    /// </summary>
    IEnumerator RotateToPosition(Quaternion desiredRotation)
    {
        while (Quaternion.Angle(transform.rotation, desiredRotation) > 1)
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, desiredRotation, Time.deltaTime * 10);
            yield return 0;
        }
    }


    // External calls for movement
    public void Prepare()
    {
        StartCoroutine(PrepareToPlay());
    }
    public void PickupBall()
    {
        // Parents the ball through the holder, then raises OnPickedBall.
        m_holder.Hold(m_ball);
        OnPickedBall();
    }
    public void DropBall()
    {
        // Releases whatever the holder has; only a normal ball sends the dog back to wait.
        m_holder.Drop();
        if (!m_isBallTreat)
        {
            StartCoroutine(PrepareToPlay());
        }
        OnDroppedBall();

    }

    float GetMoveSpeed()
    {
        // Any state other than 1, including Walk's 11, uses the walk speed.
        return m_state == 1 ? m_runSpeed : m_walkSpeed;
    }

    public void Run()
    {
        m_tongue.SetActive(false);
        m_state = 1;
        m_animator.SetTrigger("Run");
    }

    public void Walk()
    {
        m_tongue.SetActive(false);
        m_state = 11;
        m_animator.SetTrigger("Trot");
    }

    public void Bark()
    {
        // The integer Range excludes its upper bound, so every index is a valid bark.
        int rand = UnityEngine.Random.Range(0, m_barks.Length);
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().PlaySound(source, m_barks[rand], false, false);
    }

    public void Groan()
    {
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().PlaySound(source, m_groan, false);
    }

    public void Growl()
    {
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().PlaySound(source, m_happy_growl, false);
    }

    public void Panting()
    {
        int rand = UnityEngine.Random.Range(0, m_pantings.Length);
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().PlaySound(source, m_pantings[rand], false);
    }

    public void StartPanting()
    {
        AudioSource source = this.GetComponent<AudioSource>();
        // Plays the panting clip looping; StopSounds or RollEnd ends it.
        AudioManager.GetInstance().PlaySound(source, m_pantingLoop, true);
    }

    public void StopSounds()
    {
        AudioSource source = this.GetComponent<AudioSource>();
        AudioManager.GetInstance().StopSound(source);
    }

    /// <summary>
    /// Drops the ball, stops every routine and clears four event lists, leaving OnEatenTreat
    /// subscribers in place.
    /// </summary>
    public void Stop()
    {
        m_holder.Drop();
        StopAllCoroutines();
        OnDroppedBall = null;
        OnPickedBall = null;
        OnPettingStart = null;
        OnPettingEnd = null;
    }

    void OnDestroy()
    {
        OnDroppedBall = null;
        OnPickedBall = null;
    }

}
