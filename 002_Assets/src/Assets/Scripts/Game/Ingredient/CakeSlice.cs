/*
 * An edible cake slice whose cake and icing renderers can be tinted, and which passes drops on its
 * child basket to OnToppingPlaced. The icing starts at zero scale and grows back to its authored
 * scale each time icing is set. The chosen colours are also stored as the slice's main and detail
 * colours.
 */
using UnityEngine;
using System.Collections;

public class CakeSlice : EdibleObject
{
	public delegate void ToppingHandler(DraggableObject draggable);
	
	public Transform ToppingPivot;
	[SerializeField]
	Renderer m_icingRenderer;
	[SerializeField]
	Transform m_icingTransform;
	[SerializeField]
	Renderer m_cakeRenderer;
	[SerializeField]
	BoxCollider m_recipientCollider;
	[SerializeField]
	BoxCollider m_draggingCollider;
	Vector3 m_defaultScale;

	public event ToppingHandler OnToppingPlaced;

	void Start ()
	{
		// The authored icing scale is saved before it is shrunk to zero, because IcingGrowRoutine
		// grows the icing back toward it.
		m_defaultScale = m_icingTransform.localScale;
		m_icingTransform.localScale = Vector3.zero;

		var basketView = GetComponentInChildren<BasketView> ();
		basketView.OnDroppedObject += (draggable) => {
			// Passes each object dropped into the child basket to OnToppingPlaced subscribers such
			// as Cake.
			OnToppingPlaced (draggable);
		};
	}

	public void SetCakeColor (Color color)
	{
		m_cakeRenderer.material.color = color;
		mainColor = color;
	}

	public void SetIcing(Color color)
	{
		m_icingRenderer.material.color = color;
		detailColor = color;
		StartCoroutine(IcingGrowRoutine());
	}

	IEnumerator IcingGrowRoutine ()
	{
		m_icingTransform.localScale = Vector3.zero;
		// Unity's Vector3 != uses an approximate comparison, so the loop ends once the scale is
		// close enough to the default.
		while (m_icingTransform.localScale != m_defaultScale) {
			// Each frame closes a fraction of the remaining gap equal to deltaTime*2, for example
			// about 3.3% per frame at 60 fps, which gives an ease-out growth.
			m_icingTransform.localScale = Vector3.Lerp(m_icingTransform.localScale, m_defaultScale, Time.deltaTime * 2.0f);
			yield return 0;
		}
	}

	public void EnableDragging(bool enable)
	{
		if (m_draggingCollider != null) {
			m_draggingCollider.gameObject.SetActive (enable);
		}
	}

	public void EnableToppingRecipient (bool enable)
	{
		if (m_recipientCollider != null) {
			// Every collider on the recipient collider's GameObject is switched, not only the one
			// referenced here.
			var colliders = m_recipientCollider.GetComponents<Collider>();
			for (var i = 0; i < colliders.Length; i++) {
				colliders [i].enabled = enable;
			}
		}
	}

	void OnDestroy()
	{
		// The dragging collider's GameObject is destroyed together with the slice.
		if (m_draggingCollider != null) {
			Destroy (m_draggingCollider.gameObject);
		}
	}
}
