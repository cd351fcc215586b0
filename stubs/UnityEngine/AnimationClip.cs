// Stand-in for UnityEngine.AnimationClip: a named clip with a length, frame rate and wrap mode (no curves).
namespace UnityEngine
{
	public sealed class AnimationClip : Object
	{
		public float m_Length = 0f;
		public float m_FrameRate = 30f;
		public WrapMode m_WrapMode = WrapMode.Default;
		public bool m_Legacy = true;

		public AnimationClip() { }

		// Length in seconds (set through m_Length by whoever builds the clip).
		public float length { get { return m_Length; } }
		public float frameRate { get { return m_FrameRate; } set { m_FrameRate = value; } }
		public WrapMode wrapMode { get { return m_WrapMode; } set { m_WrapMode = value; } }
		public bool legacy { get { return m_Legacy; } set { m_Legacy = value; } }
	}
}
