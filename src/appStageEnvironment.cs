/*
 * Drives the scene's fog, ambient colour and two lights from an array of per-area settings. Setup
 * takes the first two children of the current scene's light root as the lights and applies area 0
 * at once. AreaSetup starts a transition from one area index to another, and Update, called each
 * frame, runs a small state machine. Changing interpolates fog, ambient, light 0 and light 1
 * independently, each on its own start time and duration taken from the target area. When all four
 * are done, the state becomes Blink if any channel of the target area blinks, and Wait otherwise.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;

/// <summary>
/// ステージ環境
/// </summary>
public class appStageEnvironment
{
    /// <summary>
    /// ステート
    /// </summary>
    private enum State
    {
        /// <summary>待機</summary>
        Wait,
        /// <summary>変更中</summary>
        Changing,
        /// <summary>点滅中</summary>
        Blink,
    }

    /// <summary>ステート</summary>
	private State m_State = State.Wait;
    /// <summary>フォグの変更完了フラグ</summary>
	private bool m_ChangeEndFog = false;
    /// <summary>アンビエントの変更完了フラグ</summary>
	private bool m_ChangeEndAmbient = false;
    /// <summary>ライト0の変更完了フラグ</summary>
	private bool m_ChangeEndLight00 = false;
    /// <summary>ライト1の変更完了フラグ</summary>
	private bool m_ChangeEndLight01 = false;
    /// <summary>フォグの開始距離</summary>
	private float m_FogStartDist = 0;
    /// <summary>フォグの終了距離</summary>
	private float m_FogEndDist = 0;
    /// <summary>エリア情報</summary>
	private appStageSetting.AreaInfo[] m_AreaInfo = null;
    /// <summary>前回のエリアインデックス</summary>
	private int m_AreaIndexPrev = 0;
    /// <summary>次回のエリアインデックス</summary>
	private int m_AreaIndexNext = 0;
    /// <summary>変更時間</summary>
	private float m_TimeChange = 0;
    /// <summary>フォグ点滅時間</summary>
	private float m_TimeBlinkFog = 0;
    /// <summary>アンビエント点滅時間</summary>
	private float m_TimeBlinkAmbient = 0;
    /// <summary>ライト0点滅時間</summary>
	private float m_TimeBlinkLight00;
    /// <summary>ライト1点滅時間</summary>
	private float m_TimeBlinkLight01;
    /// <summary>ライト0のトランスフォーム</summary>
	private Transform m_Light00Transform = null;
    /// <summary>ライト0</summary>
	private Light m_Light00 = null;
    /// <summary>ライト1のトランスフォーム</summary>
	private Transform m_Light01Transform = null;
    /// <summary>ライト1</summary>
	private Light m_Light01 = null;

    /// <summary>
    /// 文字列取得
    /// </summary>
    public override string ToString()
    {
        // Describes the area transitioned from; m_AreaInfo is null until Setup runs, so calling
        // this earlier throws a NullReferenceException.
        return string.Format("appStageEnvironment_{0}_{1}", m_AreaInfo[m_AreaIndexPrev].mapId, m_AreaInfo[m_AreaIndexPrev].index);
    }

    /// <summary>
    /// フォグの開始距離
    /// </summary>
    public float FogStartDist
    {
        // UpdateParam writes the fog distances to both RenderSettings and these fields, but
        // transitions and blinking write only the fields, so this is where the animated value is
        // read.
        get { return m_FogStartDist; }
        set { m_FogStartDist = value; }
    }

    /// <summary>
    /// フォグの終了距離
    /// </summary>
    public float FogEndDist
    {
        // Like FogStartDist, a value set here is overwritten by the next frame of a fog transition
        // or fog blink.
        get { return m_FogEndDist; }
        set { m_FogEndDist = value; }
    }

    /// <summary>
    /// パラメータ更新
    /// </summary>
    /// <param name="areaInfo">エリア情報</param>
    public void UpdateParam(appStageSetting.AreaInfo areaInfo)
    {
		// Applies an area instantly with no interpolation and forces fog on.
		RenderSettings.fog = true;

        RenderSettings.fogStartDistance	= areaInfo.fog00.Near;
        RenderSettings.fogEndDistance = areaInfo.fog00.Far;

        // Read back from RenderSettings so the fields start out equal to what was just applied.
        m_FogStartDist = RenderSettings.fogStartDistance;
        m_FogEndDist = RenderSettings.fogEndDistance;
        RenderSettings.fogColor	= areaInfo.fog00.BaseColor;

        RenderSettings.ambientLight = areaInfo.ambient00.BaseColor;

        // The lights stay null when Setup found no scene or light root; then only fog and ambient
        // are applied.
        if (m_Light00 != null)
        {
            m_Light00.color = areaInfo.light00.BaseColor;
            m_Light00.intensity = areaInfo.light00.Intensity;
            m_Light00Transform.rotation = Quaternion.Euler(areaInfo.light00.Rotate);
        }

        if (m_Light01 != null)
        {
            m_Light01.color = areaInfo.light01.BaseColor;
            m_Light01.intensity = areaInfo.light01.Intensity;
            m_Light01Transform.rotation = Quaternion.Euler(areaInfo.light01.Rotate);
        }
	}

    /// <summary>
    /// セットアップ
    /// </summary>
    /// <param name="areaInfo">エリア情報</param>
    public void Setup(appStageSetting.AreaInfo[] areaInfo)
    {
		// The array is kept by reference, and both indexes go back to 0 so ToString and StateBlink
		// refer to area 0; m_State is left as it is.
		m_AreaInfo = areaInfo;
        m_AreaIndexPrev = 0;
        m_AreaIndexNext = 0;

        appScene scene = sysSceneManager.instance.current as appScene;
        if((scene != null) && (scene.lightRoot != null))
        {
            GameObject lightRoot = scene.lightRoot;

            // The light root needs at least two children, since GetChild throws for an index out
            // of range; a child without a Light component leaves that light null, and it is then
            // skipped everywhere.
            m_Light00Transform = lightRoot.transform.GetChild(0);
            m_Light00 = m_Light00Transform.GetComponent<Light>();

            m_Light01Transform = lightRoot.transform.GetChild(1);
            m_Light01 = m_Light01Transform.GetComponent<Light>();
        }

        // An empty array throws here, because area 0 is applied immediately.
        UpdateParam(m_AreaInfo[0]);
    }

    /// <summary>
    /// エリアセットアップ
    /// </summary>
    public void AreaSetup(int prev, int next)
    {
		// The indexes are not range-checked here; an invalid one throws on the next Update when
		// StateChanging indexes m_AreaInfo.
		m_AreaIndexPrev = prev;
		m_AreaIndexNext = next;

		// Every channel restarts from the prev area's values, including when this is called in the
		// middle of a transition.
		m_ChangeEndFog = false;
		m_ChangeEndAmbient = false;
        m_ChangeEndLight00 = false;
        m_ChangeEndLight01 = false;

        m_TimeChange = 0;

        m_State = State.Changing;
    }

    /// <summary>
    /// 待機
    /// </summary>
    private void StateWait()
    {
		// Wait still animates any blinking channel of the current target area, which is area 0
		// after Setup; when none blink, this does nothing.
		StateBlink();
    }

    /// <summary>
    /// 変更更新
    /// </summary>
    private void StateChanging()
    {
		// One shared clock for the transition; each channel measures its own progress against the
		// next area's StartTime and AnimateTime.
		m_TimeChange += sysTimerManager.DeltaTime;

        appStageSetting.AreaInfo prev = m_AreaInfo[m_AreaIndexPrev];
        appStageSetting.AreaInfo next = m_AreaInfo[m_AreaIndexNext];
        if (!m_ChangeEndFog)
        {
            appStageSetting.ParamFog a = prev.fog00;
            appStageSetting.ParamFog b = next.fog00;

            // Before StartTime the channel keeps its current values; for example, StartTime 1 and
            // AnimateTime 2 give rate 0.5 at time 2 and rate 1, which ends the channel, from time
            // 3 on.
            if (m_TimeChange >= b.StartTime)
            {
                float animateTime = m_TimeChange - b.StartTime;
                // With AnimateTime 0, any time past StartTime divides to infinity, which clamps to
                // 1 and snaps straight to the target.
                float animateRate = animateTime / b.AnimateTime;

                if (animateRate >= 1.0f)
                {
                    animateRate = 1.0f;
                    m_ChangeEndFog = true;
                }

                RenderSettings.fogColor	= Color.Lerp(a.BaseColor, b.BaseColor, animateRate);

                // Fog distances go only into the fields, not into RenderSettings.
                m_FogStartDist = Mathf.Lerp(a.Near, b.Near, animateRate);
                m_FogEndDist = Mathf.Lerp(a.Far, b.Far, animateRate);
            }
        }

        // Same timing pattern as fog, with ambient's own StartTime and AnimateTime from the target
        // area.
        if (!m_ChangeEndAmbient)
        {
            appStageSetting.ParamAmbient a = prev.ambient00;
            appStageSetting.ParamAmbient b = next.ambient00;

            if (m_TimeChange >= b.StartTime)
            {
                float animateTime = m_TimeChange - b.StartTime;
                float animateRate = animateTime / b.AnimateTime;

                if (animateRate >= 1.0f)
                {
                    animateRate = 1.0f;
                    m_ChangeEndAmbient = true;
                }

                RenderSettings.ambientLight = Color.Lerp(a.BaseColor, b.BaseColor, animateRate);
            }
        }

        // The completion flag is set even when the light is missing, so the transition can still
        // finish without it.
        if (!m_ChangeEndLight00)
        {
            appStageSetting.ParamLight a = prev.light00;
            appStageSetting.ParamLight b = next.light00;

            if (m_TimeChange >= b.StartTime)
            {
                float animateTime = m_TimeChange - b.StartTime;
                float animateRate = animateTime / b.AnimateTime;

                if (animateRate >= 1.0f)
                {
                    animateRate = 1.0f;
                    m_ChangeEndLight00 = true;
                }

                if (m_Light00 != null)
                {
                    m_Light00.color = Color.Lerp(a.BaseColor, b.BaseColor, animateRate);
                    m_Light00.intensity = Mathf.Lerp(a.Intensity, b.Intensity, animateRate);
                    // Rotation blends between the two Euler angles as quaternions rather than
                    // lerping the angles component by component.
                    m_Light00Transform.rotation = Quaternion.Lerp(Quaternion.Euler(a.Rotate), Quaternion.Euler(b.Rotate), animateRate);
                }
            }
        }
        if (!m_ChangeEndLight01)
        {
            appStageSetting.ParamLight a = prev.light01;
            appStageSetting.ParamLight b = next.light01;

            if (m_TimeChange >= b.StartTime)
            {
                float animateTime = m_TimeChange - b.StartTime;
                float animateRate = animateTime / b.AnimateTime;

                if (animateRate >= 1.0f)
                {
                    animateRate = 1.0f;
                    m_ChangeEndLight01 = true;
                }

                if (m_Light01 != null)
                {
                    m_Light01.color = Color.Lerp(a.BaseColor, b.BaseColor, animateRate);
                    m_Light01.intensity = Mathf.Lerp(a.Intensity, b.Intensity, animateRate);
                    m_Light01Transform.rotation = Quaternion.Lerp(Quaternion.Euler(a.Rotate), Quaternion.Euler(b.Rotate), animateRate);
                }
            }
        }

		// Leaving Changing needs all four flags; until then this method keeps running each frame.
		if (m_ChangeEndFog && m_ChangeEndAmbient && m_ChangeEndLight00 && m_ChangeEndLight01)
		{
            //点滅する時のみ状態を切り替える
            if (next.fog00.Blink || next.ambient00.Blink || next.light00.Blink || next.light01.Blink)
            {
                m_State = State.Blink;

		        // Blink clocks restart at zero; Blink advances the clock before reading it, so the
		        // first pulse frame gives a rate just above 0.5, halfway between the base and
		        // blink values.
		        m_TimeBlinkFog = 0;
		        m_TimeBlinkAmbient = 0;
                m_TimeBlinkLight00 = 0;
                m_TimeBlinkLight01 = 0;
            }
		    else
		    {
                m_State = State.Wait;
		    }
        }
    }

    /// <summary>
    /// 点滅中
    /// </summary>
    private void StateBlink()
    {
        // Blinking always uses the target area's parameters, oscillating between its base values
        // and its blink values.
        appStageSetting.AreaInfo next = m_AreaInfo[m_AreaIndexNext];

        if (next.fog00.Blink) BlinkFog(next.fog00);
        if (next.ambient00.Blink) BlinkAmbient(next.ambient00);
        if (next.light00.Blink) BlinkLight00(next.light00);
        if (next.light01.Blink) BlinkLight01(next.light01);
    }

    /// <summary>
    /// 更新
    /// </summary>
    public void Update()
    {
        // Does nothing before Setup.
        if (m_AreaInfo == null) return;
        switch (m_State)
        {
            case State.Wait: StateWait(); break;
            case State.Changing: StateChanging(); break;
            case State.Blink: StateBlink(); break;
        }
    }

    /// <summary>
    /// レート計算
    /// </summary>
    private static float CalcRate(float time, float interval)
    {
        // A sine of period interval mapped into 0..1; with interval 2, time 0 gives 0.5, 0.5 gives
        // 1, 1 gives 0.5 and 1.5 gives 0.
        return (Mathf.Sin(time / interval * Mathf.PI * 2.0f) + 1.0f) / 2.0f;
    }

    /// <summary>
    /// 時間更新
    /// </summary>
    private static float UpdateTime(float time, float interval)
    {
        time += sysTimerManager.DeltaTime;
        // Only one interval is subtracted, so after a frame longer than the interval the time can
        // stay above it; the sine is periodic, so the rate is unaffected.
        if (time >= interval) time -= interval;
        return time;
    }

    /// <summary>
    /// 点滅（フォグ）
    /// </summary>
    private void BlinkFog(appStageSetting.ParamFog paramFog)
    {
        // Like the transition, the blinking fog distances are written only to the fields.
        float rate = Blink(paramFog, ref m_TimeBlinkFog);

        RenderSettings.fogColor = Color.Lerp(paramFog.BaseColor, paramFog.BlinkColor, rate);

        m_FogStartDist = Mathf.Lerp(paramFog.Near, paramFog.BlinkNear, rate);
        m_FogEndDist = Mathf.Lerp(paramFog.Far, paramFog.BlinkFar, rate);
    }

    /// <summary>
    /// 点滅（アンビエント）
    /// </summary>
    private void BlinkAmbient(appStageSetting.ParamAmbient paramAmbient)
    {
        float rate = Blink(paramAmbient, ref m_TimeBlinkAmbient);
        RenderSettings.ambientLight = Color.Lerp(paramAmbient.BaseColor, paramAmbient.BlinkColor, rate);
    }

    /// <summary>
    /// 点滅（ライト0）
    /// </summary>
    private void BlinkLight00(appStageSetting.ParamLight paramLight)
    {
        // The blink clock advances even when the light is missing.
        float rate = Blink(paramLight, ref m_TimeBlinkLight00);

        if (m_Light00 != null)
        {
            m_Light00.color = Color.Lerp(paramLight.BaseColor, paramLight.BlinkColor, rate);
            m_Light00.intensity = Mathf.Lerp(paramLight.Intensity, paramLight.BlinkIntensity, rate);
            m_Light00Transform.rotation = Quaternion.Lerp(Quaternion.Euler(paramLight.Rotate), Quaternion.Euler(paramLight.BlinkRotate), rate);
        }
    }

    /// <summary>
    /// 点滅（ライト1）
    /// </summary>
    private void BlinkLight01(appStageSetting.ParamLight paramLight)
    {
        float rate = Blink(paramLight, ref m_TimeBlinkLight01);

        if (m_Light01 != null)
        {
            m_Light01.color = Color.Lerp(paramLight.BaseColor, paramLight.BlinkColor, rate);
            m_Light01.intensity = Mathf.Lerp(paramLight.Intensity, paramLight.BlinkIntensity, rate);
            m_Light01Transform.rotation = Quaternion.Lerp(Quaternion.Euler(paramLight.Rotate), Quaternion.Euler(paramLight.BlinkRotate), rate);
        }
    }

    /// <summary>
    /// 点滅
    /// </summary>
    private static float Blink(appStageSetting_AreaInfo_Param param, ref float time)
    {
        float interval = param.BlinkInterval;
        // A non-positive interval turns blinking off for that channel: the rate stays 0, which
        // means the base values, and its clock does not advance.
        if (interval <= 0.0f) return 0.0f;

        time = UpdateTime(time, interval);
        return CalcRate(time, interval);
    }
}
