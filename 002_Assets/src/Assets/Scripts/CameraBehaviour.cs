/*
 * Keeps a camera trailing the character along x, clamped to the current environment's borders, and
 * moves it when EnvironmentManager starts or ends an environment transition. Awake subscribes to
 * both events. BeginTransition turns off following and clamping, then either tweens the camera
 * toward a border of the new environment or snaps the target to its midground. EndTransition turns
 * both back on. LateUpdate skips all movement while m_envTransition is set.
 */
using System.Collections;
using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    /// <summary>
    /// Multiplies the per-frame lerp factor in LateUpdate, so higher values close the gap faster.
    /// </summary>
    [SerializeField] float m_speed = 3f;
    
    /// <summary>
    /// Point the camera tracks; the camera sits at this position plus m_offset.
    /// </summary>
    [SerializeField] Transform m_target = null;
    [SerializeField] CharacterBehaviour m_character = null;
    [SerializeField] Vector3 m_offset = Vector3.zero;

    float m_offsetDistanceX = 0f;

    bool m_followCharacter = true;
    bool m_constrain = true;
    
    Transform m_transform;

    Environment m_currentEnvironment;
    
    bool m_envTransition = false;

    public Vector3 Offset
    {
        get { return m_offset; }
    }

    void Awake()
    {
        m_transform = transform;

        EnvironmentManager env = FindObjectOfType<EnvironmentManager>();

        // Read once here; after this only BeginTransition replaces it.
        m_currentEnvironment  = env.CurrentEnvirontment;

        env.BeginTransition += delegate(EnvironmentTransitionEventArgs t)
        {
            m_currentEnvironment = t.Environment;

            m_constrain = false;
            m_followCharacter = false;
            
            if (t.TransitionTime > 0)
            {
                m_envTransition = transform;
                
                Vector3 cameraTarget = m_currentEnvironment.BorderLimitLeft;

                // A camera left of the new midground aims at the right border limit; otherwise it
                // keeps the left one.
                if (m_transform.position.x < m_currentEnvironment.Midground.x)
                    cameraTarget = m_currentEnvironment.BorderLimitRight;
                
                StartCoroutine(DoCameraTransition(cameraTarget, t.TransitionTime, t.PushInTransitionOffset, t.MiffyTarget));
            }
            else
            {
                // With no transition time there is no tween: the target snaps to the midground and
                // the offset comes straight from the environment.
                m_offsetDistanceX = 0f;
                m_target.position = m_currentEnvironment.Midground;
                m_envTransition = false;  
                
                SetOffsetDistance(m_currentEnvironment.CameraDistance, m_currentEnvironment.CameraHeight);
            }
        };
        
        env.EndTransition += delegate()
        {
            m_envTransition = false;
            
            m_followCharacter = true;
            m_constrain = true;
        };
    }

    IEnumerator DoCameraTransition(Vector3 cameraTarget, float transitionTime, float pushInTimeOffset, Vector3 miffyTarget)
    {
        Vector3 start = m_transform.position;
        // The z written into cameraTarget here is also what m_target receives on the next line.
        Vector3 target = new Vector3(cameraTarget.x, miffyTarget.y + m_currentEnvironment.CameraHeight, cameraTarget.z = m_currentEnvironment.Midground.z + m_currentEnvironment.CameraDistance);

        m_target.position = cameraTarget;

        Tweens.PlayTweenPosition(m_transform, target, 0f, transitionTime, Tweens.EasingMode.outQuad,
            delegate { 
                SetOffsetDistance(m_currentEnvironment.CameraDistance, m_currentEnvironment.CameraHeight);
                m_offsetDistanceX = Mathf.Abs(cameraTarget.x - miffyTarget.x);
            });
        // Yields once; the tween carries on without this coroutine.
        yield return 0;
    }

    void LateUpdate()
    {
        if (m_envTransition)
            return;

        Vector3 targetPosition = m_target.position;
        
        if(m_followCharacter)
            targetPosition.x = m_character.transform.position.x;
        
        // The target's height and depth are pinned to the environment midground every frame; only
        // x follows the character.
        targetPosition.y = m_currentEnvironment.Midground.y;
        targetPosition.z = m_currentEnvironment.Midground.z;
        
        m_target.position = targetPosition;

        // The lerp factor grows with the x gap: with speed 3, deltaTime 0.02 and a gap of 5, t =
        // 0.3. Vector3.Lerp clamps t to at most 1.
        m_transform.position = Vector3.Lerp(m_transform.position, targetPosition + m_offset, Time.deltaTime * m_speed * Mathf.Abs(targetPosition.x - m_transform.position.x));

        ConstrainToEnvironmentLimits();
    }

    /// <summary>
    /// Jumps the camera to target plus offset with no smoothing and no clamping.
    /// </summary>
    public void FixPosition()
    {
        Vector3 targetPosition = m_target.position;

        m_transform.position = targetPosition + m_offset;
    }

    void ConstrainToEnvironmentLimits()
    {

        if (m_constrain)
        {
            // BorderLimitLeft.x serves as the largest allowed x and BorderLimitRight.x as the
            // smallest, so only one side can clamp per call.
            if (m_transform.position.x > m_currentEnvironment.BorderLimitLeft.x)
            {
                m_transform.position = new Vector3(m_currentEnvironment.BorderLimitLeft.x, m_transform.position.y, m_transform.position.z);
            }
            else if (m_transform.position.x < m_currentEnvironment.BorderLimitRight.x)
            {
                m_transform.position = new Vector3(m_currentEnvironment.BorderLimitRight.x, m_transform.position.y, m_transform.position.z);
            }

            // Height is capped at 3 units above the midground.
            if (m_transform.position.y > m_currentEnvironment.Midground.y + 3f)
            {
                m_transform.position = new Vector3(m_transform.position.x, m_currentEnvironment.Midground.y + 3f, m_transform.position.z);
            }
        }
    }

    /// <summary>
    /// Changes only depth and height; the x part of the offset stays as set.
    /// </summary>
    void SetOffsetDistance(float distance, float height)
    {
        m_offset.z = distance;
        m_offset.y = height;
    }
}
