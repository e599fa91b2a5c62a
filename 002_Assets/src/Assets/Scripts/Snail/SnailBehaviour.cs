/*
 * A clickable snail crawls a closed loop of waypoints, driven by a state machine that Update and
 * the animation listener's callbacks share. The callbacks start and stop crawling and sequence the
 * turn toward the next waypoint. Update moves and rotates the snail and times its hiding. One
 * cycle runs Idle, BeginMove to Moving, waypoint reached to BeginTurning, EndMove to Turning,
 * aligned to EndTurning, and Turned back to Idle. A click hides the snail and remembers its state;
 * after 4.5 seconds it reappears, and the Appeared callback resumes crawling or turning according
 * to that state.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;

enum SnailState
{
    Idle,
    Hiding,
    Appearing,
    Moving,
    Turning,
    BeginTurning,
    EndTurning,
}

public class SnailBehaviour : PressableObject
{
    /// <summary>
    /// Changed both in Update and in the listener callbacks subscribed in Start.
    /// </summary>
    private SnailState m_state = SnailState.Idle;
    /// <summary>
    /// State at the moment of hiding; the Appeared callback uses it to choose the animation to
    /// resume with.
    /// </summary>
    private SnailState m_prevState = SnailState.Idle;
    [SerializeField] private Animator m_animator;
    
    [SerializeField] private AudioSource m_popInAudioSource;
    [SerializeField] private AudioSource m_popOutAudioSource;

    /// <summary>
    /// Seconds spent hiding; reset to zero when the snail reappears.
    /// </summary>
    private float m_timer = 0.0f;
    
    [SerializeField] private SnailAnimationListener m_animationListener;

    [SerializeField] private GameObject[] m_waypoints;
    /// <summary>
    /// Index of the waypoint being approached; it wraps around so the path loops.
    /// </summary>
    private int m_waypointIdx = 0;

    private void Start()
    {
        // Without a listener none of the callback-driven transitions below take place.
        if (m_animationListener != null)
        {
            m_animationListener.BeginMove += () =>
            {
                // Crawling starts only from Idle, so a move callback during hiding or turning is
                // ignored.
                if (m_state == SnailState.Idle)
                {
                    m_state = SnailState.Moving;
                }
            };
            
            m_animationListener.EndMove += () =>
            {
                // When the crawl animation stops after a waypoint is reached, the turn animation
                // starts and Update begins rotating.
                if (m_state == SnailState.BeginTurning)
                {
                    m_animator.SetTrigger("Turn");
                    m_state = SnailState.Turning;
                }
                // A stop during a plain crawl returns to Idle until the next move callback.
                if (m_state == SnailState.Moving)
                {
                    m_state = SnailState.Idle;
                }
            };
            
            m_animationListener.Turned += () =>
            {
                // A turn is only finished once Update has aligned the snail with the next
                // waypoint.
                if (m_state == SnailState.EndTurning)
                {
                    m_animator.SetTrigger("TurnToMove");
                    m_state = SnailState.Idle;
                }
            };
            
            m_animationListener.Appeared += () =>
            {
                m_animator.ResetTrigger("Appear");
                // A snail hidden while idle or crawling resumes in Idle. One hidden mid-turn, or
                // in BeginTurning, resumes Turning toward the already advanced waypoint.
                switch (m_prevState)
                {
                    case SnailState.Idle:
                    case SnailState.Moving:
                        m_animator.SetTrigger("AppearToMove");
                        m_state = SnailState.Idle;
                        break;
                    
                    case SnailState.Turning:
                    case SnailState.EndTurning:
                        m_animator.SetTrigger("AppearToTurn");
                        m_state = SnailState.Turning;
                        break;
                    
                    case SnailState.BeginTurning:
                        m_animator.SetTrigger("AppearToTurn");
                        m_state = SnailState.Turning;
                        break;
                }

                m_timer = 0.0f;
            };
        }
    }

    void Update()
    {
        switch (m_state)
        {
            case SnailState.Hiding:
                m_timer += Time.deltaTime;
                // After 4.5 seconds the state moves to Appearing, so this branch runs only once
                // per hide.
                if (m_timer > 4.5f)
                {
                    m_state = SnailState.Appearing;
                    
                    // The pop-out sound plays only in the gardening activity environment, 0.75
                    // seconds late.
                    if (EnvironmentManager.GetInstance().CurrentEnvirontment.name == "GardeningActivityEnvironment")
                    {
                        m_popOutAudioSource.PlayDelayed(0.75f);

                    }
                    
                    // Restores the normal animation multiplier that Hide raised to 100.
                    m_animator.SetFloat("MoveMultiplier", 1.0f);
                    m_animator.SetTrigger("Appear");
                }

                break;
                
            case SnailState.Moving:
                
                Vector3 pos = transform.position;
                Vector3 target = m_waypoints[m_waypointIdx].transform.position;
                // Crawl speed is 0.05 units per second.
                float step = Time.deltaTime * 0.05f;

                transform.position = Vector3.MoveTowards(pos, target, step);
                
                // Within 0.005 units the waypoint counts as reached. The index advances, wrapping
                // from the last waypoint to the first, and the snail waits in BeginTurning for the
                // crawl animation's stop callback.
                if (Vector3.Distance(transform.position, target) <= 0.005f)
                {
                    m_waypointIdx = (m_waypointIdx + 1) %  m_waypoints.Length;
                    m_state = SnailState.BeginTurning;
                }

                break;
                
            case SnailState.Turning:
                
                Vector3 thisPos = transform.position;
                Vector3 targetPos = m_waypoints[m_waypointIdx].transform.position;
                float turnStep = Time.deltaTime * 0.05f;

                // Rotates at most 0.05 radians per second toward the next waypoint; a zero
                // magnitude delta keeps the forward vector at unit length.
                transform.rotation = Quaternion.LookRotation(Vector3.RotateTowards(transform.forward, targetPos - thisPos, turnStep, 0.0f));

                // Under one degree off, the turn is done, and EndTurning waits for the turn
                // animation's callback.
                if (Vector3.Angle(transform.forward, targetPos - thisPos) < 1.0f)
                {
                    m_state = SnailState.EndTurning;
                }
                
                break;
        }
    }

    /// <summary>
    /// Only Idle, Moving, BeginTurning, Turning and EndTurning hide; a click while Hiding or
    /// Appearing reaches only the base handler.
    /// </summary>
    public override void Clicked()
    {
        switch (m_state)
        {
            case SnailState.Idle:
            case SnailState.Moving:
            case SnailState.BeginTurning:
                Hide("Hide");
                break;
            
            case SnailState.Turning:
            case SnailState.EndTurning:
                // A snail mid-turn hides through the TurnToHide transition.
                Hide("TurnToHide");
                break;
        }
        
        base.Clicked();
    }

    /// <summary>
    /// Bounces the snail up 0.075 units and back down with two tweens, plays the pop-in sound,
    /// speeds the animation by 100 and records the state to resume from.
    /// </summary>
    private void Hide(string trigger)
    {
        Tweens.PlayTweenPosition(transform, transform.position + new Vector3(0.0f, 0.075f, 0.0f), 0.0f, 0.1f,
            Tweens.EasingMode.outQuad, () =>
            {
                Tweens.PlayTweenPosition(transform, transform.position - new Vector3(0.0f, 0.075f, 0.0f), 0.1f,
                    Tweens.EasingMode.outQuad);
            });
        
        m_popInAudioSource.Play();
        
        m_animator.SetFloat("MoveMultiplier", 100);
        m_animator.SetTrigger(trigger);
        // The previous state has to be saved before switching, or Appeared would always see
        // Hiding.
        m_prevState = m_state;
        m_state = SnailState.Hiding;
    }

    /// <summary>
    /// Draws the waypoint loop when selected, including the closing segment from the last waypoint
    /// back to the first.
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    void OnDrawGizmosSelected()
    {
        for (int i = 0; i < m_waypoints.Length - 1; i++)
        {
            UnityEngine.Gizmos.DrawLine(m_waypoints[i].transform.position, m_waypoints[i + 1].transform.position);
        }

        UnityEngine.Gizmos.DrawLine(m_waypoints[m_waypoints.Length - 1].transform.position, m_waypoints[0].transform.position);
    }
}
