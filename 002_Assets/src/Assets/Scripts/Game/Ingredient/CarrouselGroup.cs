/*
 * Groups several carrousels. Releasing a carrousel advances it only if it is the group's focused
 * one, and Next does nothing when no carrousel has focus.
 */
using UnityEngine;
using System.Collections.Generic;

public class CarrouselGroup : MonoBehaviour
{
	[SerializeField]
	List<Carrousel> m_carrousels;

	Carrousel m_carrouselOnFocus;

	public List<Carrousel> Carrousels
	{
		get { return m_carrousels; }
    }

    void Start ()
	{
		for (int i = 0; i < m_carrousels.Count; i++) {
			// A per-iteration copy of i, so each release handler compares its own carrousel.
			var index = i;
			m_carrousels [i].OnReleased += () => {
				if (m_carrousels [index] == m_carrouselOnFocus) {
					Next ();
				}
			};
		}
	}

	public void Next ()
	{
		if (m_carrouselOnFocus != null) {
			m_carrouselOnFocus.Next ();
		}
	}
}
