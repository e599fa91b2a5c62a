/*
 * StartSpawning makes Spawn repeat every m_interval seconds, starting at once, until Stop;
 * SetColor tints only the instances spawned after it.
 */
using UnityEngine;

// Spawns its prefab (the bath's bubbles) at its position over time, tinted with the set colour.
public class Spawner : MonoBehaviour
{
	[SerializeField]
	private GameObject m_prefab;

	[SerializeField]
	private float m_interval = 1f;

	private Color m_color = Color.white;
	private bool m_tinted;

	public void StartSpawning()
	{
		// Cancelling first keeps a second StartSpawning from running two repeats at once.
		CancelInvoke("Spawn");
		InvokeRepeating("Spawn", 0f, m_interval);
	}

	public void Stop()
	{
		CancelInvoke("Spawn");
	}

	public void SetColor(Color color)
	{
		m_color = color;
		m_tinted = true;
	}

	private void Spawn()
	{
		if (m_prefab == null)
		{
			return;
		}

		GameObject instance = Instantiate(m_prefab, transform.position, transform.rotation);

		if (m_tinted)
		{
			Renderer[] renderers = instance.GetComponentsInChildren<Renderer>();
			for (int i = 0; i < renderers.Length; i++)
			{
				// Renderer.material gives each renderer its own copy, so the prefab's shared
				// material keeps its colour.
				renderers[i].material.color = m_color;
			}
		}
	}
}
