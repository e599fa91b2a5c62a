/*
 * Adds tap visuals to the emission toggle, and they run only when a character is assigned. After
 * the base press flips emission on, the character looks at the tap, with its Stop scheduled after
 * three seconds, and the water mesh is shown and animated. Turning the tap off cancels the look
 * and hides the mesh. Reset hides the mesh before the base reset stops emission.
 */
using System.Collections;
using UnityEngine;

public class SinkTap : PressableSwitchParticleSystem
{
    [SerializeField]
    private float m_scaleFactor = 0.02f;
    [SerializeField]
    private CharacterBehaviour m_character;
    [SerializeField]
    private MeshRenderer m_waterFlowMesh;
    [SerializeField]
    private AnimationCurve m_waterFlowCurve;

    public override void Pressed()
    {
        base.Pressed();
        if (m_character != null)
        {
            // base class determines if we are emitting
            if (isEmitting)
            {
                // start tap
                m_character.HeadLookAt.LookAt(gameObject.transform);
                m_character.HeadLookAt.Invoke("Stop", 3.0f);
                m_waterFlowMesh.gameObject.SetActive(true);
                StartCoroutine(AnimateWaterMesh());
            }
            else
            {
                // stop tap
                m_character.HeadLookAt.CancelInvoke("Stop");
				m_character.HeadLookAt.Stop();
                m_waterFlowMesh.gameObject.SetActive(false);
            }
        }
    }

    public override void Reset()
    {
        m_waterFlowMesh.gameObject.SetActive(false);
        base.Reset();
    }

    IEnumerator AnimateWaterMesh()
    {
        if (m_waterFlowMesh == null || m_waterFlowCurve == null)
        {
            yield break;
        }

        Vector3 scale = m_waterFlowMesh.transform.localScale;
        Vector3 trans = m_waterFlowMesh.transform.localPosition;
        float x = 0f;

        // Ends by itself once emission is turned off, then restores the mesh's starting scale and
        // position.
        while (isEmitting)
        {
            // x grows by deltaTime times m_scaleFactor, e.g. 0.02 per second, so a curve keyed
            // over 0 to 1 spans about 50 seconds; the curve value scales only X and Z.
            x += (Time.deltaTime * m_scaleFactor);
            float y = m_waterFlowCurve.Evaluate(x);
            m_waterFlowMesh.transform.localScale = new Vector3((scale.x * y), scale.y, (scale.z * y));
            yield return 0;
        }

        m_waterFlowMesh.transform.localScale = scale;
        m_waterFlowMesh.transform.localPosition = trans;
    }
}
