/*
 * Lets a recipient eat dropped food. When a dropped draggable carries an EdibleObject, either on
 * itself or on its Target, the food object is destroyed and an eating effect plays at the mouth in
 * the food's main and detail colours. Food being dragged is also pulled toward a point just in
 * front of the mouth.
 */
using UnityEngine;

public class FoodEater : Recipient 
{
    public Transform mouthPosition;

    private void Start()
    {
        OnDroppedObject += CheckForFood;
    }

    private void CheckForFood(DraggableObject draggable)
    {
        // Looks for the food on the draggable first, then on its Target.
        EdibleObject food = draggable.GetComponent<EdibleObject>();
        if (food == null)
        {
            food = draggable.Target.GetComponent<EdibleObject>();
        }

        if (food != null)
        {
            DestroyImmediate(food.gameObject);
            EffectsManager.GetInstance().EatingEffect(mouthPosition.position, food.mainColor, food.detailColor);
        }
    }

	public override Vector3 GetPivotPosition(DraggableObject draggable)
	{
		EdibleObject food = draggable.GetComponent<EdibleObject>();
		if (food == null)
		{
			food = draggable.Target.GetComponent<EdibleObject>();
		}
		
		if (food != null)
		{
			// Half a unit along the mouth's forward direction; draggables without food use the
			// base recipient pivot.
			return mouthPosition.position + mouthPosition.forward * 0.5f;
		}

		return base.GetPivotPosition(draggable);
	}
}
