/*
 * Posts to "/user_data/get" with default parameters and decodes eleven arrays of user data,
 * covering characters, achievements, quests, mails, collections, crown data and friends.
 * OnParseResponse runs the base check, parses ResultSuccess into a Response, and appends it to
 * m_Responses. A null result sets UNKNOWN_RESPONSE.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// ユーザデータ一括取得
/// </summary>
public class appNetElm_UserDataGet : appNetworkElement
{
    /// <summary>
    /// コンストラクタ
    /// </summary>
    public appNetElm_UserDataGet() : base(ConnectType.POST)
    {
        m_ApplyNotify = false;
        // No Request class exists for this element; the argument-free SetParamDefault overload is
        // used instead.
        SetParamDefault();
    }



// API -----------------------------------------

    /// <summary>
    /// API名取得
    /// </summary>
    protected override string ApiName { get { return "/user_data/get"; } }

    /// <summary>
    /// 通信結果：レスポンス処理
    /// </summary>
    /// <returns>
    /// false 必要なデータが存在しない
    /// </returns>
    public override bool OnParseResponse()
    {
        if (!base.OnParseResponse())
        {
            return false;
        }

        // A null parse result is reported as UNKNOWN_RESPONSE, and m_Responses is left unchanged.
        Response wkResponse = ResponseParse<Response>(ResultSuccess);

        if (wkResponse == null)
        {
            ResultError = UNKNOWN_RESPONSE;
            return false;
        }

        m_Responses.Add(wkResponse);

        return true;
    }



// 通信パラメータ --------------------------------
    /// <summary>
    /// レスポンス
    /// </summary
    public class Response : appNetworkElement.IResponse
    {
        /// <summary>
        /// Each field below is filled from the JSON key of the same name.
        /// </summary>
        public appNetworkElement.DataChara[]                user_chars;
        public appNetworkElement.DataAchievement[]          user_achievements;      // お気に入りミッション
        public appNetworkElement.DataAchievementProgress[]  mission_progress;       // お気に入りミッション進行状況
        public appNetworkElement.DataQuest[]                user_quest_groups;
        public appNetworkElement.DataMail[]                 user_mails;             // お知らせ情報
        public appNetworkElement.DataCharaCollection[]      user_char_collections;  // キャラ図鑑コレクション
        public appNetworkElement.DataCrownAbility[]         user_crown_abilities;
        public appNetworkElement.DataCrownAchievement[]     user_crown_achievements;    // クラウン表彰状
        public appNetworkElement.DataCrownReward[]          user_crown_rewards;     // WEEKLY/MANT CLOWN報酬
        /// <summary>
        /// Both friend lists use the same DataFriend type and differ only in the key they are read
        /// from.
        /// </summary>
        public appNetworkElement.DataFriend[]               received_friend_request_list;       // 受け取ったフレンドリクエスト
        public appNetworkElement.DataFriend[]               friend_list;                        // フレンド一覧取得(フレンド申請欄にある一覧)
        
        /// <summary>
        /// リセット
        /// </summary>
        public void Reset()
        {
            // All eleven arrays are set back to null.
            user_chars                  = null;
            user_achievements           = null;
            mission_progress            = null;
            user_quest_groups           = null;
            user_mails                  = null;
            user_char_collections       = null;
            user_crown_abilities        = null;
            user_crown_achievements     = null;
            user_crown_rewards          = null;
            received_friend_request_list= null;
            friend_list                 = null;
        }

        /// <summary>
        /// デコード
        /// </summary>
        public void Decode(System.Collections.IDictionary json)
        {
            // Unlike appNetElm_InformationList, a null dictionary throws a sysJsonException here.
            if (json == null)
            {
                throw new sysJsonException(this.GetType() + " Decode() >>  json is None");
            }

            // Each array is parsed separately, so the fields do not depend on one another's keys.
            user_chars                   = appNetworkElement.ParseArrayData<appNetworkElement.DataChara               >(MiniJSONUtil.GetSafeList(json, "user_chars"));
            user_achievements            = appNetworkElement.ParseArrayData<appNetworkElement.DataAchievement         >(MiniJSONUtil.GetSafeList(json, "user_achievements"));
            mission_progress             = appNetworkElement.ParseArrayData<appNetworkElement.DataAchievementProgress >(MiniJSONUtil.GetSafeList(json, "mission_progress"));
            user_quest_groups            = appNetworkElement.ParseArrayData<appNetworkElement.DataQuest               >(MiniJSONUtil.GetSafeList(json, "user_quest_groups"));
            user_mails                   = appNetworkElement.ParseArrayData<appNetworkElement.DataMail                >(MiniJSONUtil.GetSafeList(json, "user_mails"));
            user_char_collections        = appNetworkElement.ParseArrayData<appNetworkElement.DataCharaCollection     >(MiniJSONUtil.GetSafeList(json, "user_char_collections"));
            user_crown_abilities         = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAbility        >(MiniJSONUtil.GetSafeList(json, "user_crown_abilities"));
            user_crown_achievements      = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAchievement    >(MiniJSONUtil.GetSafeList(json, "user_crown_achievements"));
            user_crown_rewards           = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownReward         >(MiniJSONUtil.GetSafeList(json, "user_crown_rewards"));
            received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend              >(MiniJSONUtil.GetSafeList(json, "received_friend_request_list"));
            friend_list                  = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend              >(MiniJSONUtil.GetSafeList(json, "friend_list"));
        }
    }

// -----------------------------------------------
}
