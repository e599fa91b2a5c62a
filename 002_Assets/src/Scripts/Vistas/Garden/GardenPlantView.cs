/*
 * Displays a garden plant model in one of two looks: a growth-stage prefab chosen by level while
 * the plant is in the ground, and the harvested item prefab once it is carried. SetModel must run
 * first; it subscribes to the model's level and watering events and builds the initial graphics.
 * The first OnCarried turns the view into the harvested item and raises OnHarvested, and from then
 * on UpdateView no longer reloads stage prefabs. Sow and Grow only add sound, tween, particle and
 * animation feedback.
 */
using UnityEngine;

public class GardenPlantView : CarriableItemView<GardenPlant> 
{
    public delegate void HarvestingHandler();

    /// <summary>
    /// The current graphics child; it is replaced, and the old one destroyed, whenever the look
    /// changes.
    /// </summary>
    private GameObject m_viewGraphics;

    public HarvestingHandler OnHarvested;

    public ParticleSystem growFeedbackParticles;

    [SerializeField]
    private AudioSource m_feedbackAudioSource;

    [SerializeField]
    private AudioClip m_growFeedbackAudioClip;

    [SerializeField]
    private AudioClip m_sowFeedbackAudioClip;

    /// <summary>
    /// Does nothing when the source or the clip is unassigned; otherwise the clip replaces whatever
    /// the source held.
    /// </summary>
    private void PlaySfxClip(AudioClip clip, float delay = 0.0f)
    {
        if (m_feedbackAudioSource == null) { return; }
        if (clip == null) { return; }
        m_feedbackAudioSource.clip = clip;
        m_feedbackAudioSource.PlayDelayed(delay);
    } 

    void Start () 
    {
        OnCarried += delegate()
        {
            UpdateViewHarvested();
        };

        OnDropped += delegate()
        {
            UpdateView();
        };
	}

    public void SetModel(GardenPlant model)
    {
        // A model with an empty ItemID is rejected before any event subscription, so this view is
        // not bound to it.
        if (model.ItemID == string.Empty)
        {
            Debug.LogError("Invalid Plant Model.");
            return;
        }

        m_model = model;
        m_model.OnLevelChanged += OnLevelChanged;
        m_model.OnWatered += Grow;
        UpdateView();
    }

	/// <summary>
	/// Once true it stays true: UpdateView stops swapping stage prefabs and OnHarvested is not
	/// raised again.
	/// </summary>
	private bool m_harvested = false;

	public void Sow()
	{
        // play feedback
        PlaySfxClip(m_sowFeedbackAudioClip);
    }
	public void Grow()
	{
		// Growth feedback plays only below the last level; for example, with LevelLimit 3 it plays
		// at levels 0 and 1 but not at 2.
		if (m_model.Level < m_model.LevelLimit-1) 
		{            
			// Scales the graphics to 1.1 times their current size; the sound and particles play in
			// the tween's completion callback.
			Tweens.PlayTweenLocalScale(m_viewGraphics.transform, m_viewGraphics.transform.localScale * 1.1f, 2, 1,Tweens.EasingMode.inQuad,delegate() 
			{ 
                PlaySfxClip(m_growFeedbackAudioClip);
				growFeedbackParticles.Play();
			});
			if (m_viewGraphics != null)
			{
				Animator anim = m_viewGraphics.GetComponentInChildren<Animator>();
				if (anim != null)
				{
					anim.Play ("Grow");
				}
			}
		}
	}

    public GardenPlant GetModel() { return m_model; }

    private void OnLevelChanged(int level, int changeAmount)
    {
        UpdateView();
    }

    public void UpdateViewHarvested()
    {
        if (m_model != null)
        {
			// Builds the item graphics on the first harvest, or again if the graphics are missing.
			if(!m_harvested || m_viewGraphics == null)
			{
                Debug.Log("Harvested");
				// Without an item prefab path the plant keeps its stage graphics, and returning
				// here skips setting the harvest flag and raising the event.
				if(string.IsNullOrEmpty(m_model.ItemPrefabPath))
				{
					UpdateView();
					return;
				}
				if(m_viewGraphics != null)
				{
					Destroy(m_viewGraphics);
				}
				GameObject prefab = Resources.Load<GameObject>(m_model.ItemPrefabPath);
				m_viewGraphics = Instantiate(prefab);
				m_viewGraphics.transform.parent = this.transform;
				
				DraggableObject draggable = m_viewGraphics.GetComponent<DraggableObject>();
				// Unlike the stage graphics, the harvested item's draggable and colliders are
				// switched on so it can be picked up and moved.
				if (draggable != null)
				{
                    Debug.Log(draggable);
					draggable.AddChild(this);
					draggable.Target = this.transform;
					draggable.enabled = true;
					
					Collider[] colliders = draggable.GetComponents<Collider>();
					
					for (int i = 0; i < colliders.Length; ++i)
						colliders[i].enabled = true;

                    DraggableGravity gravity = draggable.GetComponent<DraggableGravity>();
                    if (gravity != null)
                    {
                        Debug.Log("Gravity");
                        Debug.Log(gravity);
                        Debug.Log(GetComponent<DraggableGravity>());
                        Debug.Log(GetComponent<DraggableGravity>().rotationOffset);
                        Debug.Log(gravity.rotationOffset);
                        // Copies the item prefab's gravity rotation offset onto this view's own
                        // DraggableGravity.
                        GetComponent<DraggableGravity>().rotationOffset = gravity.rotationOffset;
                    }
				}
			}
        }
		m_viewGraphics.transform.localPosition = Vector3.zero;
		m_viewGraphics.transform.localRotation = Quaternion.identity;

		// Marks the harvest and raises OnHarvested exactly once; GardenSlotView listens for this
		// to clear its slot.
		if(!m_harvested)
		{
			m_harvested = true;
			if (OnHarvested != null)
			{
				OnHarvested();
			}
		}
    }

	public void UpdateView() 
	{
		if (m_model != null && !m_harvested)
		{
			// The stage prefab name is indexed by the current level, so PrefabName needs an entry
			// for every level the model can reach.
			GameObject prefab = Resources.Load<GameObject>("Items/Plants/"+m_model.PrefabName[m_model.Level]);
			// The new instance is created before the old one is destroyed, and then takes its
			// place.
			GameObject go = Instantiate(prefab);
			if (m_viewGraphics != null)
			{
				Destroy(m_viewGraphics);
			}
			m_viewGraphics = go;
			m_viewGraphics.transform.parent = this.transform;
			m_viewGraphics.transform.localPosition = Vector3.zero;
			m_viewGraphics.transform.localRotation = Quaternion.identity;
			DraggableObject draggable = m_viewGraphics.GetComponent<DraggableObject>();
			if (draggable != null)
			{
				draggable.AddChild(this);
				draggable.Target = this.transform;
				// While planted, the graphics' draggable and colliders are disabled, so the plant
				// cannot be dragged until it is harvested.
				draggable.enabled = false;

				Collider[] colliders = draggable.GetComponents<Collider>();

				for (int i = 0; i < colliders.Length; ++i)
						colliders[i].enabled = false;
			}
		}
		// Re-zeroes the local pose even when nothing was reloaded, such as when the harvested item
		// is dropped.
		m_viewGraphics.transform.localPosition = Vector3.zero;
		m_viewGraphics.transform.localRotation = Quaternion.identity;
	}
}
