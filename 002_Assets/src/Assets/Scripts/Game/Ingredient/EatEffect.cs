using UnityEngine;

/// <summary>
/// Effect shown when eating, tinted with the colors of the eaten EdibleObject.
/// </summary>
public class EatEffect : MonoBehaviour
{
	public float lifeTime = 1.0f;
	[SerializeField]
	Renderer[] m_mainRenderers;
	[SerializeField]
	Renderer[] m_detailRenderers;

	void Start ()
	{
		// lifeTime is read once at Start; later changes have no effect.
		Invoke("SelfDestroy", lifeTime);
	}

	public void SetColors(Color mainColor, Color detailColor)
	{
		for (int i = 0; i < m_mainRenderers.Length; i++)
		{
			// Using .material gives each renderer its own copy, so the tint does not spread to
			// shared materials.
			m_mainRenderers[i].material.color = mainColor;
		}
		for (int i = 0; i < m_detailRenderers.Length; i++)
		{
			m_detailRenderers[i].material.color = detailColor;
		}
	}

	void SelfDestroy()
	{
		Destroy(gameObject);
	}
}
