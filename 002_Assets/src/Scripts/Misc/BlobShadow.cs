/*
 * Each late frame, casts a ray down from above a caster and lays this flat shadow on the floor it
 * hits.
 */
using UnityEngine;

public class BlobShadow : MonoBehaviour
{
    [SerializeField]
    private Transform m_shadowCaster;

    private Transform m_transform;
    private Quaternion m_rotation;

    void Start()
    {
        m_transform = transform;
        m_rotation = Quaternion.Euler(90, 0, 0);
    }

    void LateUpdate()
    {
        // Starting one unit up lets the ray reach a floor the caster stands on; on a miss within
        // 100 units the shadow stays where it was.
        Ray r = new Ray(m_shadowCaster.position + Vector3.up, Vector3.down);
        RaycastHit hit;

        if(Physics.Raycast(r, out hit, 100, LayerMasksDefinitions.GetInstance().floorLayerMask))
        {
            m_transform.position = hit.point + new Vector3(0, 0.01f, 0);
            m_transform.rotation = m_rotation;
        }
    }
}
