// Stand-in for the Unity engine's pointer events (UnityEngine.EventSystems): PointerEventData and
// the IPointer*Handler / drag handler interfaces that the stand-in input module
// (StandaloneInputModule) calls on the object under the pointer.
namespace UnityEngine.EventSystems
{
	public class PointerEventData
	{
		public Vector2 position;
		public Vector2 pressPosition;
		public Vector2 delta;
		public GameObject pointerPress;
		public GameObject pointerDrag;
		public bool eligibleForClick;
		public bool dragging;
	}

	public interface IEventSystemHandler
	{}

	public interface IPointerEnterHandler : IEventSystemHandler
	{
		void OnPointerEnter(PointerEventData eventData);
	}

	public interface IPointerExitHandler : IEventSystemHandler
	{
		void OnPointerExit(PointerEventData eventData);
	}

	public interface IPointerDownHandler : IEventSystemHandler
	{
		void OnPointerDown(PointerEventData eventData);
	}

	public interface IPointerUpHandler : IEventSystemHandler
	{
		void OnPointerUp(PointerEventData eventData);
	}

	public interface IPointerClickHandler : IEventSystemHandler
	{
		void OnPointerClick(PointerEventData eventData);
	}

	public interface IDragHandler : IEventSystemHandler
	{
		void OnDrag(PointerEventData eventData);
	}
}
