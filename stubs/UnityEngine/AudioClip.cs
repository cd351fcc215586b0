// Stand-in for UnityEngine.AudioClip: a named sound with a length; no samples are kept.
namespace UnityEngine
{
	public sealed class AudioClip : Object
	{
		public float m_Length = 0f;
		public int m_Frequency = 44100;
		public int m_Channels = 2;
		// The encoded file the clip was made from, if any.
		public byte[] m_Data;

		public AudioClip() { }

		// Length in seconds (set through m_Length by whoever builds the clip).
		public float length { get { return m_Length; } }
		public int frequency { get { return m_Frequency; } }
		public int channels { get { return m_Channels; } }
		public int samples { get { return (int)(m_Length * m_Frequency); } }

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip c = new AudioClip();
			c.name = name;
			c.m_Channels = channels;
			c.m_Frequency = frequency;
			c.m_Length = frequency > 0 ? (float)lengthSamples / frequency : 0f;
			return c;
		}
	}
}
