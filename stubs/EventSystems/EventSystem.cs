// Stands in for UnityEngine.EventSystems: EventSystem (current; pointerTarget is host-only: the UI
// object under the host's pointer), the pointer handler interfaces and the event data, EventTrigger
// (its pointer enter/exit entries, which the scene editor's recycle bin used).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject pointerTarget;
		void Awake() { current = this; }
		public bool IsPointerOverGameObject() { return pointerTarget != null && pointerTarget.activeInHierarchy; }
		// the host has one pointer, so every pointer id is over what it is over
		public bool IsPointerOverGameObject(int pointerId) { return IsPointerOverGameObject(); }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }

	public enum EventTriggerType { PointerEnter = 0, PointerExit = 1 }

	// runs each entry whose eventID matches the event received
	public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public class TriggerEvent : UnityEvent<BaseEventData> { }
		public class Entry
		{
			public EventTriggerType eventID;
			public TriggerEvent callback = new TriggerEvent();
		}
		public List<Entry> triggers = new List<Entry>();

		void Execute(EventTriggerType id, BaseEventData eventData)
		{
			foreach (Entry e in triggers)
				if (e.eventID == id) e.callback.Invoke(eventData);
		}
		public virtual void OnPointerEnter(PointerEventData eventData) { Execute(EventTriggerType.PointerEnter, eventData); }
		public virtual void OnPointerExit(PointerEventData eventData) { Execute(EventTriggerType.PointerExit, eventData); }
	}

	public class BaseEventData
	{
		internal BaseEventData(EventSystem eventSystem) { }
	}
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
