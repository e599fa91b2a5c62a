/*
 * Loads a texture from Resources by path and sets it on the label's first material.
 */
using UnityEngine;

public class FreemiumParcelView : MonoBehaviour 
{
	[SerializeField]
	private MeshRenderer m_labelRenderer;

	public void SetTexture(string path)
	{
		Texture2D tex = Resources.Load<Texture2D>(path);
		m_labelRenderer.materials[0].mainTexture = tex;
	}
}
