using UnityEngine;

// Puts an object back where it started (world position and rotation): on Return(), and by itself while enabled
// when it has fallen far below that place. A Holder disables it while the object is carried.
public class ReturnToPosition : MonoBehaviour
{
    // How far below its start the object may fall before it is put back.
    [SerializeField]
    private float m_fallDistance = 20.0f;

    private Vector3 m_startPosition;
    private Quaternion m_startRotation;
    private bool m_started;

    void Start()
    {
        if (!m_started)
        {
            m_startPosition = transform.position;
            m_startRotation = transform.rotation;
            m_started = true;
        }
    }

    void Update()
    {
        if (transform.position.y < m_startPosition.y - m_fallDistance)
        {
            Return();
        }
    }

    public void Return()
    {
        Start();

        transform.position = m_startPosition;
        transform.rotation = m_startRotation;

        Rigidbody rigidbody = GetComponent<Rigidbody>();
        if (rigidbody != null && !rigidbody.isKinematic)
        {
            rigidbody.velocity = Vector3.zero;
        }
    }
}
