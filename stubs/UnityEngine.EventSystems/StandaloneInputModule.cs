// Stand-in for the Unity engine's StandaloneInputModule (no renderer): each frame it reads the
// mouse from Input, finds the UI object under the pointer (PointerRaycast) and sends it pointer
// enter/exit, down, up, click and the drag events, bubbling to the nearest parent with a handler.
// Only the first active module in the scene does this, as Unity's EventSystem runs one module.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class StandaloneInputModule : UIBehaviour
	{
		// Moving this many pixels from the press point with the button held starts a drag.
		private const float _dragThreshold = 10f;

		private static readonly List<StandaloneInputModule> _modules = new List<StandaloneInputModule>();

		private PointerEventData _data = new PointerEventData();
		private List<GameObject> _hovered = new List<GameObject>();

		public bool forceModuleActive { get; set; }

		static StandaloneInputModule()
		{
			Host.Player.Resetting += () => _modules.Clear();
		}

		protected override void Awake()
		{
			base.Awake();
			_modules.Add(this);
		}

		protected void Update()
		{
			_modules.RemoveAll(m => m == null);
			if(_modules.Find(m => m.IsActive()) != this)
			{
				return;
			}
			Vector3 mouse = Input.mousePosition;
			Vector2 pos = new Vector2(mouse.x, mouse.y);
			bool onScreen = pos.x >= 0f && pos.y >= 0f && pos.x < Screen.width && pos.y < Screen.height;
			GameObject hit = onScreen ? PointerRaycast.Top(pos) : null;

			_data.delta = pos - _data.position;
			_data.position = pos;

			updateHover(hit);
			if(Input.GetMouseButtonDown(0))
			{
				press(hit);
			}
			else if(Input.GetMouseButton(0))
			{
				drag();
			}
			if(Input.GetMouseButtonUp(0))
			{
				release(hit);
			}
		}

		// Exit to the objects the pointer left, enter to the ones it is now over (the hit object and
		// its parents).
		private void updateHover(GameObject hit)
		{
			List<GameObject> chain = new List<GameObject>();
			for(Transform t = hit == null ? null : hit.transform; t != null; t = t.parent)
			{
				chain.Add(t.gameObject);
			}
			foreach(GameObject old in _hovered)
			{
				if(old != null && !chain.Contains(old))
				{
					PointerRaycast.Execute<IPointerExitHandler>(old, h => h.OnPointerExit(_data));
				}
			}
			foreach(GameObject now in chain)
			{
				if(!_hovered.Contains(now))
				{
					PointerRaycast.Execute<IPointerEnterHandler>(now, h => h.OnPointerEnter(_data));
				}
			}
			_hovered = chain;
		}

		private void press(GameObject hit)
		{
			_data.eligibleForClick = true;
			_data.dragging = false;
			_data.delta = Vector2.zero;
			_data.pressPosition = _data.position;
			_data.pointerPress = null;
			_data.pointerDrag = null;
			if(hit == null)
			{
				return;
			}
			GameObject pressed = PointerRaycast.ExecuteHierarchy<IPointerDownHandler>(hit, h => h.OnPointerDown(_data));
			if(pressed == null)
			{
				pressed = PointerRaycast.HandlerObject<IPointerClickHandler>(hit);
			}
			_data.pointerPress = pressed;
			_data.pointerDrag = PointerRaycast.HandlerObject<IDragHandler>(hit);
		}

		// A drag starts once the pointer is far enough from the press point; the press is then
		// cancelled (pointer up, no click) unless the pressed object is the one being dragged.
		private void drag()
		{
			if(_data.pointerDrag == null)
			{
				return;
			}
			if(!_data.dragging && (_data.position - _data.pressPosition).sqrMagnitude >= _dragThreshold * _dragThreshold)
			{
				_data.dragging = true;
				if(_data.pointerPress != _data.pointerDrag)
				{
					PointerRaycast.Execute<IPointerUpHandler>(_data.pointerPress, h => h.OnPointerUp(_data));
					_data.eligibleForClick = false;
					_data.pointerPress = null;
				}
			}
			if(_data.dragging && _data.delta.sqrMagnitude > 0f)
			{
				PointerRaycast.Execute<IDragHandler>(_data.pointerDrag, h => h.OnDrag(_data));
			}
		}

		private void release(GameObject hit)
		{
			GameObject pressed = _data.pointerPress;
			PointerRaycast.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(_data));
			GameObject clickHandler = PointerRaycast.HandlerObject<IPointerClickHandler>(hit);
			if(pressed != null && pressed == clickHandler && _data.eligibleForClick)
			{
				PointerRaycast.Execute<IPointerClickHandler>(pressed, h => h.OnPointerClick(_data));
			}
			_data.pointerPress = null;
			_data.pointerDrag = null;
			_data.dragging = false;
			_data.eligibleForClick = false;
		}
	}
}
