// Stand-in for the Unity engine (not the engine itself): AudioSource. Nothing is heard: a playing source's
// position runs with the engine's unscaled clock (the double behind Time.unscaledTime, advanced by the frame loop), times
// the pitch, and stops at the clip's end unless it loops. AudioListener.pause freezes it.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		static readonly HashSet<AudioSource> s_Playing = new HashSet<AudioSource>();

		AudioClip m_Clip;
		bool m_Playing;
		bool m_Paused;
		double m_StartPosition;   // seconds into the clip when the clock was last read
		double m_StartClock;      // unscaled time of that reading
		float m_Pitch = 1f;
		bool m_Loop;
		double m_OneShotEnd = double.NegativeInfinity;

		public float volume = 1f;
		public bool mute;
		public float panStereo;
		public bool ignoreListenerPause;

		static double Clock { get { return Time.s_UnscaledTime; } }

		bool Frozen { get { return AudioListener.pause && !ignoreListenerPause; } }

		public AudioClip clip
		{
			get { return m_Clip; }
			set
			{
				// A new clip stops the source, as Unity does.
				if (!ReferenceEquals(value, m_Clip)) StopPlaying();
				m_Clip = value;
			}
		}

		public float pitch
		{
			get { return m_Pitch; }
			set
			{
				Rebase();
				m_Pitch = value;
			}
		}

		public bool loop
		{
			get { return m_Loop; }
			set
			{
				Rebase();
				m_Loop = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Rebase();
				return (m_Playing && !m_Paused) || Clock < m_OneShotEnd;
			}
		}

		public float time
		{
			get
			{
				Rebase();
				return (float)m_StartPosition;
			}
			set
			{
				Rebase();
				float length = m_Clip == null ? 0f : m_Clip.length;
				m_StartPosition = Mathf.Clamp(value, 0f, length);
			}
		}

		public int timeSamples
		{
			get
			{
				Rebase();
				return m_Clip == null ? 0 : (int)(m_StartPosition * m_Clip.frequency);
			}
			set
			{
				Rebase();
				if (m_Clip == null || m_Clip.frequency <= 0) return;
				m_StartPosition = Mathf.Clamp(value, 0, m_Clip.samples) / (double)m_Clip.frequency;
			}
		}

		public void Play()
		{
			if (m_Clip == null) return;
			Rebase();
			// Play on a playing source starts the clip again.
			if (m_Playing && !m_Paused) m_StartPosition = 0.0;
			m_Playing = true;
			m_Paused = false;
			m_StartClock = Clock;
			s_Playing.Add(this);
		}

		public void PlayOneShot(AudioClip clip) { PlayOneShot(clip, 1f); }
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
			if (clip == null || m_Pitch == 0f) return;
			double end = Clock + clip.length / System.Math.Abs(m_Pitch);
			if (end > m_OneShotEnd) m_OneShotEnd = end;
		}

		public void Stop()
		{
			StopPlaying();
			m_OneShotEnd = double.NegativeInfinity;
		}

		void StopPlaying()
		{
			m_Playing = false;
			m_Paused = false;
			m_StartPosition = 0.0;
			s_Playing.Remove(this);
		}

		public void Pause()
		{
			Rebase();
			if (m_Playing) m_Paused = true;
		}

		public void UnPause()
		{
			Rebase();
			m_Paused = false;
		}

		// Brings the position up to the clock: the clip's end stops the source, or wraps it when it loops.
		void Rebase()
		{
			double now = Clock;
			if (m_Playing && !m_Paused && !Frozen && m_Clip != null)
			{
				double length = m_Clip.length;
				double position = m_StartPosition + (now - m_StartClock) * m_Pitch;
				if (position >= length || position < 0.0)
				{
					if (m_Loop && length > 0.0)
					{
						position %= length;
						if (position < 0.0) position += length;
					}
					else
					{
						StopPlaying();
						position = 0.0;
					}
				}
				m_StartPosition = position;
			}
			m_StartClock = now;
		}

		internal static void RebaseAll()
		{
			foreach (AudioSource source in new List<AudioSource>(s_Playing)) source.Rebase();
		}
	}
}
