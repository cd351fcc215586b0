using UnityEngine;

/// <summary>
/// One action of an object (run, attack, damage ...). A sysActionController holds the actions
/// by type, starts one at a time and calls the virtual steps below.
/// </summary>
public class sysActionBase
{
	// 制御しているコントローラー
	protected sysActionController m_Controller = null;
	// アクションタイプ
	protected int m_Type = 0;
	// アクション名
	protected string m_Name = string.Empty;
	// リクエスト優先度(同フレーム内で高いほうが勝つ)
	protected int m_Priority = 0;
	// 実行中に同じアクションの再リクエストを受け付けるか
	protected bool m_FlagSame = false;
	// 開始からの経過時間
	protected float m_Timer = 0f;
	// 前フレームの経過時間
	protected float m_TimerPrev = 0f;
	// 開始時に渡されたワーク
	protected object m_Work = null;

	/// <summary>
	/// コンストラクタ
	/// </summary>
	public sysActionBase(int type, string name)
	{
		m_Type = type;
		m_Name = name;
	}

	public int type { get { return m_Type; } }
	public string name { get { return m_Name; } }
	public int priority { get { return m_Priority; } }
	public bool isSame { get { return m_FlagSame; } }
	public sysActionController controller { get { return m_Controller; } }

	/// <summary>
	/// アクションタイプ (type と同じ)
	/// </summary>
	public new int GetType()
	{
		return m_Type;
	}

	/// <summary>
	/// 登録されたタイプに付け替える(コントローラーから)
	/// </summary>
	public void SetType(int type)
	{
		m_Type = type;
	}

	///////////////////////////////////////////////////////////////////////////
	// 根幹
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 初期化：コントローラーに登録された時に一度だけ
	/// </summary>
	public virtual bool Initialize(sysActionController controller)
	{
		m_Controller = controller;
		return true;
	}

	/// <summary>
	/// 後始末
	/// </summary>
	public virtual void Release()
	{
		m_Controller = null;
		m_Work = null;
	}

	///////////////////////////////////////////////////////////////////////////
	// 遷移チェック
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 実行中のこのアクションから actionType へ変われるか
	/// </summary>
	public virtual bool IsActionChangeTo(int actionType)
	{
		return true;
	}

	/// <summary>
	/// actionType 実行中からこのアクションへ変われるか
	/// </summary>
	public virtual bool IsActionChangeFrom(int actionType)
	{
		return true;
	}

	///////////////////////////////////////////////////////////////////////////
	// イベント
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 開始時
	/// </summary>
	public virtual void OnBegin()
	{
	}

	/// <summary>
	/// 切り替わった時(開始の直後)
	/// </summary>
	public virtual void OnChanged()
	{
	}

	/// <summary>
	/// 操作の更新：true を返すとアクションの変更が受け付けられたとみなす
	/// </summary>
	public virtual bool OnUpdateOperation()
	{
		return false;
	}

	/// <summary>
	/// 更新：タイマーを進める
	/// </summary>
	public virtual void OnUpdate()
	{
		m_TimerPrev = m_Timer;
		m_Timer += sysTimerManager.DeltaTime;
	}

	/// <summary>
	/// 終了時
	/// </summary>
	public virtual void OnEnd()
	{
	}

	/// <summary>
	/// アニメーションイベント
	/// </summary>
	public virtual void OnAnimation(sysAnimationEvent.Action action)
	{
	}

	/// <summary>
	/// アニメーションイベント：攻撃
	/// </summary>
	public virtual void OnAnimation_Attack(sysAnimationEvent.Action action)
	{
	}

	/// <summary>
	/// 外部(通信)からのアクション情報
	/// </summary>
	public virtual void OnAction(object obj)
	{
	}

	/// <summary>
	/// 外部(通信)からのイベント
	/// </summary>
	public virtual void OnEvent(appBattleEventData_ObjectActionEvent data)
	{
	}

	///////////////////////////////////////////////////////////////////////////
	// ワーク・タイマー
	///////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 開始時にセットする(コントローラーから)
	/// </summary>
	public void SetWork(object work)
	{
		m_Work = work;
	}

	public object GetWork()
	{
		return m_Work;
	}

	public string GetWorkString()
	{
		return m_Work as string;
	}

	/// <summary>
	/// 文字列ワークを整数で返す(数値でない時は0)
	/// </summary>
	public int GetWorkStringToInt()
	{
		if(m_Work is string)
		{
			int value = 0;
			int.TryParse((string)m_Work, out value);
			return value;
		}
		if(m_Work is int)
		{
			return (int)m_Work;
		}
		return 0;
	}

	public float GetTimer()
	{
		return m_Timer;
	}

	public void ResetTimer()
	{
		m_Timer = 0f;
		m_TimerPrev = 0f;
	}

	/// <summary>
	/// 同じアクションの再リクエストを受け付けるか
	/// </summary>
	public void SetSame(bool sw)
	{
		m_FlagSame = sw;
	}

	/// <summary>
	/// 前回実行していたアクションのタイプ(無い時は-1)
	/// </summary>
	public int GetPrevType()
	{
		if(m_Controller != null && m_Controller.prev != null)
		{
			return m_Controller.prev.type;
		}
		return -1;
	}

	/// <summary>
	/// 指定フレームをこのフレームで通過したか
	/// </summary>
	/// <param name="fps">1フレームの秒数</param>
	/// <param name="frame">フレーム</param>
	public bool CheckEvent(float fps, int frame)
	{
		float time = fps * frame;
		return (m_TimerPrev <= time && time < m_Timer);
	}
}
