// Part of the stand-in for the Unity engine's event system (no renderer): finds the UI object drawn
// topmost at a screen point and the components that handle a pointer event there.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
	internal static class PointerRaycast
	{
		// The topmost object under the point: among active objects below a Canvas whose enabled
		// Graphic's rect holds the point, the one drawn last (parents
		// before children, earlier siblings before later ones). An ICanvasRaycastFilter on the object
		// or a parent (IgnoreMouseClicks, Mask) can refuse the hit.
		internal static GameObject Top(Vector2 screenPoint)
		{
			GameObject top = null;
			foreach(Transform root in Roots())
			{
				Visit(root, screenPoint, false, ref top);
			}
			return top;
		}

		internal static List<Transform> Roots()
		{
			List<Transform> roots = new List<Transform>();
			foreach(GameObject go in Host.Player.AllObjects)
			{
				if(go != null && go.transform.parent == null)
				{
					roots.Add(go.transform);
				}
			}
			return roots;
		}

		private static void Visit(Transform t, Vector2 screenPoint, bool underCanvas, ref GameObject top)
		{
			GameObject go = t.gameObject;
			if(!go.activeSelf)
			{
				return;
			}
			if(go.GetComponent<Canvas>() != null)
			{
				underCanvas = true;
			}
			if(underCanvas)
			{
				Graphic graphic = go.GetComponent<Graphic>();
				if(graphic != null && graphic.enabled && Contains(t as RectTransform, screenPoint) && PassesFilters(t, screenPoint))
				{
					top = go;
				}
			}
			foreach(Transform child in Host.Player.Children(t))
			{
				Visit(child, screenPoint, underCanvas, ref top);
			}
		}

		private static bool PassesFilters(Transform t, Vector2 screenPoint)
		{
			for(Transform p = t; p != null; p = p.parent)
			{
				foreach(Component c in Host.Player.Components(p.gameObject))
				{
					ICanvasRaycastFilter filter = c as ICanvasRaycastFilter;
					if(filter == null || (c is Behaviour && !(c as Behaviour).enabled))
					{
						continue;
					}
					if(!filter.IsRaycastLocationValid(screenPoint, Camera.main))
					{
						return false;
					}
				}
			}
			return true;
		}

		// Whether the point lies in the rect's world quad (world units are screen pixels), rotated
		// or not.
		internal static bool Contains(RectTransform rt, Vector2 p)
		{
			if(rt == null)
			{
				return false;
			}
			Vector3[] c = new Vector3[4];
			rt.GetWorldCorners(c);
			int sign = 0;
			for(int i = 0; i < 4; i++)
			{
				Vector3 a = c[i];
				Vector3 b = c[(i + 1) % 4];
				float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
				int s = cross > 0f ? 1 : (cross < 0f ? -1 : 0);
				if(s != 0)
				{
					if(sign != 0 && s != sign)
					{
						return false;
					}
					sign = s;
				}
			}
			return sign != 0;
		}

		internal static Vector2 Center(GameObject go)
		{
			RectTransform rt = go.transform as RectTransform;
			if(rt == null)
			{
				Vector3 p = go.transform.position;
				return new Vector2(p.x, p.y);
			}
			Vector3[] c = new Vector3[4];
			rt.GetWorldCorners(c);
			return new Vector2((c[0].x + c[2].x) * 0.5f, (c[0].y + c[2].y) * 0.5f);
		}

		// A component takes events when it is active and enabled.
		private static bool ShouldSend(Component c)
		{
			if(c == null || !c.gameObject.activeInHierarchy)
			{
				return false;
			}
			return !(c is Behaviour) || (c as Behaviour).enabled;
		}

		internal static bool HasHandler<T>(GameObject go) where T : class, IEventSystemHandler
		{
			foreach(Component c in Host.Player.Components(go))
			{
				if(c is T && ShouldSend(c))
				{
					return true;
				}
			}
			return false;
		}

		// The object itself or its nearest parent with a handler of T, or null.
		internal static GameObject HandlerObject<T>(GameObject go) where T : class, IEventSystemHandler
		{
			for(Transform t = go == null ? null : go.transform; t != null; t = t.parent)
			{
				if(HasHandler<T>(t.gameObject))
				{
					return t.gameObject;
				}
			}
			return null;
		}

		// Calls every handler of T on the object; false when it has none.
		internal static bool Execute<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
		{
			if(go == null)
			{
				return false;
			}
			bool any = false;
			foreach(Component c in Host.Player.Components(go))
			{
				if(c is T && ShouldSend(c))
				{
					any = true;
					call(c as T);
				}
			}
			return any;
		}

		// Sends the event to the nearest object in the parent chain that handles it; gives that
		// object, or null.
		internal static GameObject ExecuteHierarchy<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
		{
			GameObject handler = HandlerObject<T>(go);
			Execute<T>(handler, call);
			return handler;
		}
	}
}
