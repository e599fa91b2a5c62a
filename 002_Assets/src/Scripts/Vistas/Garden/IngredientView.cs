using UnityEngine;

public class IngredientView : CarriableItemView<Ingredient>
{
    // What is put on the cake when this ingredient is used as a topping (the ingredient itself when none).
    public GameObject toppingPrefab;

    // Ingredients are defined among the cooking ingredients, not among the plain carriable items.
    public override Ingredient Model
    {
        get
        {
            if (m_model == null)
            {
                // Looked up once by ModelId and cached; a null result is looked up again on the
                // next access.
                m_model = ItemsDefinitions.GetInstance().GetCookingIngredient(ModelId);
            }
            return m_model;
        }
    }
}
