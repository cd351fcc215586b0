using UnityEngine;

/// <summary>
/// Movie view pushed by the title flow. It enables input and pops itself in StateMain_Begin, so it
/// takes no visible time.
/// </summary>
public class appTitleMovieView : sysViewBase
{
	/// <summary>
	///	コンストラクタ
	/// </summary>
	/// <param name="id"></param>
	/// <returns></returns>
	public appTitleMovieView(string id)
	: base( id ){
	}

	/// <summary>
	/// 開始処理
	/// </summary>
	/// <param name="state"></param>
	protected override void StateMain_Begin( sysStateMachine state ){
		//input on
		OnInputEnable();
		viewController.Pop();
	}

	/// <summary>
	/// メイン処理
	/// </summary>
	/// <param name="state"></param>
	protected override void StateMain_Main( sysStateMachine state ){
		// Second pop once the main state has run for more than one second.
		if( state.time > 1.0f ){
			viewController.Pop();
		}
	}

	/// <summary>
	/// StateMain の終了処理
	/// </summary>
	/// <param name="state">Parent state. 親のステート</param>
	/// <returns></returns>
	protected override void StateMain_End( sysStateMachine state ){
		// 入力を無効にする
		OnInputDisable();
	}
}
