//! 弾が指定数残っているときTrueを返す
public class appGambitCondition_GimmickLauncherLeftBullet : appGambitCondition_ObjectInt
{
	//-----------------------------------------------------------
	//! 有効性
	public override bool enabled
	{
		get
		{
			// The target must be a gimmick element configured as a launcher. Any other target
			// gives false.
			if(m_ObjectElement != null &&
				m_ObjectElement.isGimmick == true )
			{
				appGimmickElement gimElem = m_ObjectElement as appGimmickElement;
				if(gimElem != null && gimElem.isLauncher == true)
				{
					// This needs an exact match. For example, N=2 is true only while exactly 2
					// bullets remain, and false at 3 or 1.
					return gimElem.GetLeftBullet() == m_iValue;
				}
			}

			return false;	
		}
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! エディター用出力文字列取得
	public override string ToString()
	{
		// This uses the same target-based wording pattern as the generator conditions.
		if( this.m_ObjectElement == this.GetElement() )
		{
			return "自身の残弾が " + m_iValue;
		}
		else if( this.m_ObjectElement != null )
		{
			return this.m_ObjectElement.GetName() + "の残弾が " + m_iValue;
		}
		
		return "Xの残弾がN";
	}
	//-----------------------------------------------------------
	
	//-----------------------------------------------------------
	//! 初期化
	public override void Initialize(appGambit gambit, Type type, TableInfo info)
	{
		// This only forwards to base setup.
		base.Initialize(gambit, type, info);
	}
	
	//! 解放
	override public void Release()
	{
		base.Release();	
	}
	//-----------------------------------------------------------	
}
