/*
 * Small UI helpers that bind numbers to NGUI labels. Possess shows a current and a maximum count
 * and plays a blinking tween while the current count is over the maximum, then plays a closing
 * tween once it drops back. CommonLabel keeps an int value together with its label, shows it with
 * comma separators and can change an optional prefix label.
 */
namespace appUICommonClass
{
	using UnityEngine;

	public class Possess
	{
		/// <summary>
		/// The previous "now" passed to SetValue; it starts at 0, so the first call can never take
		/// the drop-back branch.
		/// </summary>
		private int preCount;

		private UILabel labelCurrent;
		private UILabel labelMax;

		/// <summary>
		/// Tween group numbers that pick out, among the label's tweens, the over-limit start effect
		/// and the end effect.
		/// </summary>
		private const int OVER_TWEEN_START_GROUP = 41;
		private const int OVER_TWEEN_END_GROUP = 40;
		private UITweener m_OverTweenStart = null;
		private UITweener m_OverTweenEnd = null;

		public Possess(GameObject obj)
		{
			if (obj != null)
			{
				labelCurrent = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "PossessionTotalNumberCurrent", true);
				labelMax = GameObjectUtil.FindChildComponentAll<UILabel>(obj, "PossessionTotalNumberMax", true);
				
				if (labelCurrent != null)
				{
					UITweener[] tweens = labelCurrent.GetComponents<UITweener>();
					
					for (int i = 0; i < tweens.Length; ++i)
					{
						// If several tweens share a group, the last one found is kept.
						if( tweens[i].tweenGroup == OVER_TWEEN_START_GROUP )
						{
							m_OverTweenStart = tweens[i];
						}
						else if( tweens[i].tweenGroup == OVER_TWEEN_END_GROUP )
						{
							m_OverTweenEnd = tweens[i];
						}
					}
				}
			}
		}

		public void SetValue(int now, int max)
		{
			if (labelCurrent != null)
			{
				labelCurrent.text = now.ToString();
			}
			
			if (labelMax != null)
			{
				labelMax.text = max.ToString();
			}
			
			// 突き合わせ終了所持可能数超え時の数値点滅演出
			if( m_OverTweenStart != null && m_OverTweenEnd != null )
			{
				// Example with max 100: now 105 restarts the blink; a following call with 95
				// (preCount 105) stops the blink at its start pose and plays the end tween;
				// another call with 95 does nothing.
				if( now > max )// 今の所持数が最大可能数より大きい
				{
					m_OverTweenEnd.ResetToBeginning();
					m_OverTweenStart.ResetToBeginning();
					m_OverTweenStart.PlayForward();
				}
				else if( preCount > max )// 以前の所持数が最大可能数より大きい
				{
					m_OverTweenStart.ResetToBeginning();
					m_OverTweenStart.Sample( 0f, false );
					m_OverTweenStart.enabled = false;
					m_OverTweenEnd.ResetToBeginning();
					m_OverTweenEnd.PlayForward();
				}
			}
			
			// Updated even when the tweens are missing, so the comparison stays correct for the
			// next call.
			preCount = now;
		}
	}
	
	/// <summary>
	/// オブジェクトと数値が結びついている汎用のラベルを取り扱う
	/// </summary>
	class CommonLabel
	{
		private GameObject	root;
		private UILabel 	label;
		private UILabel		prefixLabel;
		private int			value;

		public GameObject Root
		{
			get{ return root;}
		}
		
		public int Value
		{
			get{ return value;}
		}

		/// <summary>
		/// ルートをもとに初期化する
		/// </summary>
		public void Initialize(GameObject obj)
		{
			root = obj;
			// Expects the UILabel on the root object itself; a null obj throws here.
			label = obj.GetComponent< UILabel >();
		}
		
		/// <summary>
		/// ルートラベル名から指定名で初期化する
		/// </summary>
		public void Initialize(GameObject obj, string labelName)
		{
			root = obj;
			
			GameObject labelObject = GameObjectUtil.FindChildAll(obj, labelName, true);
			// When no child matches, label keeps its previous value, and SetValue then only stores
			// the number.
			if( labelObject != null )
			{
				label = labelObject.GetComponent< UILabel >();
			}
		}
		
		/// <summary>
		/// 指定した名前のオブジェクトをもとにして接頭文字を変えられるようにする
		/// </summary>
		public void SetPrefixLabel(string name)
		{
			// Searches below root, so one of the Initialize overloads must run first.
			SetPrefixLabel( GameObjectUtil.FindChildAll(root, name, true) );
		}

		/// <summary>
		/// オブジェクトをもとにして接頭文字を変えられるようにする
		/// </summary>
		public void SetPrefixLabel(GameObject obj)
		{
			if( obj != null )
			{
				prefixLabel = obj.GetComponent< UILabel >();
			}			
		}
		
		/// <summary>
		/// 接頭文字を変える
		/// </summary>
		public void SetPrefix(string in_prefix)
		{
			if( prefixLabel != null )
			{
				prefixLabel.text = in_prefix;
			}
		}
		
		/// <summary>
		/// 値を設定する
		/// </summary>
		public void SetValue( int in_value )
		{
			// The number is stored even without a label, so Value stays current; it is shown with
			// comma separators from appUIUtil.
			value = in_value;
			
			if( label != null )
			{
				label.text = appUIUtil.GetCommaValueString(value);			
			}
		}
		
		/// <summary>
		/// 値を設定する
		/// </summary>
		public void SetValue( int in_value, bool isComma )
		{
			if( !isComma )
			{
				SetValue(in_value);
				return;
			}
			
			value = in_value;
			
			if( label != null )
			{
				label.text = appUIUtil.GetCommaValueString(in_value);			
			}
		}
	}
}
