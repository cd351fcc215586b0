/*
 * Loads atlases through the shared appUIAtlasContainer. Each atlas name is "atlas_" plus the atlas
 * name from the character's "thumbnail" UI params. The icon counts as loading while the container
 * as a whole is busy, and as loaded or requested once the container holds texture info for that
 * atlas. SetSprite takes the atlas from that info and shows "<icon>_icn". CheckSameParam compares
 * thumbnail atlas names, so characters that share an atlas can skip reloading. Without a container
 * instance, loads and unloads are skipped and both flags are false.
 */
using UnityEngine;

/// <summary>
/// チャラアイコン.
/// </summary>
/// <remarks>
/// チャラ情報を表示するためのUI.
/// </remarks>
public class appUICharaListIcon : appUICharaIcon
{
	/// <summary>
	/// アトラスファイル名の接頭辞.
	/// </summary>
	private readonly string FILE_PREFIX = "atlas_";
	
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="gobj">ルートオブジェクト.</param>
	public appUICharaListIcon(GameObject gobj) : base(gobj)
	{
	}

	/// <summary>
	/// Reports the container's global busy state rather than this atlas's, so any pending atlas
	/// load keeps this icon in the load state.
	/// </summary>
	public override bool isLoading {
		get {
			if(appUIAtlasContainer.HasInstance()) {
				return appUIAtlasContainer.instance.IsBusy();
			}
			return false;
		}
	}

	public override bool isLoaded {
		get {
			appCharaParam.Data.UiParam uiParam = paramData.GetUiParams("thumbnail");
			if(uiParam != null) {
				string atlasName = FILE_PREFIX + uiParam.GetAtlasName();
				if(appUIAtlasContainer.HasInstance()) {
					return appUIAtlasContainer.instance.GetTexInfo(atlasName) != null;
				}
			}
			return false;
		}
	}

	/// <summary>
	/// Uses the same test as isLoaded, so an atlas that is still loading does not let a same-atlas
	/// character skip LoadAtlas.
	/// </summary>
	protected override bool IsRequestLoad() {
		appCharaParam.Data.UiParam uiParam = paramData.GetUiParams("thumbnail");
		if(uiParam != null) {
			string atlasName = FILE_PREFIX + uiParam.GetAtlasName();
			if(appUIAtlasContainer.HasInstance()) {
				return appUIAtlasContainer.instance.GetTexInfo(atlasName) != null;
			}
		}
		return false;
	}

	/// <summary>
	/// アトラス読み込み.
	/// </summary>
	public override void LoadAtlas()
	{
		if (paramData == null)return;
		appCharaParam.Data.UiParam uiParam = paramData.GetUiParams("thumbnail");
		
		if(uiParam != null) {
			string name = FILE_PREFIX + uiParam.GetAtlasName();
			if(appUIAtlasContainer.HasInstance()) {
				appUIAtlasContainer.instance.AtlasLoad(name, true);
			}
		}
	}

	/// <summary>
	/// アトラス読み込み終了.
	/// </summary>
	public override void UnloadAtlas()
	{
		if (paramData == null)return;
		appCharaParam.Data.UiParam uiParam = paramData.GetUiParams("thumbnail");
		
		if(uiParam != null) {
			// アトラス解放.
			string name = FILE_PREFIX + uiParam.GetAtlasName();
			if(appUIAtlasContainer.HasInstance()) {
				appUIAtlasContainer.instance.Unload(name);
			}
		}
	}

	/// <summary>
	/// スプライト設定.
	/// </summary>
	public override void SetSprite()
	{
		base.SetSprite();

		if (paramData == null)return;
		appCharaParam.Data.UiParam uiParam = paramData.GetUiParams("thumbnail");
		
		if(uiParam != null) {
			appObjectData.AssetBase asset = paramData.GetAsset();
			if(asset != null) {
				string name = FILE_PREFIX + uiParam.GetAtlasName();
				if(appUIAtlasContainer.HasInstance()) {
					appUIAtlasContainer.TexInfo texInfo = appUIAtlasContainer.instance.GetTexInfo(name);
					if(texInfo != null) {
						// Example: thumbnail atlas "x" and icon name "y" look up "atlas_x" and
						// show sprite "y_icn".
						SetSpriteName(texInfo.atlas, asset.GetIconName() + "_icn");
					}
				}
			}
		}
	}

	protected override bool CheckSameParam(appCharaParam.Data target) {
		if(target == null) {
			return false;
		}
		if(paramData == null) {
			return false;
		}
		appCharaParam.Data.UiParam targetParam = target.GetUiParams("thumbnail");
		appCharaParam.Data.UiParam myParam = paramData.GetUiParams("thumbnail");
		// Characters whose data lacks thumbnail params never match, so a requested load is kept.
		if(myParam != null && targetParam != null) {
			return myParam.GetAtlasName() == targetParam.GetAtlasName();
		}
		return false;
	}
}
