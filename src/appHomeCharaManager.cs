/*
 * Keeps one scene-wide manager that owns the home-screen characters, one per deck slot, and the
 * extra characters built for direction screens. Callers reach it through instance, which finds or
 * makes it, and Initialize then makes sure the anchor objects exist in valueList. CreateHomeTop
 * fills slots, while Rotate and PositionReset change which slot is in front. Every change ends in
 * PlaceAll, which lays the sorted slots out on a diagonal starting from the front one. SetDisp
 * stores a flag that new home characters also pick up, and Release tears down both groups.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// ホームのキャラクター管理 (デッキのキャラを並べて回す; 演出画面用のキャラも作る)
/// valueList holds the anchors that direction views ask for ("EVOLVE_ROOT", "COMPOSITE_ROOT"); a
/// missing anchor is made as a child of this object.
/// </summary>
[AddComponentMenu("Scripts/Home/appHomeCharaManager")]
public class appHomeCharaManager : MonoBehaviour
{
	private static appHomeCharaManager m_Instance = null;

	/// <summary>
	/// Initialize makes an empty child for each of these names that valueList does not already
	/// hold, so all three anchors exist afterwards.
	/// </summary>
	private static readonly string[] ANCHORS = { "EVOLVE_ROOT", "COMPOSITE_ROOT", "STATUS_ROOT" };
	private const float SLOT_SPACE = 2.0f;		// 並びの間隔

	public sysValueList valueList = new sysValueList();		// 演出用の基点

	private Dictionary<int, appHomeChara> m_HomeCharas = new Dictionary<int, appHomeChara>();	// デッキ位置 → キャラ
	private List<appHomeChara> m_Others = new List<appHomeChara>();	// 演出画面用キャラ
	/// <summary>
	/// This is a deck-position key, not an index into the sorted list; Rotate and PlaceAll look up
	/// its index and fall back to the first slot when the key is absent.
	/// </summary>
	private int m_RotateId = 0;		// 正面のデッキ位置
	/// <summary>
	/// Kept so characters created later by CreateHomeTop start with the same visibility as those
	/// already shown.
	/// </summary>
	private bool m_Disp = true;		// 表示

	/// <summary>
	/// インスタンス (シーンに無ければ作る)
	/// </summary>
	public static appHomeCharaManager instance
	{
		get
		{
			// An existing component in the scene is reused; only when none is found is a new
			// GameObject with this component made.
			if (m_Instance == null)
			{
				m_Instance = GameObject.FindObjectOfType(typeof(appHomeCharaManager)) as appHomeCharaManager;
				if (m_Instance == null)
				{
					GameObject obj = new GameObject("appHomeCharaManager");
					m_Instance = obj.AddComponent<appHomeCharaManager>();
				}
			}
			return m_Instance;
		}
	}

	/// <summary>
	/// インスタンスがあるか
	/// </summary>
	public static bool HasInstance { get { return m_Instance != null; } }

	/// <summary>
	/// 正面のデッキ位置
	/// </summary>
	public int rotateId { get { return m_RotateId; } }

	/// <summary>
	/// ホームのキャラが全員準備できたか
	/// </summary>
	public bool isValid
	{
		get
		{
			// Null entries are skipped, so an empty dictionary, or one holding only destroyed
			// characters, counts as ready.
			foreach (appHomeChara chara in m_HomeCharas.Values)
			{
				if (chara != null && !chara.isValid) return false;
			}
			return true;
		}
	}

	void Awake()
	{
		// Only the first manager to wake claims the instance; a second one stays unregistered but
		// is not destroyed.
		if (m_Instance == null) m_Instance = this;
	}

	void OnDestroy()
	{
		// Cleared only when this object is the registered one, so the next instance lookup
		// searches or creates again.
		if (m_Instance == this) m_Instance = null;
	}

	/// <summary>
	/// 初期化
	/// </summary>
	public void Initialize()
	{
		for (int i = 0; i < ANCHORS.Length; i++)
		{
			if (valueList.GetFieldGameObject(ANCHORS[i]) != null) continue;
			GameObject anchor = new GameObject(ANCHORS[i]);
			anchor.transform.parent = transform;
			anchor.transform.localPosition = Vector3.zero;
			valueList.SetField(ANCHORS[i], anchor);
		}
		m_RotateId = 0;
		m_Disp = true;
	}

	/// <summary>
	/// 解放
	/// </summary>
	public void Release()
	{
		// Reset destroys the home characters; the direction-screen characters are then released
		// and the list is emptied.
		Reset();
		for (int i = 0; i < m_Others.Count; i++)
		{
			if (m_Others[i] != null) m_Others[i].Release();
		}
		m_Others.Clear();
	}

	/// <summary>
	/// ホームのキャラを全て消す
	/// </summary>
	public void Reset()
	{
		foreach (appHomeChara chara in m_HomeCharas.Values)
		{
			if (chara == null) continue;
			chara.Release();
			GameObject.Destroy(chara.gameObject);
		}
		m_HomeCharas.Clear();
		m_RotateId = 0;
	}

	/// <summary>
	/// ホームのキャラを作る
	/// </summary>
	public void CreateHomeTop(int index, appPlayerPrefs.UserDeckParam.MemberParam member, appHomeMainView view)
	{
		if (member == null || !member.isValid) return;

		appNetworkElement.DataChara data;
		string charaId = member.id.ToString();
		// Defaults are the member id as the character id and level 1; when saved character data
		// matches member.id, its char_id and level replace them.
		int level = 1;
		if (appPlayerPrefs.TryGetCharaData(member.id, out data))
		{
			charaId = data.char_id.ToString();
			level = (int)data.level;
		}

		appHomeChara old;
		// A slot that already holds a character has it released and destroyed before the new one
		// takes the key, so each deck position keeps at most one character.
		if (m_HomeCharas.TryGetValue(index, out old) && old != null)
		{
			old.Release();
			GameObject.Destroy(old.gameObject);
		}

		appHomeChara chara = appHomeCharaUtil.Create(transform, level, charaId);
		m_HomeCharas[index] = chara;
		chara.SetDisp(m_Disp);
		// Placed with immediate positioning, so the whole row, including the new character, jumps
		// straight to its place.
		PlaceAll(true);
	}

	/// <summary>
	/// 演出画面用のキャラを作る (合成演出)
	/// </summary>
	public appHomeChara Create(int level, string charaId, appHomeCompositeDirectionView view)
	{
		// All three Create overloads build the character through CreateOther; the view and slot
		// arguments do not change the result.
		return CreateOther(level, charaId);
	}

	/// <summary>
	/// 演出画面用のキャラを作る (進化演出)
	/// </summary>
	public appHomeChara Create(int level, string charaId, appHomeEvolveDirectionView view)
	{
		return CreateOther(level, charaId);
	}

	/// <summary>
	/// 演出画面用のキャラを作る (ユニット詳細)
	/// </summary>
	public appHomeChara Create(int level, string charaId, appHomeUnitStatusView view, int slot)
	{
		return CreateOther(level, charaId);
	}

	/// <summary>
	/// 正面を先頭に戻す
	/// </summary>
	public void PositionReset()
	{
		m_RotateId = 0;
		PlaceAll(true);
	}

	/// <summary>
	/// 右回り (次のキャラを正面へ)
	/// </summary>
	public void RotateRight()
	{
		Rotate(1);
	}

	/// <summary>
	/// 左回り (前のキャラを正面へ)
	/// </summary>
	public void RotateLeft()
	{
		Rotate(-1);
	}

	/// <summary>
	/// ホームのキャラの表示切り替え
	/// </summary>
	public void SetDisp(bool disp)
	{
		m_Disp = disp;
		foreach (appHomeChara chara in m_HomeCharas.Values)
		{
			if (chara != null) chara.SetDisp(disp);
		}
	}

	private appHomeChara CreateOther(int level, string charaId)
	{
		// Entries whose GameObject was destroyed compare equal to null under Unity and are dropped
		// first; a null result from the util is returned but not tracked.
		m_Others.RemoveAll(c => c == null);
		appHomeChara chara = appHomeCharaUtil.Create(transform, level, charaId);
		if (chara != null) m_Others.Add(chara);
		return chara;
	}

	private void Rotate(int step)
	{
		List<int> slots = new List<int>(m_HomeCharas.Keys);
		if (slots.Count == 0) return;
		slots.Sort();
		// Example: slots 0, 1, 2 with front 0 and step -1 give (0 - 1 + 3) % 3 = 2, so slot 2
		// comes to the front; adding Count keeps the sum non-negative for step -1.
		int pos = slots.IndexOf(m_RotateId);
		if (pos < 0) pos = 0;
		pos = (pos + step + slots.Count) % slots.Count;
		m_RotateId = slots[pos];
		// Rotation places with SetPos rather than SetPosImmediate, unlike creation and
		// PositionReset.
		PlaceAll(false);
	}

	private void PlaceAll(bool immediate)
	{
		List<int> slots = new List<int>(m_HomeCharas.Keys);
		slots.Sort();
		int front = slots.IndexOf(m_RotateId);
		if (front < 0) front = 0;
		for (int i = 0; i < slots.Count; i++)
		{
			appHomeChara chara = m_HomeCharas[slots[i]];
			if (chara == null) continue;
			// The offset counts how many places a slot sits after the front one, wrapping round.
			// Example: slots 0, 2, 4 with front key 2 (index 1) put slot 2 at (0,0,0), slot 4 at
			// (2,0,2) and slot 0 at (4,0,4).
			int offset = (i - front + slots.Count) % slots.Count;
			Vector3 pos = new Vector3(offset * SLOT_SPACE, 0f, offset * SLOT_SPACE);
			if (immediate) chara.SetPosImmediate(pos);
			else chara.SetPos(pos);
		}
	}
}
