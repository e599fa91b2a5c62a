/*
 * Null-tolerant extension methods that attach callbacks to uGUI controls, either through their
 * built-in events or through EventTrigger entries added to the control's GameObject.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RENNOTIA
{
	public static class SGUIExt
	{
		/// <summary>
		/// Listeners accumulate: each call adds one and nothing is removed.
		/// </summary>
		public static void SetCallback(this Button btn, UnityEngine.Events.UnityAction callback)
		{
			if (btn != null)
				btn.onClick.AddListener(callback);
		}

		public static void SetCallback(this Toggle toggle, UnityEngine.Events.UnityAction<bool> callback)
		{
			if (toggle != null)
				toggle.onValueChanged.AddListener(callback);
		}

		public static void SetCallback(this Slider slider, UnityEngine.Events.UnityAction<float> callback)
		{
			if (slider != null)
				slider.onValueChanged.AddListener(callback);
		}

		public static void SetPointerUp(this Slider slider, UnityEngine.Events.UnityAction<PointerEventData> callback)
		{
			if (slider == null)
				return;

			// Reuses an EventTrigger already on the object or adds one; each call appends a new
			// entry, so two calls fire two callbacks per release.
			EventTrigger eventTrigger = slider.GetComponent<EventTrigger>();
			if (eventTrigger == null)
				eventTrigger = slider.gameObject.AddComponent<EventTrigger>();

			EventTrigger.Entry entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.PointerUp;
			// PointerUp events carry PointerEventData, so the cast narrows the base argument for
			// the callback.
			entry.callback.AddListener((data) => callback((PointerEventData)data));
			
			eventTrigger.triggers.Add(entry);
		}

		public static void SetSelect(this Dropdown dropdown, UnityEngine.Events.UnityAction<BaseEventData> callback)
		{
			if (dropdown == null)
				return;

			EventTrigger eventTrigger = dropdown.GetComponent<EventTrigger>();
			if (eventTrigger == null)
				eventTrigger = dropdown.gameObject.AddComponent<EventTrigger>();

			EventTrigger.Entry entry = new EventTrigger.Entry();
			// Fires when the dropdown becomes the selected object.
			entry.eventID = EventTriggerType.Select;
			entry.callback.AddListener((data) => callback(data));
			
			eventTrigger.triggers.Add(entry);
		}
		
		public static void SetTouch(this Dropdown dropdown, UnityEngine.Events.UnityAction<BaseEventData> callback)
		{
			if (dropdown == null)
				return;

			EventTrigger eventTrigger = dropdown.GetComponent<EventTrigger>();
			if (eventTrigger == null)
				eventTrigger = dropdown.gameObject.AddComponent<EventTrigger>();

			EventTrigger.Entry entry = new EventTrigger.Entry();
			// Same trigger as SetPointerUp, but the callback gets the event data uncast.
			entry.eventID = EventTriggerType.PointerUp;
			entry.callback.AddListener((data) => callback(data));
			
			eventTrigger.triggers.Add(entry);
		}
	}
}
