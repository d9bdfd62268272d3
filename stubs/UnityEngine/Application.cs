// Stand-in for the Unity engine's Application, Time, Screen and Debug. There is no window and no
// wall clock: Screen's size is set by the host (UnityEngine.Host.Player.SetScreen), game time runs
// in fixed 0.02 s steps per frame, Debug prints one line per call to standard output,
// Application.Quit only raises Player.QuitRequested, and CaptureScreenshot writes a blank PNG
// of the screen's size (nothing is rendered).
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine.Host;

namespace UnityEngine
{
	public static class Application
	{
		public static string dataPath {
			get { return Path.Combine(AppContext.BaseDirectory, "Assets"); }
		}

		/// <summary>$UNITY_PERSISTENT_DATA_PATH, else LocalApplicationData/UnityStandIn; created if missing.</summary>
		public static string persistentDataPath {
			get {
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if(string.IsNullOrEmpty(path)) {
					path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
					                                              Environment.SpecialFolderOption.Create), "UnityStandIn");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>Loads the scene at the end of the frame (see Player).</summary>
		public static void LoadLevel(string name)
		{
			Player.RequestLoad(name);
		}

		public static void Quit()
		{
			Player.QuitRequested = true;
		}

		public static void CaptureScreenshot(string filename)
		{
			string dir = Path.GetDirectoryName(Path.GetFullPath(filename));
			if(!string.IsNullOrEmpty(dir)) {
				Directory.CreateDirectory(dir);
			}
			File.WriteAllBytes(filename, BlankPng(Screen.width, Screen.height));
		}

		// A black RGB PNG of the given size.
		private static byte[] BlankPng(int width, int height)
		{
			width = Math.Max(1, width);
			height = Math.Max(1, height);
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);

			byte[] ihdr = new byte[13];
			PutInt(ihdr, 0, width);
			PutInt(ihdr, 4, height);
			ihdr[8] = 8;  // bit depth
			ihdr[9] = 2;  // colour type: RGB
			WriteChunk(png, "IHDR", ihdr);

			MemoryStream raw = new MemoryStream();
			using(ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true)) {
				byte[] row = new byte[1 + width * 3]; // filter byte 0, then black pixels
				for(int y = 0; y < height; y++) {
					z.Write(row, 0, row.Length);
				}
			}
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8];
			PutInt(head, 0, data.Length);
			for(int i = 0; i < 4; i++) {
				head[4 + i] = (byte)type[i];
			}
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = Crc32(head, 4, 4, 0xFFFFFFFFu);
			crc = Crc32(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
			byte[] tail = new byte[4];
			PutInt(tail, 0, (int)crc);
			s.Write(tail, 0, 4);
		}

		private static uint Crc32(byte[] data, int offset, int count, uint crc)
		{
			for(int i = offset; i < offset + count; i++) {
				crc ^= data[i];
				for(int k = 0; k < 8; k++) {
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
				}
			}
			return crc;
		}

		private static void PutInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}
	}

	public static class Time
	{
		internal const float step = 0.02f;

		// Game time of the current frame: frames run so far times the fixed step.
		public static float time { get { return (float)(Player.frame * (double)step); } }

		public static float deltaTime { get { return step; } }

		public static float realtimeSinceStartup { get { return time; } }
	}

	public static class Screen
	{
		internal static int _width = 1140;
		internal static int _height = 720;

		public static int width { get { return _width; } }
		public static int height { get { return _height; } }
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.Out.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.Out.WriteLine("Warning: " + message);
		}

		public static void LogError(object message)
		{
			Console.Out.WriteLine("Error: " + message);
		}
	}
}
