// Stand-in for the Unity engine's AudioClip and AudioSource: no sound is played. A clip knows its
// name and length (read from a WAV header; other formats give 0); a source keeps its clip, loop
// and volume, and its Play, Pause, UnPause and Stop do nothing.
using System;

namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		private float _length;

		private AudioClip()
		{
		}

		public float length { get { return _length; } }

		internal static AudioClip FromBytes(string name, string extension, byte[] data)
		{
			AudioClip clip = new AudioClip();
			clip.name = name ?? "";
			if(extension == ".wav") {
				clip._length = WavLength(data);
			}
			return clip;
		}

		// RIFF/WAVE: the "fmt " chunk gives the byte rate, the "data" chunk the byte count.
		private static float WavLength(byte[] d)
		{
			if(d == null || d.Length < 12 || d[0] != 'R' || d[1] != 'I' || d[2] != 'F' || d[3] != 'F') {
				return 0f;
			}
			int byteRate = 0;
			long dataSize = -1;
			int i = 12;
			while(i + 8 <= d.Length) {
				string id = new string(new char[] { (char)d[i], (char)d[i + 1], (char)d[i + 2], (char)d[i + 3] });
				long size = BitConverter.ToUInt32(d, i + 4);
				if(id == "fmt " && i + 16 <= d.Length) {
					byteRate = BitConverter.ToInt32(d, i + 16);
				}
				else if(id == "data") {
					dataSize = size;
				}
				i += 8 + (int)size + (int)(size & 1);
			}
			if(byteRate <= 0 || dataSize < 0) {
				return 0f;
			}
			return (float)((double)dataSize / byteRate);
		}
	}

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;

		public void Play()
		{
		}

		public void Pause()
		{
		}

		public void UnPause()
		{
		}

		public void Stop()
		{
		}

		public void PlayOneShot(AudioClip clip)
		{
		}
	}
}
