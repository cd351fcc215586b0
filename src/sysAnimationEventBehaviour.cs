using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Holds a model's animation events (serialized, or read from a JSON text asset) and the
/// receiver they are sent to.
/// </summary>
[AddComponentMenu("Scripts/System/Animation/sysAnimationEventBehaviour")]
public class sysAnimationEventBehaviour : MonoBehaviour
{
	[SerializeField] private sysAnimationEvent m_AnimationEvent = new sysAnimationEvent();
	// イベントのJSON(あればこちらを読み込む)
	[SerializeField] private TextAsset m_Source = null;

	private bool m_Imported = false;

	public sysAnimationEvent animationEvent
	{
		get
		{
			Import();
			return m_AnimationEvent;
		}
	}

	/// <summary>
	/// 初期化：イベントの通知先を設定
	/// </summary>
	public void Initialize(Action<sysAnimationEvent.Action> callback)
	{
		Import();
		if(m_AnimationEvent == null)
		{
			m_AnimationEvent = new sysAnimationEvent();
		}
		m_AnimationEvent.SetCallback(callback);
	}

	private void Import()
	{
		if(m_Imported)
		{
			return;
		}
		m_Imported = true;
		if(m_Source != null && !string.IsNullOrEmpty(m_Source.text))
		{
			IDictionary json = MiniJSONUtil.Decode(m_Source.text) as IDictionary;
			if(json != null)
			{
				if(m_AnimationEvent == null)
				{
					m_AnimationEvent = new sysAnimationEvent();
				}
				m_AnimationEvent.Import(json);
			}
		}
	}
}
