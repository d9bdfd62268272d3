// Stand-in for the Unity engine's Camera, Canvas, CanvasRenderer, MeshFilter, MeshRenderer,
// ICanvasRaycastFilter and RequireComponent. There is no renderer: world units are screen
// pixels, so Camera.WorldToScreenPoint is the identity on x,y, and a Canvas only drives its
// RectTransform (scale = scaleFactor, rect = screen / scaleFactor, centred on the screen).
using System;
using System.Collections.Generic;
using UnityEngine.Host;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public Type m_Type1;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}

		public RequireComponent(Type requiredComponent, Type requiredComponent2)
		{
			m_Type0 = requiredComponent;
			m_Type1 = requiredComponent2;
		}
	}

	public interface ICanvasRaycastFilter
	{
		bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
	}

	public sealed class Camera : Behaviour
	{
		public RenderTexture targetTexture { get; set; }

		/// <summary>The active object named "Main Camera" that has a Camera (null when none).</summary>
		public static Camera main {
			get {
				foreach(GameObject go in Player.LiveObjects()) {
					if(go.name == "Main Camera" && go.activeInHierarchy) {
						Camera cam = go.GetComponent<Camera>();
						if(cam != null && cam.enabled) {
							return cam;
						}
					}
				}
				return null;
			}
		}

		// World units are screen pixels.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return position;
		}
	}

	[RequireComponent(typeof(RectTransform))]
	public sealed class Canvas : Behaviour
	{
		private float _scaleFactor = 1f;

		public Camera worldCamera { get; set; }

		public float scaleFactor {
			get { return _scaleFactor; }
			set {
				_scaleFactor = value;
				Apply();
			}
		}

		public Rect pixelRect {
			get { return new Rect(0f, 0f, Screen.width, Screen.height); }
		}

		internal override void OnAttached()
		{
			Apply();
		}

		// Drives the canvas transform like a screen-space canvas: scaled by scaleFactor and
		// centred on the screen (its rect size follows the screen, see RectTransform.rect).
		internal void Apply()
		{
			Transform t = transform;
			if(t == null) {
				return;
			}
			t.localScale = new Vector3(_scaleFactor, _scaleFactor, _scaleFactor);
			t.position = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, t.position.z);
		}
	}

	public sealed class CanvasRenderer : Component
	{
	}

	public sealed class MeshFilter : Component
	{
	}

	public sealed class MeshRenderer : Component
	{
	}
}
