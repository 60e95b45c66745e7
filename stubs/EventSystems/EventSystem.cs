// Stands in for UnityEngine.EventSystems: EventSystem (current; pointerTarget is host-only: the UI
// object under the host's pointer), the pointer handler interfaces and the event data.
namespace UnityEngine.EventSystems
{
	public class EventSystem : MonoBehaviour
	{
		public static EventSystem current { get; set; }
		public GameObject pointerTarget;
		void Awake() { current = this; }
		public bool IsPointerOverGameObject() { return pointerTarget != null && pointerTarget.activeInHierarchy; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }

	public class BaseEventData
	{
		public BaseEventData(EventSystem eventSystem) { }
	}
	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}
}
