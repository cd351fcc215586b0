//! ボスに対して文字列による比較
//!	ボスのモードがNなら / ボスのモードがNではないなら
public class appGambitCondition_BossBattleModeCheck : appGambitCondition_ObjectString
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		// The target's CurrentBattleMode is compared with m_sValue using ordinal string equality,
		// and null and "" count as the same default mode. A missing target, or one that is not a
		// boss, gives false before any inversion.
		get
		{
			bool ret = false;
			
			if( m_ObjectElement != null )
			{
				appCharaBoss owner = m_ObjectElement.GetOwner() as appCharaBoss;
				if( owner != null )
				{
					if( owner.CurrentBattleMode == m_sValue )
					{
						ret = true;
					}
					else if( string.IsNullOrEmpty( owner.CurrentBattleMode ) && string.IsNullOrEmpty( m_sValue ) )
					{
						// 空文字とnullは同じデフォルトとして扱う
						ret = true;
					}
				}
			}
			
			// 条件反転
			if( m_Type == appGambitCondition.Type.BOSS_BATTLE_MODE_DIFFER )
			{
				// The inversion also applies when there is no boss target, so DIFFER is true in
				// that case. For example, with mode "A", value "A" and type DIFFER, the result is
				// false.
				ret = !ret;
			}
			
			return ret;
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		string str = "ボスのモードが N";
		
		// When the target is the condition's own element, the label uses the generic boss wording.
		// Otherwise it uses the target's name, and with no target it keeps the placeholder.
		if( this.m_ObjectElement == this.GetElement() )
		{
			str = "ボスのモードが ";
			if( string.IsNullOrEmpty( this.m_sValue ) )
			{
				str += "デフォルト";
			}
			else
			{
				str += this.m_sValue;
			}
		}
		else if( this.m_ObjectElement != null )
		{
			str = this.m_ObjectElement.GetName() + "のモードが ";
			
			if( string.IsNullOrEmpty( this.m_sValue ) )
			{
				str += "デフォルト";
			}
			else
			{
				str += this.m_sValue;
			}
		}
		
		// 条件反転
		if( m_Type == appGambitCondition.Type.BOSS_BATTLE_MODE_DIFFER )
		{
			str += " ではない";
		}
		
		return str;
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		base.Initialize(gambit, type, info);
	}
	
	//! コピー
	public override void Copy(appGambitCondition src)
	{
		base.Copy(src);
		
		
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}
	
	//! リセット
	public override void Reset()
	{
		// Reset only clears the cached flag and does not call base.Reset.
		m_Enabled = false;
	}
	//-----------------------------------------------------------
}
