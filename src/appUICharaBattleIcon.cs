/*
 * Loads a character prefab through the asset loader and takes its icon atlas from that prefab. The
 * request held in m_LoadRequest drives all of its state: with no request the icon is neither
 * loading nor loaded. When the request is still busy the icon is loading, and once it finishes the
 * icon is loaded. SetSprite looks up "<icon>_icn.prefab" in the request, takes that prefab's
 * UIAtlas and shows the "<icon>_icn_128" sprite.
 */
using UnityEngine;

/// <summary>
/// バトルチャラアイコン.
/// </summary>
/// <remarks>
/// アセットローダーでのアトラス読み込みを処理.
/// </remarks>
public class appUICharaBattleIcon : appUICharaIcon
{
	protected sysAssetLoader.RequestInfo	m_LoadRequest;

	/// <summary>
	/// With no request this reports false, so StartAtlasLoad goes straight to setup when LoadAtlas
	/// found no asset.
	/// </summary>
	public override bool isLoading
	{
		get
		{
			return (m_LoadRequest != null) ? m_LoadRequest.isBusy : false;
		}
	}

	public override bool isLoaded
	{
		get
		{
			return (m_LoadRequest != null) ? !m_LoadRequest.isBusy : false;
		}
	}

	protected override bool IsRequestLoad() {
		return m_LoadRequest != null;
	}
	
	/// <summary>
	/// コンストラクタ.
	/// </summary>
	/// <param name="gobj">ルートオブジェクト.</param>
	public appUICharaBattleIcon(GameObject gobj) : base(gobj)
	{
	}

	/// <summary>
	/// アトラス読み込み.
	/// </summary>
	public override void LoadAtlas()
	{
		appObjectData.AssetBase asset = paramData.GetAsset();
		if(asset != null) {
			m_LoadRequest = appAsset.loader.Load(true, "prefabs/chara/" + asset.GetFileName(), null);
		}
	}

	/// <summary>
	/// アトラス読み込み終了.
	/// </summary>
	public override void UnloadAtlas()
	{
		if (m_LoadRequest != null)
		{
			m_LoadRequest.Unload();
			m_LoadRequest = null;
		}
	}

	/// <summary>
	/// スプライト設定.
	/// </summary>
	public override void SetSprite()
	{
		base.SetSprite();

		string spriteName = string.Empty;

		appObjectData.AssetBase asset = paramData.GetAsset();
		if(asset != null) {
			// Example: icon name "a" gives prefab key "a_icn.prefab" and sprite name "a_icn_128".
			spriteName = asset.GetIconName() + "_icn";
		}

		GameObject prefab = null;
		if(m_LoadRequest != null) {
			prefab = m_LoadRequest.LoadObject<GameObject>(spriteName + ".prefab");
		}

		if(prefab != null) {
			UIAtlas atlas = prefab.GetComponent<UIAtlas>();
			SetSpriteName(atlas, spriteName + "_128");
		}
	}

	protected override bool CheckSameParam(appCharaParam.Data target) {
		if(target == null) {
			return false;
		}
		if(paramData == null) {
			return false;
		}
		appObjectData.AssetBase targetAsset = target.GetAsset();
		appObjectData.AssetBase myAsset = paramData.GetAsset();
		// Two characters match only when both have assets with equal file names; a missing asset
		// on either side makes SetCharaParamId keep a requested load.
		if(myAsset != null && targetAsset != null) {
			return myAsset.GetFileName() == targetAsset.GetFileName();
		}
		return false;
	}
}
