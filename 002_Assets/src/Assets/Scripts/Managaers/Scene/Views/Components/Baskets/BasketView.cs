/*
 * A basket recipient that keeps a Basket model whose capacity is the number of slots, and rebuilds
 * the slot visuals when items are put in or removed. Dropping an ingredient view puts its model in
 * the basket and, optionally, destroys the dropped object. Clicking the basket opens it when it
 * has items, releasing each slotted view; otherwise the character holds the basket in the right
 * hand. At day end the basket returns to its starting pose.
 */
using UnityEngine;
using static Tweens;

public class BasketView : Recipient
{
    public bool destroyAfterCloning = true;

	Vector3 m_startPos;
	Quaternion m_startRot;

	Basket m_model;
	[SerializeField]
	Transform[] m_slots;

	public Basket Model {
		get {
			return m_model;
		}
	}

	void Awake ()
	{
		m_model = new Basket ();
		// Both model events rebuild the whole slot view from CarriedItems.
		m_model.OnPutInBasket += (item) => { UpdateView (); };
		m_model.OnRemovedFromBasket += (item) => { UpdateView (); };
		// The capacity is set to the number of slot transforms.
		m_model.m_maxItems = m_slots.Length;

		var draggable = GetComponent<DraggableObject> ();
		var character = CharacterBehaviour.GetInstance ();

		draggable.OnClicked += () => {
			if (Model.CarriedItems.Count > 0) {
				OpenBasket ();
			} else {
				character.HoldSide ();
				// The basket tweens to the right-hand pivot over 0.5 seconds, and then the
				// character's Holder takes it.
				Tweens.PlayTweenPosition (transform, character.HandPivotRight, 0f, 0.5f, Tweens.EasingMode.outQuad, () => {
					character.GetComponent<Holder> ().Hold (transform);
				});
			}
		};

		m_startPos = transform.position;
		m_startRot = transform.rotation;
		// The subscription is removed in OnDestroy, so the singleton does not keep calling a
		// destroyed view.
		Singleton<TimeController>.Instance.OnDayEnd += DayEnd;
	}

	void OnDestroy ()
	{
		Singleton<TimeController>.Instance.OnDayEnd -= DayEnd;
	}

	void DayEnd (int day)
	{
		transform.position = m_startPos;
		transform.rotation = m_startRot;
	}

	public void PutIn (CarriableItem item)
	{
		m_model.PutIn (item);
	}

	public void OpenBasket ()
	{
		for (int i = 0; i < m_slots.Length; i++) {
			if (m_slots [i].childCount > 0) {
				Transform child = m_slots [i].GetChild (0);
				// The object is detached from its slot, so it keeps its world position and is
				// moved up and forward before its Released handling runs.
				child.parent = null;
				Tweens.PlayTweenPosition(child, child.position + new Vector3(0f, 1f, 1f), 0f, 0.5f, EasingMode.inQuad, EasingMode.outQuad, EasingMode.inQuad, () => {
					var draggable = child.GetComponent<DraggableObject>();
					if (draggable != null) {
						draggable.Released();
					}
				});
			}
		}
		// The list is cleared directly instead of through RemoveItem, after the slotted objects
		// have already been detached.
		m_model.CarriedItems.Clear ();
	}

	public void RemoveItem (CarriableItemView<Ingredient> item)
	{
		// Unparenting first keeps this object out of UpdateView, which destroys the first child of
		// each slot.
		item.transform.parent = null;
		RemoveItem (item.Model);
	}

	public void RemoveItem (CarriableItem item)
	{
		m_model.RemoveItem (item);
	}

	public override void DropOnRecipient (DraggableObject draggable)
	{
		var carriableItemView = draggable.GetComponent<CarriableItemView<Ingredient>> ();
		if (carriableItemView != null) {
			// The dropped object is destroyed, and UpdateView spawns the basket's own copy from
			// the model's prefab.
			if (destroyAfterCloning) {
				Tweens.StopTweens (draggable.Target);
				Destroy (draggable.gameObject);
			}
			m_model.PutIn (carriableItemView.Model);
		}
		base.DropOnRecipient (draggable);
	}

	void UpdateView ()
	{
		for (int i = 0; i < m_slots.Length; i++) {
			if (m_slots [i].childCount > 0) {
				// DestroyImmediate brings the slot's childCount to zero before the new instance is
				// parented; Destroy would wait until the end of the frame.
				DestroyImmediate (m_slots [i].GetChild (0).gameObject, false);
			}
		}
		// Item i goes into slot i, so the number of items must not exceed the number of slots.
		for (int i = 0; i < m_model.CarriedItems.Count; i++) {
			var prefab = Resources.Load<CarriableItemView<Ingredient>> (m_model.CarriedItems[i].ItemPrefabPath);
			var instance = Instantiate(prefab);
			instance.transform.parent	= m_slots[i];
			// The prefab's carriedOffset and carriedEulerAngles set its pose inside the slot.
			instance.transform.localPosition = instance.carriedOffset;
			instance.transform.localEulerAngles = instance.carriedEulerAngles;
		}
	}
}
