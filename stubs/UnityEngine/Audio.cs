// Stand-in for the Unity engine: AudioSource. Nothing is heard; a source plays its clip for the
// clip's length on the stand-in clock (the silent clips here last no time, so a clip that does
// not loop is finished at once).
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		float m_Volume = 1f;
		bool m_Playing;
		float m_StartTime;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }
		public float pitch { get; set; } = 1f;

		public float volume
		{
			get { return m_Volume; }
			set { m_Volume = Mathf.Clamp01(value); }
		}

		public bool isPlaying
		{
			get
			{
				if (!m_Playing || clip == null || !isActiveAndEnabled) return false;
				if (loop) return true;
				float speed = Math.Abs(pitch);
				return speed > 0f && Time.time - m_StartTime < clip.length / speed;
			}
		}

		public void Play()
		{
			if (!isActiveAndEnabled)
			{
				Debug.LogWarning("Can not play a disabled audio source");
				return;
			}
			m_Playing = clip != null;
			m_StartTime = Time.time;
		}

		public void Stop() { m_Playing = false; }
	}
}
