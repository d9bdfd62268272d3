// Stand-in for the Unity engine's UI Mask and ScrollRect (no renderer). A Mask refuses pointer hits
// outside its rect (so hidden scroll content can't be clicked); a ScrollRect moves its content
// with a pointer drag, kept within the view where the content is the larger (no inertia or
// elastic bounce).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Mask : UIBehaviour, ICanvasRaycastFilter
	{
		public bool showMaskGraphic { get; set; } = true;

		public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
		{
			return PointerRaycast.Contains(transform as RectTransform, screenPoint);
		}
	}

	public class ScrollRect : UIBehaviour, IDragHandler
	{
		public RectTransform content { get; set; }
		public bool horizontal { get; set; } = true;
		public bool vertical { get; set; } = true;

		public virtual void OnDrag(PointerEventData eventData)
		{
			RectTransform view = transform as RectTransform;
			if(content == null || view == null || !IsActive())
			{
				return;
			}
			Vector3[] v = new Vector3[4];
			Vector3[] c = new Vector3[4];
			view.GetWorldCorners(v);
			content.GetWorldCorners(c);
			float dx = horizontal ? clampedMove(eventData.delta.x, c[0].x, c[2].x, v[0].x, v[2].x) : 0f;
			float dy = vertical ? clampedMove(eventData.delta.y, c[0].y, c[2].y, v[0].y, v[2].y) : 0f;
			Vector3 p = content.position;
			content.position = new Vector3(p.x + dx, p.y + dy, p.z);
		}

		// The move along one axis that keeps content [min, max] covering the view [vMin, vMax];
		// content no larger than the view does not move.
		private static float clampedMove(float delta, float min, float max, float vMin, float vMax)
		{
			if(max - min <= vMax - vMin)
			{
				return 0f;
			}
			if(min + delta > vMin)
			{
				delta = vMin - min;
			}
			if(max + delta < vMax)
			{
				delta = vMax - max;
			}
			return delta;
		}
	}
}
