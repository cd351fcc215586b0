/*
 * Plays a one-shot scale pulse for a selected target. SelectOn with timing starts it, Update
 * advances it each frame by sysTimerManager.DeltaTime, and Scale returns to one when the time runs
 * out.
 */
using UnityEngine;

/// <summary>
/// ターゲット選択時の拡大縮小演出
///   SelectOn( 時間, 振れ幅, 余韻 ) で Scale が 1 から膨らんで戻ります
/// </summary>
public class appSelectAnimation
{
	public Vector3 Scale = Vector3.one;
	public bool isEndAnim = true;
	public bool isSelect = false;

	private float m_Time = 0.0f;
	private float m_Duration = 0.0f;
	private float m_Amplitude = 0.0f;

	public void Initialize()
	{
		Scale = Vector3.one;
		isEndAnim = true;
		isSelect = false;
		m_Time = 0.0f;
		m_Duration = 0.0f;
	}

	/// <summary>
	/// 演出なしで選択
	/// </summary>
	public void SelectOn()
	{
		isSelect = true;
	}

	/// <summary>
	/// 演出付きで選択
	/// </summary>
	public void SelectOn( float time, float amplitude, float after )
	{
		isSelect = true;
		isEndAnim = false;
		m_Time = 0.0f;
		// The 0.01 floor keeps the division in Update away from zero.
		m_Duration = Mathf.Max( time + after, 0.01f );
		m_Amplitude = amplitude;
		Scale = Vector3.one;
	}

	public void SelectOff()
	{
		isSelect = false;
	}

	public void Update()
	{
		if( isEndAnim ) { return; }
		m_Time += sysTimerManager.DeltaTime;
		if( m_Time >= m_Duration )
		{
			Scale = Vector3.one;
			isEndAnim = true;
			return;
		}
		// Scale follows a sine half-wave over the summed time: with amplitude 0.2 and a duration
		// of 1, s is 1.2 at 0.5 and back near 1 at the end.
		float s = 1.0f + m_Amplitude * Mathf.Sin( Mathf.PI * m_Time / m_Duration );
		Scale = new Vector3( s, s, s );
	}
}
