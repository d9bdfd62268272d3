// Stand-in for the Unity engine's UI Selectable and Button (no renderer): a Button fires onClick
// on a pointer click when it is enabled and its object is active. The pointer
// handlers are public virtual so SmallGear.GearButton can override them.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler
	{
		public enum Transition
		{
			ColorTint
		}

		public Transition transition { get; set; } = Transition.ColorTint;
		public Graphic targetGraphic { get; set; }

		public Image image
		{
			get { return targetGraphic as Image; }
			set { targetGraphic = value; }
		}

		public virtual void OnPointerEnter(PointerEventData eventData)
		{}

		public virtual void OnPointerExit(PointerEventData eventData)
		{}

		public virtual void OnPointerDown(PointerEventData eventData)
		{}

		public virtual void OnPointerUp(PointerEventData eventData)
		{}
	}

	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent
		{}

		private ButtonClickedEvent _onClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return _onClick; }
			set { _onClick = value; }
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if(!IsActive())
			{
				return;
			}
			onClick.Invoke();
		}
	}
}
