/*
 * Fills one event-message list item from a DataEventMessage: the category label from the UI
 * message table, the icon matching the category, the date, the body text parsed into a grid, and
 * the important sprite and new marker. The *Name properties hold the child object names SetParam
 * searches for. Any child that is not found is skipped.
 */
using UnityEngine;

[AddComponentMenu("Scripts/Ui/appEventMessageController")]
public class appEventMessageController : MonoBehaviour
{
	/// カテゴリテキストオブジェクト名
	public string categoryLabelName{protected get;set;}
	/// 日付テキストオブジェクト名
	public string dayLabelName{protected get;set;}
	/// まとめ文章テキストオブジェクト名
	public string summaryLabelName{protected get;set;}
	/// 文章テキストオブジェクト名
	public string messageLabelName{protected get;set;}
	/// 重要スプライト名
	public string importantSpriteName{protected get;set;}
	/// NEWスプライトオブジェクト名
	public string newObjectName{protected get;set;}
	
	/// メッセージパラメータ
	private appNetworkElement.DataEventMessage m_MsgParam;
	/// メッセージパラメータ
	public appNetworkElement.DataEventMessage msgParam{get{return m_MsgParam;}}

	public void SetParam(appNetworkElement.DataEventMessage param, bool isSummary)
	{
		// Same as the three-argument overload with isScroll false.
		SetParam(param, isSummary, false);
	}

	public void SetParam(appNetworkElement.DataEventMessage param, bool isSummary, bool isScroll)
	{
		m_MsgParam = param;
		
		// カテゴリテキスト
		UILabel label = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, categoryLabelName, true);
		if(label != null)
		{
			appMessageParam.Message msg = appMessageParam.GetMessage(appMessageParam.Category.UI, "Information" ,"Category", param.type_id.ToString());
			if(msg != null)
				label.text = msg.GetString();
		}
		
		// アイコンオブジェクト
		for(int i = 0; i < 8; ++i)
		{
			GameObject obj = GameObjectUtil.FindChildAll(gameObject,((appNetworkElement.DataEventMessage.Category)i).ToString(), true);
			if(obj != null)
			{
				obj.SetActive((i == (int)param.type_id) ? true : false);
			}
		}
		
		// 日付テキスト
		label = GameObjectUtil.FindChildComponentAll<UILabel>(gameObject, dayLabelName, true);
		if(label != null)
		{
			label.text = param.released_text;
		}
		
		// 文章テキスト
		UIGridArrange grid = GameObjectUtil.FindChildComponentAll<UIGridArrange>(gameObject, "grid", true);
		if(grid != null)
		{
			// isSummary chooses the summary text over the full message. Both are laid out into the
			// "grid" child.
			if(isSummary)
			{
				appUiEventMessageParse.ParseExt(param.summary, grid, isScroll);
			}
			else
			{
				appUiEventMessageParse.ParseExt(param.message, grid, isScroll);
			}
		}
		
		// 重要スプライト
		UISprite spr = GameObjectUtil.FindChildComponentAll<UISprite>(gameObject, importantSpriteName, true);
		if(spr != null )
		{
			// The important and new markers follow the message's flags, so a reused item is reset
			// each time.
			spr.gameObject.SetActive(param.important);
		}
		
		// 未読オブジェクト
		GameObject newObj = GameObjectUtil.FindChildAll(gameObject, newObjectName, true);
		if(newObj != null)
		{
			newObj.SetActive(param.recent);
		}
	}
}
