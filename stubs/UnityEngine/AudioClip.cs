// Stand-in for the Unity engine (not the engine itself): AudioClip. Nothing is heard: a clip holds the length,
// sample count and rate read from its file's header (WAV or Ogg Vorbis).
using System;
using System.Text;

namespace UnityEngine
{
	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }

	public sealed class AudioClip : Object
	{
		int m_Samples;
		int m_Frequency = 44100;

		public int samples { get { return m_Samples; } }
		public int frequency { get { return m_Frequency; } }
		public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }
		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }

		// A clip made by code: lengthSamples samples per channel, silent.
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			clip.m_Samples = lengthSamples;
			clip.m_Frequency = frequency;
			return clip;
		}

		// A clip from a file's bytes. A file that is neither WAV nor Ogg Vorbis gives an empty clip.
		internal static AudioClip FromFile(string name, byte[] data)
		{
			AudioClip clip = new AudioClip();
			clip.name = name;
			if (!clip.ReadWav(data)) clip.ReadOgg(data);
			return clip;
		}

		bool ReadWav(byte[] d)
		{
			if (d == null || d.Length < 12 || Tag(d, 0) != "RIFF" || Tag(d, 8) != "WAVE") return false;
			int blockAlign = 0;
			int pos = 12;
			while (pos + 8 <= d.Length)
			{
				string id = Tag(d, pos);
				int size = (int)BitConverter.ToUInt32(d, pos + 4);
				int body = pos + 8;
				if (id == "fmt " && body + 16 <= d.Length)
				{
					m_Frequency = (int)BitConverter.ToUInt32(d, body + 4);
					blockAlign = BitConverter.ToUInt16(d, body + 12);
				}
				else if (id == "data")
				{
					// A streamed file may leave the size unset; the rest of the file is then the data.
					long dataSize = Math.Min((long)(uint)size, d.Length - body);
					if (blockAlign > 0) m_Samples = (int)(dataSize / blockAlign);
					return true;
				}
				pos = body + size + (size & 1);
			}
			return blockAlign > 0;
		}

		bool ReadOgg(byte[] d)
		{
			if (d == null || d.Length < 58 || Tag(d, 0) != "OggS") return false;
			// The first page holds the Vorbis identification header with the sample rate.
			int segments = d[26];
			int packet = 27 + segments;
			if (packet + 16 > d.Length || d[packet] != 1 || Encoding.ASCII.GetString(d, packet + 1, 6) != "vorbis") return false;
			m_Frequency = (int)BitConverter.ToUInt32(d, packet + 12);
			// The last page's granule position is the number of samples per channel.
			for (int i = d.Length - 27; i >= 0; i--)
			{
				if (d[i] == 'O' && d[i + 1] == 'g' && d[i + 2] == 'g' && d[i + 3] == 'S')
				{
					m_Samples = (int)BitConverter.ToInt64(d, i + 6);
					break;
				}
			}
			return true;
		}

		static string Tag(byte[] d, int offset) { return Encoding.ASCII.GetString(d, offset, 4); }
	}
}
