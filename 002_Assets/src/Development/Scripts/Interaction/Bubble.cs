/*
 * A pressable bubble that grows in with a tween, drifts along a direction with a sideways sine
 * sway, and destroys itself after a lifetime unless it is popped first. Popping cancels that
 * timer, shrinks the bubble, spawns pop prefabs around its collider bounds, and destroys it a
 * second later.
 */
using UnityEngine;

public class Bubble : PressableObject
{

    [SerializeField]
    private float m_sizeMin = 0.8f;
    [SerializeField]
    private float m_sizeMax = 1.2f;

    [SerializeField]
    private float m_horizontalOscilationMin = 0;
    [SerializeField]
    private float m_horizontalOscilationMax = 5;
    private float m_horizontalOscilation;

    [SerializeField]
    private float m_lifeTime = 5;

    [SerializeField]
    private Vector3 m_movementDirection = Vector3.up;
    
    private float m_spawnTime;

    [SerializeField]
    private GameObject m_popBubblePrefab;
    [SerializeField]
    private int m_popBubblesCount;

    private Transform m_transform;

    private void Awake()
    {
        m_spawnTime = Time.time;
        m_transform = transform;

        float randomScale = Random.Range(m_sizeMin, m_sizeMax);
        m_transform.localScale = Vector3.zero;
        // Scale starts at zero so the tween grows the bubble to one uniform random size between
        // m_sizeMin and m_sizeMax.
        Tweens.PlayTweenLocalScale(m_transform, new Vector3(randomScale, randomScale, randomScale), 0.15f, Tweens.EasingMode.outQuad);

        m_horizontalOscilation = Random.Range(m_horizontalOscilationMin, m_horizontalOscilationMax);

        Invoke("SelfDestroy", m_lifeTime);
    }

    private void Update()
    {
        // Sideways speed is the amplitude times the sine of seconds since spawn, so one sway cycle
        // takes about 6.28 s; Translate moves in local space.
        m_transform.Translate((m_movementDirection + Vector3.right * m_horizontalOscilation * Mathf.Sin(Time.time - m_spawnTime)) * Time.deltaTime);
    }

    public override void Pressed()
    {
        Pop();
        base.Pressed();
    }

    private void Pop()
    {
        // Stops the lifetime timer so the bubble cannot be destroyed while the pop tween is still
        // running.
        CancelInvoke("SelfDestroy");

        Vector3 poppedScale = new Vector3(m_transform.localScale.x * 0.2f, m_transform.localScale.y * 0.2f, m_transform.localScale.z);

        Tweens.PlayTweenLocalScale(m_transform, poppedScale, 0.15f, Tweens.EasingMode.inQuad, delegate 
        {
            var collider = GetComponent<Collider>();

            for (int i = 0; i < m_popBubblesCount; i++)
            {
                if (collider == null)
                {
                    GameObject.Instantiate(m_popBubblePrefab, m_transform.position, m_transform.rotation);
                }
                else
                {
                    // One random factor scales all three extents, so each spawn lies on the line
                    // between the bounds' min and max corners.
                    GameObject.Instantiate(m_popBubblePrefab, collider.bounds.center + collider.bounds.extents * Random.Range(-1.0f, 1.0f), m_transform.rotation);
                }
            }

            m_transform.localScale = Vector3.zero;
            Invoke("SelfDestroy", 1);
        });        
    }

    private void SelfDestroy()
    {
        Tweens.StopTweens(m_transform);
        Destroy(gameObject);
    }
}
