// Stand-in for the Unity engine's Input (no devices): the mouse, touches and keys the game reads,
// as the host sets them through UnityEngine.Host.InputState. A button press or release and a key
// release hold for exactly one frame.
namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Escape = 27,
		S = 115
	}

	public enum TouchPhase
	{
		Began,
		Moved,
		Ended
	}

	public struct Touch
	{
		public TouchPhase phase { get; set; }
		public Vector2 position { get; set; }
	}

	public static class Input
	{
		public static Vector3 mousePosition
		{
			get { return Host.InputState.mousePosition; }
		}

		public static bool GetMouseButton(int button)
		{
			return Host.InputState.isHeld(button);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return Host.InputState.isPressedThisFrame(button);
		}

		public static bool GetMouseButtonUp(int button)
		{
			return Host.InputState.isReleasedThisFrame(button);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return Host.InputState.isKeyReleasedThisFrame(key);
		}

		public static Touch[] touches
		{
			get { return (Touch[])Host.InputState.touches.Clone(); }
		}

		public static Touch GetTouch(int index)
		{
			return Host.InputState.touches[index];
		}
	}
}
