/*
 * Cake coordinates a set of slices. When an icing object hovers over it, the drag is released and
 * a coroutine parents the icing to the icing animation, replays that animation, tints every slice
 * and raises OnIcedCake. When a topping lands on one slice, the same topping is dropped onto every
 * other slice with the same index parity, so toppings alternate around the cake. Slice dragging is
 * switched off at start.
 */
using System.Collections;
using UnityEngine;

public class Cake : Recipient
{
    public delegate void IcingHandler();

	[SerializeField]
	CakeSlice[] m_slices;
	[SerializeField]
	Animation m_icingAnimation;
	bool m_repeatingToppings;

	public event IcingHandler OnIcedCake;

	void Start ()
	{
		OnHoverEnter += (draggable) => {
			var icing = draggable.GetComponent<CakeIcing>();
			if (icing != null) {
				FindObjectOfType<DragManager>().Release();
				StartCoroutine(IceCakeRoutine(icing));
            }
        };
        for (int i = 0; i < m_slices.Length; i++) {
            // A per-iteration copy of i, so each handler keeps its own slice index rather than the
            // loop's final value.
            var index = i;
            m_slices [i].OnToppingPlaced += (draggable) => {
                // Dropping onto the other slices raises their OnToppingPlaced too; this flag stops
                // those nested events from repeating the topping again.
                if (!m_repeatingToppings) {
                    RepeatTopping (m_slices [index], draggable, index);
                }
            };
        }
        EnableSliceDragging (false);
    }

	IEnumerator IceCakeRoutine (CakeIcing icing)
    {
        yield return new WaitForSeconds (0.1f);
        icing.transform.parent = m_icingAnimation.transform;
		icing.GetComponent<ReturnToPosition>().Return();
		Tweens.PlayTweenLocalPosition (icing.transform, Vector3.zero, 0.3f, Tweens.EasingMode.outQuad);

		// Calling Stop before Play restarts the animation from the beginning, even if it is still
		// running.
		m_icingAnimation.Stop();
		m_icingAnimation.Play();
		SetIcing (icing.GetColor ());
		icing.DropFluid();
	}

	void RepeatTopping(CakeSlice slice, DraggableObject topping, int index)
	{
		m_repeatingToppings = true;

		// Example: with six slices, a drop on slice 3 gives offset 1, so slices 1 and 5 also
		// receive the topping, and slice 3 is skipped.
		var offset = index % 2;
        for (int i = 0; i < m_slices.Length; i++) {
            if (m_slices [i] != slice && i % 2 == offset) {
                m_slices [i].GetComponentInChildren<BasketView> ().DropOnRecipient (topping);
            }
        }

        m_repeatingToppings = false;
	}

    public void SetIcing(Color color)
	{
		for (int i = 0; i < m_slices.Length; i++) {
			m_slices[i].SetIcing(color);
        }
        // The null check avoids invoking the event when it has no subscribers.
        if(OnIcedCake != null)
        {
            OnIcedCake();
        }
	}

	public void SetCakeColor(Color color)
    {
        for (int i = 0; i < m_slices.Length; i++)
        {
            m_slices[i].SetCakeColor(color);
        }
    }

    public void EnableRecipient(bool enable)
	{
        GetComponent<BoxCollider>().enabled = enable;
	}

    public void EnableSliceToppingRecipients(bool enable)
    {
        for (int i = 0; i < m_slices.Length; i++)
        {
            m_slices[i].EnableToppingRecipient(enable);
        }
	}

	public void EnableSliceDragging(bool enable)
    {
		for (int i = 0; i < m_slices.Length; i++)
        {
            m_slices[i].EnableDragging(enable);
        }
    }
}
