using UnityEngine;

public class SeedView : DraggableObject
{
	// The plant that grows from this seed once it is sown in a garden slot
	public GardenPlant plant;

	public void DestroySeed()
	{
		// A seed in the character's hands leaves them first
		Holder holder = Target.GetComponentInParent<Holder>();
		// Only lets go when the holder actually holds this seed, so an unrelated held object stays
		// put.
		if (holder != null && holder.HeldObject == Target)
		{
			holder.Drop();
		}

		Tweens.StopTweens(Target);
		Destroy(Target.gameObject);
	}
}
