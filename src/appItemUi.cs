/*
 * appItemUi is the UI item CreateItem builds for types starting with "4311". It clones a prefab as
 * "root", wraps its "ItemIcon" child in an ObjectContainer with main and sub sprites, and keeps an
 * optional "tapSprite". SetupItemType swaps the sprites on each type change and loads the target's
 * effect data for sprite name, hit offset, blinking and target scale. StateMain_Main pulses alpha
 * while blinking and eases the scale. StateDelete_Main fades the main sprite and sets m_IsEnd once
 * any UI effect is dead.
 */
using UnityEngine;

/// <summary>
/// アイテム表示.
/// </summary>
[AddComponentMenu("Scripts/Item/appItemUi")]
public class appItemUi : appItem
{
	/// <summary>スケール変化時間.</summary>
	private const float CHANGE_TIME = 0.1f;

	protected UISprite m_MainSprite = null;
	protected UISprite m_SubSprite = null;

	protected bool m_BlinkOn = false;
	protected float m_BlinkElapse = 0.0f;
	/// <summary>
	/// Phase step added on each StateMain_Main call, not scaled by frame time, so the blink speed
	/// follows the frame rate.
	/// </summary>
	protected float m_BlinkInterval = 1.2732395f;

	/// <summary>
	/// Multiplier applied to m_DefaultScale in UpdateScaleTrans; m_SrcScale and m_DstScale are the
	/// ends of the current ease.
	/// </summary>
	protected float m_Scale = 1.0f;
	protected Vector3 m_DefaultScale = Vector3.one;

	protected float m_SrcScale = 1.0f;
	protected float m_DstScale = 1.0f;
	protected float m_ChangeElapse = 0.0f;
	protected UISprite m_TapSprite = null;

	protected GameObject m_RootObj = null;

	/// <summary>初期化前リセット.</summary>
	protected override void Awake()
	{
		base.Awake();
	}

	/// <summary>アタッチするオブジェクト指定.</summary>
	protected override void SetAttachObj(GameObject prefab)
	{
		// プレハブが指定されていない場合.
		if(prefab == null)
		{
			// Without a prefab the sprites stay null, so the later sprite, scale and blink updates
			// skip themselves.
			appDebugMenu.LogWarning("Item ui Attach >> prefab がnullです");
			return;
		}
		
		// プレハブ複製.
		m_RootObj = (GameObject)Instantiate(prefab);
		m_RootObj.name = "root";
		
		// 座標をコピしておく.
		Vector3 basePos = m_RootObj.transform.position;
		
		// transformの親を再設定する.
		m_RootObj.transform.parent = trans;
		// The localPosition assignment below sets the final placement, so the prefab's own
		// position becomes an offset from trans.
		m_RootObj.transform.position = basePos;
		m_RootObj.transform.localPosition = basePos;

		GameObject tmpObj = GameObjectUtil.FindChildAll(m_RootObj, "ItemIcon");

		m_TapSprite = GameObjectUtil.FindChildComponentAll<UISprite>(m_RootObj, "tapSprite");

		if(tmpObj != null)
		{
			m_ObjectContainer = new ObjectContainer();
			m_ObjectContainer.SetAttachObj(tmpObj, trans, false, false);
			if(m_ObjectContainer.m_MainObject != null)
			{
				m_MainSprite = m_ObjectContainer.m_MainObject.GetComponentInChildren<UISprite>();
				if(m_MainSprite != null)
				{
					// Stored so later scaling multiplies the prefab's own sprite scale instead of
					// replacing it.
					m_DefaultScale = m_MainSprite.transform.localScale;
				}
			}

			if(m_ObjectContainer.m_SubObject != null)
			{
				m_SubSprite = m_ObjectContainer.m_SubObject.GetComponentInChildren<UISprite>();
			}
		}
	}

	/// <summary>初期化.</summary>
	public override void Initialize()
	{
	}

	/// <summary>初期化.</summary>
	public override void Initialize(GameObject prefab, string itemType, Vector3 pos, Vector3 dstOffset)
	{
		// 初期化内容はベースクラスと共通のため派生先で呼ぶだけでOK.
		base.Initialize(prefab, itemType, pos, dstOffset);
	}

	/// <summary>スケール計算.</summary>
	protected virtual void CalcScale(appItemParam.QuestEffectData effData)
	{
		// The ease starts from the current scale, but m_Scale snaps to 1 for this frame's
		// UpdateScaleTrans. From the second change on, the timer restarts: going from 1.2 to 0.8
		// passes 1.0 halfway through CHANGE_TIME. The first change keeps the timer's initial 0, so
		// it also eases from 1.
		m_SrcScale = m_Scale;
		float savedScale = 1.0f;
		m_Scale = savedScale;

		m_DstScale = effData.GetSize();
		if(m_ChangeCount == 0)
		{
			m_Scale = savedScale;
		}
		else
		{
			m_ChangeElapse = 0.0f;
		}
		UpdateScaleTrans();
	}

	/// <summary>スケール更新.</summary>
	protected void UpdateScaleTime()
	{
		// t is clamped, so the last step lands exactly on m_DstScale, after which the scale stays
		// fixed.
		if(m_ChangeElapse < CHANGE_TIME)
		{
			m_ChangeElapse += sysTimerManager.DeltaTime;
			float t = Mathf.Clamp01(m_ChangeElapse / CHANGE_TIME);
			m_Scale = Mathf.Lerp(m_SrcScale, m_DstScale, t);
		}
	}

	/// <summary>スケール更新.</summary>
	protected virtual void UpdateScaleTrans()
	{
		// Only x and y are scaled; the sub sprite also uses the main sprite's default scale.
		if(m_MainSprite != null)
		{
			Vector3 scale = m_MainSprite.transform.localScale;
			scale.x = m_DefaultScale.x * m_Scale;
			scale.y = m_DefaultScale.y * m_Scale;
			m_MainSprite.transform.localScale = scale;
		}

		if(m_SubSprite != null)
		{
			Vector3 scale = m_SubSprite.transform.localScale;
			scale.x = m_DefaultScale.x * m_Scale;
			scale.y = m_DefaultScale.y * m_Scale;
			m_SubSprite.transform.localScale = scale;
		}
	}

	/// <summary>リセット.</summary>
	public override void Reset()
	{
		base.Reset();

		m_MainSprite = null;
		m_SubSprite = null;
	}

	/// <summary>終了.</summary>
	public override void Release()
	{
		m_MainSprite = null;
		m_SubSprite = null;
		m_TapSprite = null;

		if(m_ObjectContainer != null)
		{
			m_ObjectContainer.Release();
			m_ObjectContainer = null;
		}

		m_RootObj = null;

		base.Release();
	}

	/// <summary>アイテム種別更新.</summary>
	protected override void SetupItemType(appItemParam.QuestData.EffectInfo effectInfo)
	{
		// A missing entry or an empty change target ends the item instead of changing it.
		if(effectInfo == null)
		{
			// ID変更先にアイテムがないため消失.
			RequestEnd();
			return;
		}

		// 変更先アイテム作成.
		string changeDst = effectInfo.changeDst;
		if(string.IsNullOrEmpty(changeDst))
		{
			// ID変更先にアイテムがないため消失.
			RequestEnd();
			return;
		}

		m_IsEnableChange = true;

		if(m_ObjectContainer != null)
		{
			// After the container switch, the sprite references swap, so the new main sprite draws
			// on top at depth 2 and the old one is hidden at depth 1. The swap is skipped when
			// there is no main sprite.
			m_ObjectContainer.Switch();
		}

		if(m_MainSprite != null)
		{
			UISprite tmp = m_MainSprite;
			m_MainSprite = m_SubSprite;
			m_SubSprite = tmp;

			if(m_MainSprite != null)
			{
				m_MainSprite.depth = 2;
				m_MainSprite.enabled = true;
			}

			if(m_SubSprite != null)
			{
				m_SubSprite.depth = 1;
				m_SubSprite.enabled = false;
			}
		}

		if(m_ObjectContainer != null)
		{
			m_ObjectContainer.StartSubAnim("ItemOut");
		}

		// 変更先のパラメータ参照.
		appItemParam.QuestEffectData effData = appItemParam.GetQuestEffectData(changeDst);
		if(effData != null)
		{
			m_HitOffset = effData.GetOffset();
			string effName = effData.GetEffectName();

			// 点滅有効か.
			m_BlinkOn = effectInfo.isBlink;
			if(m_BlinkOn)
			{
				m_BlinkElapse = 0.0f;
			}
			else
			{
				// With no blink flag on the entry, a sprite name containing "flash" turns blinking
				// on and drops "_flash", so "icon_flash" shows sprite "icon".
				if(effName.Contains("flash"))
				{
					m_BlinkOn = true;
					m_BlinkElapse = 0.0f;

					// "_flash"文字を削る.
					effName = effName.Replace("_flash", string.Empty);
				}
			}

			if(m_MainSprite != null)
			{
				m_MainSprite.spriteName = effName;
				m_MainSprite.MarkAsChanged();
			}

			if(m_SubSprite != null)
			{
				m_SubSprite.spriteName = effName;
				m_SubSprite.MarkAsChanged();
			}

			CalcScale(effData);

			// While blinking, "ItemIn" is set in reverse, advanced once and stopped, holding that
			// frame; otherwise it plays forward.
			if(m_ObjectContainer != null && (m_ObjectContainer.m_MainAnim != null) == true)
			{
				if(m_BlinkOn)
				{
					m_ObjectContainer.m_MainAnim.SetAnimReverse("ItemIn");
					m_ObjectContainer.m_MainAnim.Update();
					m_ObjectContainer.m_MainAnim.Stop();
				}
				else
				{
					m_ObjectContainer.m_MainAnim.SetAnim("ItemIn");
					m_ObjectContainer.m_MainAnim.Play();
				}
			}

			// The change time is set only when effect data was found, while m_ChangeCount goes up
			// either way. CalcScale sees the count before this increment.
			m_ChangeTime = effectInfo.changeTime;
		}

		m_ChangeCount++;
	}

	/// <summary>描画無効化.</summary>
	protected override void SubDrawDisable()
	{
		if(m_SubSprite != null)
		{
			m_SubSprite.enabled = false;
		}
	}

	/// <summary>クールタイム中.</summary>
	protected override void StateMain_Main(sysStateMachine state)
	{
		base.StateMain_Main(state);

		if(m_BlinkOn)
		{
			m_BlinkElapse += m_BlinkInterval;
			if(m_MainSprite != null)
			{
				// cos * 0.5 + 0.5 keeps the alpha between 0 and 1.
				float sin = Mathf.Cos(m_BlinkElapse) * 0.5f + 0.5f;
				m_MainSprite.alpha = sin;
			}
		}

		UpdateScaleTime();
		UpdateScaleTrans();
	}

	/// <summary>指定時間内にタッチされなかったので接触判定なしで消滅.</summary>
	protected override void StateDelete_Begin(sysStateMachine state)
	{
		// Blinking stops so it no longer overwrites the fade's alpha, and the tap hint is hidden.
		m_BlinkOn = false;
		
		if(m_TapSprite != null)
		{
			m_TapSprite.gameObject.SetActive(false);
		}
	}
	
	/// <summary>指定時間内にタッチされなかったので接触判定なしで消滅.</summary>
	protected override void StateDelete_Main(sysStateMachine state)
	{
		// Until m_IsEnd is set, each pass with m_IsHit set calls Actuate.
		if(m_IsEnd)
		{
			// 動作終了している.
			return;
		}

		// 終了チェック.
		if(m_IsHit)
		{
			// ヒットしていたら効果発揮.
			Actuate();
		}

		// 描画を消す.
		float duration = 0.5f;
		// Over 0.5 of state time the main sprite fades linearly; at 0.25 its alpha is 0.5.
		float t = Mathf.Clamp01(state.time / duration);
		if(m_MainSprite != null)
		{
			m_MainSprite.alpha = 1.0f - t;
		}
		
		// The item ends only after the fade is complete and any UI effect reports dead.
		if(m_UiEffect != null)
		{
			if(!m_UiEffect.IsDead())
			{
				return;
			}
		}

		if(state.time >= duration)
		{	
			m_IsEnd = true;
		}
	}
}
