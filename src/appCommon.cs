using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// シーンをまたいで保持する共通データ (バトル情報, 周回情報, 出撃デッキ, シーン間の受け渡し値, オートモード)
/// </summary>
[AddComponentMenu("Scripts/Application/appCommon")]
public class appCommon : sysMonoSingleton<appCommon>
{
	/// <summary>
	/// 名前付きコルーチンの実行管理
	/// </summary>
	public class TaskList
	{
		private MonoBehaviour m_Owner;
		private Dictionary<string, int> m_Running = new Dictionary<string, int>();

		public TaskList(MonoBehaviour owner)
		{
			m_Owner = owner;
		}

		/// <summary>
		/// 実行中のものがあるか
		/// </summary>
		public bool isBusy
		{
			get { return m_Running.Count > 0; }
		}

		/// <summary>
		/// 名前を付けて実行
		/// </summary>
		public void Add(string name, IEnumerator routine)
		{
			if (routine == null) return;
			int count;
			m_Running.TryGetValue(name, out count);
			m_Running[name] = count + 1;
			m_Owner.StartCoroutine(Run(name, routine));
		}

		/// <summary>
		/// 指定の名前が実行中か
		/// </summary>
		public bool IsRoutine(string name)
		{
			return m_Running.ContainsKey(name);
		}

		private IEnumerator Run(string name, IEnumerator routine)
		{
			yield return m_Owner.StartCoroutine(routine);

			int count;
			if (m_Running.TryGetValue(name, out count))
			{
				if (count <= 1)
				{
					m_Running.Remove(name);
				}
				else
				{
					m_Running[name] = count - 1;
				}
			}
		}
	}

	public appGameParam.BattleInfo battleInfo = new appGameParam.BattleInfo();	// バトル情報
	public appGameParam.RoundPlay roundPlay = new appGameParam.RoundPlay();		// 周回プレイ
	public appTeamPlayer.Desc playerDesc = new appTeamPlayer.Desc();				// 出撃デッキ
	public sysValueList valueList = new sysValueList();							// シーン間の受け渡し値
	public sysRandom Random = new sysRandom();									// 同期乱数
	private TaskList m_Task = null;

	/// <summary>
	/// 名前付きタスク
	/// </summary>
	public TaskList task
	{
		get
		{
			if (m_Task == null) m_Task = new TaskList(this);
			return m_Task;
		}
	}

	private bool m_AutoMode = false;			// オートモード
	private bool m_CommonLoaded = false;		// 共通データロード済み

	/// <summary>
	/// 初期化
	/// </summary>
	public override void Initialize()
	{
		if (isInitialized) return;

		base.Initialize();

		GameObject.DontDestroyOnLoad(gameObject);

		battleInfo.Initialize();
		roundPlay.Clear();
		m_AutoMode = false;
	}

	/// <summary>
	/// シーン共通データのロード (各シーンの Load の最初)
	/// </summary>
	public IEnumerator LoadCommon()
	{
		// The common bundle holds no data that a caller reads: nothing is fetched for it.
		m_CommonLoaded = true;
		yield return null;
	}

	/// <summary>
	/// 共通バンドルの破棄 (ダウンロード後)
	/// </summary>
	public void ClearCommonBundle()
	{
		m_CommonLoaded = false;
	}

	/// <summary>
	/// バトルをクリアしたか
	/// </summary>
	public bool IsBattleClear()
	{
		return battleInfo.result == appCommonParam.StageResult.GAMECLEAR;
	}

	/// <summary>
	/// チュートリアル中か
	/// </summary>
	public bool IsTutorial()
	{
		return battleInfo.isTutorial;
	}

	/// <summary>
	/// バトル経過時間
	/// </summary>
	public float GetBattleTime()
	{
		return battleInfo.timer;
	}

	/// <summary>
	/// オートモード中か
	/// </summary>
	public bool IsAutoMode()
	{
		return m_AutoMode;
	}

	/// <summary>
	/// オートモード開始
	/// </summary>
	public void OnAutoMode()
	{
		m_AutoMode = true;
	}

	/// <summary>
	/// オートモード終了
	/// </summary>
	public void OffAutoMode()
	{
		m_AutoMode = false;
	}

	/// <summary>
	/// ボス体力の倍率 (チーム数分だけ伸ばす; 1チーム以下は等倍)
	/// </summary>
	public static float GetBossLifeRate(int teamNum)
	{
		if (teamNum <= 1) return 1.0f;
		return (float)teamNum;
	}
}
