// Host command loop of the Unity engine stand-in (no window, no mouse): runs the game's frames and
// takes one command a line, playing the part of the player's mouse, keyboard and screen:
//   wait SECONDS | click NAME-OR-PATH | down NAME-OR-PATH | move DX DY | up | key KEYCODE
//   type NAME-OR-PATH TEXT | screen W H | show | quit
// Names with spaces may be quoted ("Main Camera"). Blank lines and lines starting with '#' are
// skipped. End of input, `quit` or Application.Quit ends the run.
using System;
using System.Globalization;
using System.IO;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.Host
{
	public static class Commands
	{
		// Frames a `move` takes to get to its point.
		private const int _moveFrames = 5;

		private static Vector2 _pressPoint;

		public static void Run(TextReader input, TextWriter output)
		{
			string line;
			while(!Player.QuitRequested && (line = input.ReadLine()) != null)
			{
				line = line.Trim();
				if(line.Length == 0 || line.StartsWith("#"))
				{
					continue;
				}
				string rest;
				string command = nextToken(line, out rest).ToLowerInvariant();
				if(command == "quit")
				{
					return;
				}
				try
				{
					run(command, rest, output);
				}
				catch(FormatException)
				{
					output.WriteLine("error: " + command + ": bad arguments '" + rest + "'");
				}
				output.Flush();
			}
		}

		private static void run(string command, string rest, TextWriter output)
		{
			switch(command)
			{
				case "wait":
					float seconds = parseFloat(rest);
					if(seconds < Time.deltaTime)
					{
						Player.Step();
					}
					else
					{
						Player.RunFor(seconds);
					}
					break;
				case "click":
					click(rest, output);
					break;
				case "down":
					down(rest, output);
					break;
				case "move":
					move(rest, output);
					break;
				case "up":
					InputState.ReleaseMouseButton(0);
					Player.Step();
					break;
				case "key":
					KeyCode key;
					if(!Enum.TryParse<KeyCode>(rest, true, out key) || !Enum.IsDefined(typeof(KeyCode), key) || key == KeyCode.None)
					{
						output.WriteLine("error: key: unknown key code '" + rest + "'");
						break;
					}
					InputState.TapKey(key);
					Player.Step();
					break;
				case "type":
					type(rest, output);
					break;
				case "screen":
					string h;
					int width = parseInt(nextToken(rest, out h));
					int height = parseInt(h);
					Player.SetScreen(width, height);
					Player.Step();
					break;
				case "show":
					Show.Print(output);
					break;
				default:
					output.WriteLine("error: unknown command '" + command + "'");
					break;
			}
		}

		// Pointer to the object's centre, button pressed for a frame and released for a frame
		// (enter, down, up, click), then the pointer leaves the screen for a frame (exit).
		private static GameObject click(string nameOrPath, TextWriter output)
		{
			if(Input.GetMouseButton(0))
			{
				output.WriteLine("error: click: the mouse button is held (send `up` first)");
				return null;
			}
			GameObject go = pointAt("click", nameOrPath, output);
			if(go == null)
			{
				return null;
			}
			InputState.PressMouseButton(0);
			Player.Step();
			InputState.ReleaseMouseButton(0);
			Player.Step();
			InputState.SetMousePosition(-1f, -1f);
			Player.Step();
			return go;
		}

		private static void down(string nameOrPath, TextWriter output)
		{
			if(Input.GetMouseButton(0))
			{
				output.WriteLine("error: down: the mouse button is held (send `up` first)");
				return;
			}
			if(pointAt("down", nameOrPath, output) == null)
			{
				return;
			}
			_pressPoint = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
			InputState.PressMouseButton(0);
			Player.Step();
		}

		// With the button held, the pointer goes in a few frames to the press point plus DX, DY.
		private static void move(string args, TextWriter output)
		{
			string dyText;
			float dx = parseFloat(nextToken(args, out dyText));
			float dy = parseFloat(dyText);
			if(!Input.GetMouseButton(0))
			{
				output.WriteLine("error: move: no button is held (send `down` first)");
				return;
			}
			Vector3 from = Input.mousePosition;
			Vector2 to = new Vector2(_pressPoint.x + dx, _pressPoint.y + dy);
			for(int i = 1; i <= _moveFrames; i++)
			{
				float f = (float)i / _moveFrames;
				InputState.SetMousePosition(from.x + (to.x - from.x) * f, from.y + (to.y - from.y) * f);
				Player.Step();
			}
		}

		// Clicks the field (focus) and types the text into it, replacing what it held.
		private static void type(string args, TextWriter output)
		{
			string text;
			string nameOrPath = nextToken(args, out text);
			GameObject go = find("type", nameOrPath, output);
			if(go == null)
			{
				return;
			}
			InputField field = go.GetComponent<InputField>();
			if(field == null)
			{
				output.WriteLine("error: type: '" + nameOrPath + "' has no InputField");
				return;
			}
			if(click(nameOrPath, output) == null)
			{
				return;
			}
			if(field == null || !field.IsActive())
			{
				output.WriteLine("error: type: '" + nameOrPath + "' does not take input");
				return;
			}
			field.text = unquote(text);
			Player.Step();
		}

		// Finds the object and puts the pointer at its centre; notes when that is off the screen or
		// when another object is drawn on top there.
		private static GameObject pointAt(string command, string nameOrPath, TextWriter output)
		{
			GameObject go = find(command, nameOrPath, output);
			if(go == null)
			{
				return null;
			}
			Vector2 centre = PointerRaycast.Center(go);
			InputState.SetMousePosition(centre.x, centre.y);
			GameObject top = PointerRaycast.Top(centre);
			if(centre.x < 0f || centre.y < 0f || centre.x >= Screen.width || centre.y >= Screen.height)
			{
				output.WriteLine("note: " + command + ": '" + nameOrPath + "' is off the screen (scroll it into view)");
			}
			else if(!isInside(top, go))
			{
				output.WriteLine("note: " + command + ": the pointer at '" + nameOrPath + "' lands on "
					+ (top == null ? "nothing" : "'" + Show.PathOf(top) + "'"));
			}
			return go;
		}

		private static GameObject find(string command, string nameOrPath, TextWriter output)
		{
			nameOrPath = unquote(nameOrPath);
			GameObject go = nameOrPath.Length == 0 ? null : GameObject.Find(nameOrPath);
			if(go == null)
			{
				output.WriteLine("error: " + command + ": no active object '" + nameOrPath + "'");
			}
			return go;
		}

		private static bool isInside(GameObject top, GameObject go)
		{
			for(Transform t = top == null ? null : top.transform; t != null; t = t.parent)
			{
				if(t.gameObject == go)
				{
					return true;
				}
			}
			return false;
		}

		// The first token of the text (a "quoted" one may hold spaces) and the rest after it. A
		// command with one argument takes the whole rest as that argument.
		private static string nextToken(string text, out string rest)
		{
			text = text.Trim();
			int end;
			string token;
			if(text.StartsWith("\""))
			{
				end = text.IndexOf('"', 1);
				if(end < 0)
				{
					end = text.Length;
				}
				token = text.Substring(1, end - 1);
				end = Math.Min(end + 1, text.Length);
			}
			else
			{
				end = 0;
				while(end < text.Length && !char.IsWhiteSpace(text[end]))
				{
					end++;
				}
				token = text.Substring(0, end);
			}
			rest = text.Substring(end).Trim();
			return token;
		}

		private static string unquote(string text)
		{
			text = text.Trim();
			if(text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
			{
				return text.Substring(1, text.Length - 2);
			}
			return text;
		}

		private static float parseFloat(string text)
		{
			return float.Parse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		private static int parseInt(string text)
		{
			return int.Parse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
		}
	}
}
