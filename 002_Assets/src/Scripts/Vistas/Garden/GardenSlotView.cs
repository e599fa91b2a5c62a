/*
 * Shows one garden slot's ground state and owns the plant view growing in it. SetModel binds the
 * GardenSlot, subscribes to its dig and sow events and builds the view. UpdateView picks the
 * ground graphics from the model: empty-slot graphics when the slot is planted or untouched, and
 * dug-soil graphics when it is dug but has no plant. SetPlant creates a plant view on demand, and
 * that view's OnHarvested clears the slot's plant, watered and dug flags, so the next refresh
 * shows an empty slot.
 */
using UnityEngine;

public class GardenSlotView : Recipient 
{
    private GardenSlot m_model;

    private GameObject m_viewGraphics;

    [SerializeField]
    private GardenPlantView m_gardenPlantViewPrefab;
    private GardenPlantView m_gardenPlantView;

    [SerializeField]
    private GameObject m_emptySlotPrefab;

    [SerializeField]
    private GameObject m_digSoilPrefab;

    public GardenSlot Model
    {
        get { return m_model;  }
    }

    public void SetModel(GardenSlot model)
    {
        m_model = model;
        m_model.OnDug += Dig;
        m_model.OnSowed += Sow;

        if (m_model.Plant != null)
        {
            SetPlant(m_model.Plant);
        }

        UpdateView();
    }

    public void Dig()
    {
        // The refresh is invoked by name after 1.7 seconds, so the string must stay in step with
        // the UpdateView method name.
        Invoke("UpdateView", 1.7f);
    }

    public void Sow(GardenPlant seed)
    {
        // A newly sown seed starts unwatered.
        m_model.Watered = false;

        SetPlant(seed);
        m_gardenPlantView.Sow();
        UpdateView();
    }

    public void SetPlant(GardenPlant plant)
    {
        if (string.IsNullOrEmpty(plant.ItemID))
        {
            Debug.LogError("Invalid Plant Model");
            return;
        }

        // A slot holds only one plant view; if a view already exists, it keeps its current model
        // and only the slot's Plant is replaced.
        if (m_gardenPlantView == null)
        {
            m_gardenPlantView = Instantiate(m_gardenPlantViewPrefab);
            m_gardenPlantView.transform.parent = this.transform;
            m_gardenPlantView.transform.localPosition = Vector3.zero;
            m_gardenPlantView.SetModel(plant);
            // Harvesting detaches the view from the slot; its GameObject is not destroyed here.
            m_gardenPlantView.OnHarvested += RemovePlant;
        }

        m_model.Plant = plant;
    }

    private void RemovePlant()
    {
        if (m_gardenPlantView != null)
        {
            m_gardenPlantView.OnHarvested -= RemovePlant;
        }

        // Clearing the reference means the next SetPlant creates a fresh view.
        m_gardenPlantView = null;
        m_model.Plant = null;
        m_model.Watered = false;
        m_model.Dug = false;
    }

    public void UpdateView()
    {
		if (m_viewGraphics != null)
		{
			Destroy(m_viewGraphics);
		}
        // A planted slot uses the empty-slot graphics as the ground under the plant, then
        // refreshes the plant view or creates it if it is missing.
        if (m_model.Plant != null)
        {
			m_viewGraphics = Instantiate(m_emptySlotPrefab);
            m_viewGraphics.transform.parent = this.transform;
            m_viewGraphics.transform.localPosition = Vector3.zero;


			if (m_gardenPlantView != null)
			{
				m_gardenPlantView.UpdateView();
			}
			else
			{
				SetPlant(m_model.Plant);
			}
        }
        else
        {
            if (m_model.Dug)
            {
				m_viewGraphics = Instantiate(m_digSoilPrefab);
				m_viewGraphics.transform.parent = this.transform;
				m_viewGraphics.transform.localPosition = Vector3.zero;
            }
            else
			{
				m_viewGraphics = Instantiate(m_emptySlotPrefab);
				m_viewGraphics.transform.parent = this.transform;
				m_viewGraphics.transform.localPosition = Vector3.zero;
            }
        }
    }

    public override Vector3 GetPivotPosition(DraggableObject draggable)
    {
        // Only watering cans, trowels and seeds get the slot pivot; any other draggable gets the
        // world origin.
        if (draggable.GetComponent<WateringCan>() != null ||
            draggable.GetComponent<Trowel>() != null ||
            draggable.GetComponent<SeedView>() != null)
        {
            return m_pivot.position;
        }

        return Vector3.zero;
    }
}
