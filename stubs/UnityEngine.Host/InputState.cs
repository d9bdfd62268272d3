// Host side of the Input stand-in: what the host (the command loop, or a test) sets for the game
// to read through UnityEngine.Input. A press, a release or a key release is stamped with the next
// frame that Player.Step() runs, so Input reports it during exactly that one frame.
using System.Collections.Generic;

namespace UnityEngine.Host
{
	public static class InputState
	{
		private const int _buttonCount = 3;

		private static Vector3 _mousePosition = new Vector3(-1f, -1f, 0f);
		private static bool[] _held = new bool[_buttonCount];
		private static long[] _downFrame = noFrames();
		private static long[] _upFrame = noFrames();
		private static Dictionary<KeyCode, long> _keyUpFrame = new Dictionary<KeyCode, long>();
		private static Touch[] _touches = new Touch[0];

		static InputState()
		{
			Player.Resetting += Reset;
		}

		public static Vector3 mousePosition
		{
			get { return _mousePosition; }
		}

		public static Touch[] touches
		{
			get { return _touches; }
		}

		public static void SetMousePosition(float x, float y)
		{
			_mousePosition = new Vector3(x, y, 0f);
		}

		// Mouse button pressed (held from the next frame on, GetMouseButtonDown for that frame).
		public static void PressMouseButton(int button)
		{
			if(!_held[button])
			{
				_held[button] = true;
				_downFrame[button] = nextFrame();
			}
		}

		// Mouse button released (GetMouseButtonUp for the next frame).
		public static void ReleaseMouseButton(int button)
		{
			if(_held[button])
			{
				_held[button] = false;
				_upFrame[button] = nextFrame();
			}
		}

		// Key pressed and released: GetKeyUp(key) for the next frame.
		public static void TapKey(KeyCode key)
		{
			_keyUpFrame[key] = nextFrame();
		}

		// Back to no input: pointer off screen, nothing held.
		public static void Reset()
		{
			_mousePosition = new Vector3(-1f, -1f, 0f);
			_held = new bool[_buttonCount];
			_downFrame = noFrames();
			_upFrame = noFrames();
			_keyUpFrame.Clear();
			_touches = new Touch[0];
		}

		internal static bool isHeld(int button)
		{
			return valid(button) && _held[button];
		}

		internal static bool isPressedThisFrame(int button)
		{
			return valid(button) && _downFrame[button] == Player.FrameCount;
		}

		internal static bool isReleasedThisFrame(int button)
		{
			return valid(button) && _upFrame[button] == Player.FrameCount;
		}

		internal static bool isKeyReleasedThisFrame(KeyCode key)
		{
			long frame;
			return _keyUpFrame.TryGetValue(key, out frame) && frame == Player.FrameCount;
		}

		private static bool valid(int button)
		{
			return button >= 0 && button < _buttonCount;
		}

		private static long[] noFrames()
		{
			return new long[] { -1, -1, -1 };
		}

		private static long nextFrame()
		{
			return Player.FrameCount + 1;
		}
	}
}
