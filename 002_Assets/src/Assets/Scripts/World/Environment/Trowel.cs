/*
 * Fits only a garden slot that has no plant and has not been dug, and only if the base fit check
 * passes.
 */
using UnityEngine;

public class Trowel : DraggableObject
{
	public override bool FitOnRecipient(Recipient recipient)
	{
		if (base.FitOnRecipient(recipient))
		{
			var slot = recipient.GetComponent<GardenSlotView>();
			if (slot != null && slot.Model.Plant == null && !slot.Model.Dug)
			{
				return true;
			}
		}

		return false;
	}
}
