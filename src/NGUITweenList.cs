/*
 * Collects the UITweener components under an owner object into groups keyed by each tween's
 * tweenGroup, so a window can play, reset, sample, pause or poll a whole group at once. Initialize
 * scans the owner's children, disables every tween it registers and passes each to AddTweener.
 * AddTweener appends the tween to the matching Group or creates a new one, and GetGroup and
 * GetTweens read that list. Pausing records exactly which tweens it switched off, so resuming
 * re-enables only those.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// NGUITweenList 
/// UITweenをリストに格納して一括制御を行うクラス
/// </summary>
public class NGUITweenList
{
	/// <summary>
	/// Group
	/// </summary>
	public class Group
	{
		public int			id;
		public UITweener[]	tweens;
		
		public void Play(bool forward = true)
		{
			Play(forward, false);
		}
		
		public void Play(bool forward, bool includeInactive)
		{
			if ( tweens != null )
			{
				for ( int i = 0; i < tweens.Length; i++ )
				{
					if ( tweens[i] != null )
					{
						// 非アクティブ状態のものは飛ばす
						if ( !includeInactive && tweens[i].gameObject.activeInHierarchy == false )
						{
							continue;
						}
						
						// Each play restarts from the beginning; tweens on inactive objects are
						// skipped unless includeInactive is true.
						tweens[i].ResetToBeginning();
						tweens[i].Play( forward );
					}
				}
			}
		}
		
		/// <summary>
		/// elapsedTimeをリセットする
		/// </summary>
		public void Reset()
		{
			if ( tweens != null )
			{
				for ( int i = 0; i < tweens.Length; i++ )
				{
					if ( tweens[i] != null )
					{
						tweens[i].ResetToBeginning();
						// Applies the start pose and disables the tween so it stays there instead
						// of running.
						tweens[i].Sample( 0.0f , false );
						tweens[i].enabled = false;
					}
				}
			}
		}
		
		public void Stop()
		{
			if ( tweens != null )
			{
				for ( int i = 0; i < tweens.Length; i++ )
				{
					if ( tweens[i] != null )
					{
						tweens[i].enabled = false;
					}
				}
			}
		}
		
		/// <summary>
		/// アニメーションをサンプリング
		/// </summary>
		public void Sample( float factor )
		{
			if ( tweens != null )
			{
				for ( int i = 0; i < tweens.Length; i++ )
				{
					if ( tweens[i] != null )
					{
						// ファクターを設定	
						tweens[i].tweenFactor = factor;
						// factor is the normalized 0..1 position, and every tween in the group is
						// set to it.
						tweens[i].Sample( factor , false );
					}
				}
			}
		}
		
		// 有効
		public bool IsEnable()
		{
			if ( tweens != null )
			{
				for ( int i = 0; i < tweens.Length; i++ )
				{
					if ( tweens[i] == null )
					{
						continue;
					}
					
					// ループをさせたままの状態なので抜けてるかどうかを判定しないように
					if ( tweens[i].style == UITweener.Style.Loop || tweens[i].style == UITweener.Style.PingPong )
					{
						// Loop and ping-pong tweens are left out, so a group holding only those
						// reports itself disabled, that is finished, at once.
						continue;
					}
					
					if ( tweens[i].gameObject.activeInHierarchy == true && tweens[i].enabled == true )
					{
						return true;
					}
				}
			}
			return false;
		}
		
		
		/// <summary>
		/// 無効
		/// </summary>
		/// <returns></returns>
		public bool IsDisable()
		{
			return !IsEnable();
		}
	}
	
	GameObject				m_Owner = null;
	List<Group>				m_Tweens = new List<Group>();
	
	bool					m_Pause = false;
	List<UITweener>			m_PauseList = new List<UITweener>();

	public bool HasGroup
	{
		get { return m_Tweens.Count > 0; }
	}
	
	public bool TweenPause( bool isPaused )
	{
		if( isPaused )
		{
			// Only tweens running at the moment of pausing are recorded; a second pause call does
			// nothing, and tweens started later are not paused.
			if ( m_Pause == false )
			{
				for ( int i=0; i<m_Tweens.Count; i++ )
				{
					if( m_Tweens[i] == null || m_Tweens[i].tweens == null ) continue;
					
					for ( int t=0; t<m_Tweens[i].tweens.Length; t++ )
					{
						UITweener tweener = m_Tweens[i].tweens[t];
						
						if ( tweener != null && tweener.isActiveAndEnabled == true )
						{
							tweener.enabled = false;
							m_PauseList.Add( tweener );
						}
					}
				}
				
				m_Pause = true;
			}
		}
		else
		{
			if ( m_Pause == true )
			{
				for ( int i=0; i<m_PauseList.Count; i++ )
				{
					UITweener tweener = m_PauseList[i];
					
					if ( tweener != null )
					{
						tweener.enabled = true;
					}
				}
				
				m_PauseList.Clear();
				
				m_Pause = false;
			}
		}
		
		return m_Pause;
	}


	public void Initialize( GameObject owner )
	{
		Initialize( owner , false );
	}

	public void Initialize( GameObject owner , bool includeInactive )
	{
		m_Owner = owner;
		m_Tweens.Clear();
		
		// The search starts at the owner itself; every tween found is switched off, so nothing
		// plays until a group is played.
		UITweener[] tweens = m_Owner.GetComponentsInChildren<UITweener>( includeInactive );

		if ( tweens != null )
		{
			for ( int i = 0 ; i < tweens.Length ; i++ )
			{
				// 登録時に一旦enabled falseにしている
				tweens[i].enabled = false;
				
				// 追加
				AddTweener( tweens[i] );
			}
		}
	}

	public void Initialize( GameObject owner , int[] groups )
	{
		Initialize( owner , false , groups );
	}

	public void Initialize( GameObject owner , bool includeInactive , int[] groups )
	{
		m_Owner = owner;
		m_Tweens.Clear();
		
		UITweener[] tweens = m_Owner.GetComponentsInChildren<UITweener>( includeInactive );

		if ( tweens != null )
		{
			for ( int i = 0 ; i < tweens.Length ; i++ )
			{
				for ( int j = 0 ; j < groups.Length ; j++ )
				{
					// A tween joins only if its group id is listed; break stops a repeated id in
					// groups from adding it twice.
					if ( groups[j] == tweens[i].tweenGroup )
					{
						// 登録時に一旦enabled falseにしている
						tweens[i].enabled = false;
			
						// 追加
						AddTweener( tweens[i] );

						break;
					}
				}
			}
		}
	}

	public void Release()
	{
	}
	
	public void AddTweener( UITweener tweener )
	{
		Group grp = GetGroup( tweener.tweenGroup );
		
		if ( grp != null )
		{
			int length = grp.tweens.Length;
			// Each tweener grows the array by one, so the order within a group is registration
			// order.
			System.Array.Resize<UITweener>( ref grp.tweens , length + 1 );
			grp.tweens[length] = tweener;
		}
		else
		{
			grp = new Group();
			grp.id = tweener.tweenGroup;
			grp.tweens = new UITweener[1];
			grp.tweens[0] = tweener;
			
			m_Tweens.Add( grp );
		}
	}

	public Group GetGroup( int grpId )
	{
		// Returns the first group with the id, or null; AddTweener keeps ids unique.
		return m_Tweens.Find( (Group obj) => { return obj.id == grpId; } );
	}

	public UITweener[] GetTweens()
	{
		if ( m_Tweens == null || m_Tweens.Count <= 0 )
		{
			// Returns null instead of an empty array when there are no groups; otherwise returns
			// all tweens group by group, in list order.
			return null;
		}
		
		List<UITweener>	list = new List<UITweener>();

		foreach( Group group in m_Tweens )
		{
			list.AddRange( group.tweens );
		}
		
		return list.ToArray();
	}
}
