using UnityEngine;
using System;
using System.Collections.Generic;

public class SeedBag : PressableObject
{
	public event Action<SeedView> OnCollectedSeed;

	public Animator animator;

	[SerializeField] SeedView m_seedPrefab;
	List<Recipient> m_specifiedRecipients = new List<Recipient>();
	SeedView m_draggedSeed;
	bool m_draggedSeedDropped;

	public void SetSpecifiedRecipients(List<Recipient> recipients)
	{
		// Copies the list, so later changes to the caller's list do not change which recipients
		// new seeds get.
		m_specifiedRecipients = new List<Recipient>(recipients);
	}

	// Takes a new seed out of the bag
	public SeedView GetSeed()
	{
		SeedView seed = Instantiate(m_seedPrefab, transform.position, m_seedPrefab.transform.rotation);
		for (int i = 0; i < m_specifiedRecipients.Count; i++)
		{
			seed.AddSpecifiedRecipient(m_specifiedRecipients[i]);
		}
		return seed;
	}

	// Pressing the bag takes a seed out of it, and the seed follows the finger
	public override void Pressed()
	{
		base.Pressed();

		SeedView seed = GetSeed();
		m_draggedSeed = seed;
		m_draggedSeedDropped = false;
		// Another press can replace m_draggedSeed while an older seed still exists. The identity
		// check lets only the seed that is currently dragged set the dropped flag.
		seed.OnDroppedOnRecipient += delegate(Recipient recipient)
		{
			if (seed == m_draggedSeed)
				m_draggedSeedDropped = true;
		};

		if (OnCollectedSeed != null)
			OnCollectedSeed(seed);

		DragManager dragManager = DragManager.GetInstance();
		dragManager.DragPivot.position = seed.Target.position;
		dragManager.DragObject(seed);
	}

	// Releasing the bag drops the seed on the recipient under the finger, or puts it back in the bag
	public override void Released()
	{
		base.Released();

		// Clears m_draggedSeed before deciding, so a second release does nothing. A seed that did
		// not land on a recipient goes back into the bag by being destroyed.
		if (m_draggedSeed != null)
		{
			SeedView seed = m_draggedSeed;
			seed.Released();
			m_draggedSeed = null;

			if (!m_draggedSeedDropped)
			{
				seed.DestroySeed();
			}
			else if (animator != null)
			{
				animator.SetTrigger("PuffClose");
			}
		}
	}
}
