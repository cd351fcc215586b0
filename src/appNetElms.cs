/*
 * Defines one request class per server endpoint (crown, version check, friends, home feed,
 * invitations, item exchange, mail and matching), each deriving from appNetworkElement. A caller
 * may build a nested Request, whose ToJson output the constructor hands to SetParamDefault. That
 * call turns it into a GET query or a POST body for the path returned by ApiName. When a reply
 * arrives, each OnParseResponse override first runs the base parser for the shared status envelope
 * and stops if it fails. It then decodes the same reply text into its nested Response and appends
 * it to m_Responses, where callers fetch it with GetResponse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameEnum;

/// <summary>
/// Posts to /crown/receive with no parameters. The reply carries the user, their characters, the
/// items obtained and three crown lists.
/// </summary>
public class appNetElm_CrownReceive : appNetworkElement
{
	/// <summary>
	/// Decoded reply body. Each array field ends up null, not empty, when its JSON list is missing
	/// or has no entries, because ParseArrayData returns null in both cases.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// A struct field that Decode fills in place through DataUser.Parse. If the "user" lookup
		/// yields null, Parse throws sysJsonException and ResponseParse reports the whole reply as
		/// null.
		/// </summary>
		public appNetworkElement.DataUser user;
		public appNetworkElement.DataChara[] user_chars;
		public appNetworkElement.DataItem[] got_items;
		// Crown
		public appNetworkElement.DataCrownReward[] user_crown_rewards;
		public appNetworkElement.DataCrownAchievement[] user_crown_achievements;
		public appNetworkElement.DataCrownAbility[] user_crown_abilities;
		public Response(){}
		/// <summary>
		/// Clears only the array fields. Decode assigns every field again anyway, so the instance
		/// holds the latest reply after each Decode.
		/// </summary>
		public void Reset(){
			this.user_chars = null;
			this.got_items = null;
			this.user_crown_rewards = null;
			this.user_crown_achievements = null;
			this.user_crown_abilities = null;
		}
		/// <summary>
		/// json is the whole deserialized reply object, so these keys sit beside the common result,
		/// time and maintenance fields that ResponseCommon reads from the same object.
		/// </summary>
		public void Decode( IDictionary json ){
			// Throwing sysJsonException rather than returning lets ResponseParse catch it, log it
			// and hand back null, which OnParseResponse turns into UNKNOWN_RESPONSE.
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			// Parsed first. An exception here skips the array lookups below, because the whole
			// Decode is abandoned.
			this.user.Parse( MiniJSONUtil.GetSafeDictionary( json, "user" ) );
			this.user_chars = appNetworkElement.ParseArrayData<appNetworkElement.DataChara>( MiniJSONUtil.GetSafeList( json, "user_chars" ));
			this.got_items = appNetworkElement.ParseArrayData<appNetworkElement.DataItem>( MiniJSONUtil.GetSafeList( json, "got_items" ));

			// The three crown lists are independent of each other, so their order here has no
			// effect on the result.
			this.user_crown_rewards = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownReward>( MiniJSONUtil.GetSafeList( json, "user_crown_rewards" ));
			this.user_crown_achievements = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAchievement>( MiniJSONUtil.GetSafeList( json, "user_crown_achievements" ));
			this.user_crown_abilities = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAbility>( MiniJSONUtil.GetSafeList( json, "user_crown_abilities" ));
		}
	}
	/// <summary>
	/// POST with no caller parameters. SetParamDefault() still builds an empty JSON object body and
	/// loads the headers, so it must run once here, after the base constructor has built the URL.
	/// </summary>
	public appNetElm_CrownReceive() : base(ConnectType.POST){
		SetParamDefault();
	}
	/// <summary>
	/// Read by the base constructor's CreateURL before this constructor body runs. Returning a
	/// constant keeps that early call correct.
	/// </summary>
	protected override string ApiName{
		get{ return "/crown/receive"; }
	}
	/// <summary>
	/// The base call parses the common envelope and adds a ResponseCommon to m_Responses first. Any
	/// non-success result code, or a maintenance-counter override, stops here before the body is
	/// decoded.
	/// </summary>
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}

		// Decodes the same reply text a second time, this time into the endpoint-specific type.
		appNetElm_CrownReceive.Response response = (appNetworkElement.ResponseParse<appNetElm_CrownReceive.Response>(this.ResultSuccess));
		if( response == null ) {
			// Replaces the status text that the base parser already wrote into ResultError.
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		// Stored after the common response. GetResponse matches by type, so either object can
		// still be fetched.
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// Same shape as appNetElm_CrownReceive, but posts to /crown/status and returns only the ability,
/// achievement and reward lists.
/// </summary>
public class appNetElm_CrownStatus : appNetworkElement
{
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataCrownAbility[] user_crown_abilities;
		public appNetworkElement.DataCrownAchievement[] user_crown_achievements;
		public appNetworkElement.DataCrownReward[] user_crown_rewards;
		public Response(){}
		public void Reset(){
			this.user_crown_abilities = null;
			this.user_crown_achievements = null;
			this.user_crown_rewards = null;
		}
		/// <summary>
		/// Decodes only the crown lists; user and item data are not part of this reply.
		/// </summary>
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.user_crown_abilities = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAbility>( MiniJSONUtil.GetSafeList( json, "user_crown_abilities" ));
			this.user_crown_achievements = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownAchievement>( MiniJSONUtil.GetSafeList( json, "user_crown_achievements" ));
			this.user_crown_rewards = appNetworkElement.ParseArrayData<appNetworkElement.DataCrownReward>( MiniJSONUtil.GetSafeList( json, "user_crown_rewards" ));
		}
	}
	public appNetElm_CrownStatus() : base(ConnectType.POST){
		SetParamDefault();
	}
	protected override string ApiName{
		get{ return "/crown/status"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}

		appNetElm_CrownStatus.Response response = (appNetworkElement.ResponseParse<appNetElm_CrownStatus.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// APIテスト用プロトコル
/// </summary>
public class appNetElm_Test : appNetworkElement
{
	/// <summary>
	/// Has no caller-set input. ToJson always sends whatever sysUtilPlugin.GetBundleVersion returns
	/// when called with "1.0.0".
	/// </summary>
	public class Request
	{
		public string api_version;
		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			json.AddField( "api_version", sysUtilPlugin.GetBundleVersion( "1.0.0" ) );
			return json;
		}
	}
	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Cast straight from the integer "status" key. C# enum casts do not validate, so an
		/// integer outside Normal, Update or Submit is kept as an unnamed StatusCode value.
		/// </summary>
		public Response.StatusCode	status;
		/// <summary>
		/// Read as a string; the code here assigns it with no further checks.
		/// </summary>
		public string redirect_host;
		/// <summary>
		/// Cast from an integer in the same unchecked way as status.
		/// </summary>
		public appPlayerPrefs.MigrateState	migration_status;

		public enum StatusCode : int { Normal = 0, Update = 1, Submit = 2 }

		public Response(){}
		/// <summary>
		/// Restores Normal, an empty host and the Valid migration state. These are the values a
		/// fresh caller sees before any Decode.
		/// </summary>
		public void Reset(){
			status = Response.StatusCode.Normal;
			redirect_host = string.Empty;
			migration_status = appPlayerPrefs.MigrateState.Valid;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			// Trace: a reply with "status": 1 gives StatusCode.Update, and "status": 2 gives
			// Submit.
			status = (Response.StatusCode)MiniJSONUtil.GetSafeInt( json, "status" );
			redirect_host = MiniJSONUtil.GetSafeString( json, "redirect_host" );
			migration_status = (appPlayerPrefs.MigrateState)MiniJSONUtil.GetSafeInt( json, "migration_status" );
		}
	}
	/// <summary>
	/// Uses GET, so SetParamDefault appends the api_version pair to the /version URL after the ts
	/// value. Notify chaining is turned off through m_ApplyNotify.
	/// </summary>
	public appNetElm_Test() : base(ConnectType.GET){
		m_ApplyNotify = false;
		// With Pass, a successful reply has its maintenance counter checked through
		// CheckNetworkCount but never written through UpdateNetworkCount.
		SetMaintenanceCountProc( MaintenanceCountProc.Pass );
		// The request object is built here, so callers cannot supply a different version string.
		Request request = new Request();
		SetParamDefault(request.ToJson());
	}
	protected override string ApiName{
		get{ return "/version"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}

		appNetElm_Test.Response response = (appNetworkElement.ResponseParse<appNetElm_Test.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド承認
/// </summary>
public class appNetElm_FriendAccept : appNetworkElement
{
	/// <summary>
	/// friend_id is written as a JSON number under the same key name.
	/// </summary>
	public class Request {
		public long friend_id;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "friend_id",	friend_id ); 
			
			return j;
		}
	}
	
	/// <summary>
	/// Holds both friend lists as returned in the accept reply.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] received_friend_request_list;
		public appNetworkElement.DataFriend[] friend_list;
		
		public Response(){}
		public void Reset(){
			this.received_friend_request_list = null;
			this.friend_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );

			this.received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "received_friend_request_list" ));
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
		}
	}

	/// <summary>
	/// req must be non-null. ToJson runs at once and only its output is kept, so later changes to
	/// req do not change what is sent.
	/// </summary>
	public appNetElm_FriendAccept( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}

	protected override string ApiName{
		get{ return "/friend/accept"; }
	}

	/// <summary>
	/// Decoding below runs only when the common envelope reported success.
	/// </summary>
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendAccept.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendAccept.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド申請
/// </summary>
public class appNetElm_FriendApply : appNetworkElement
{
	/// <summary>
	/// target_user_id is the only field sent.
	/// </summary>
	public class Request {
		public long target_user_id;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "target_user_id",	target_user_id ); 
			
			return j;
		}
	}

	/// <summary>
	/// Like the other POST requests, the parameters are fixed at construction.
	/// </summary>
	public appNetElm_FriendApply( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	protected override string ApiName{
		get{ return "/friend/apply"; }
	}

	/// <summary>
	/// Defines no endpoint-specific Response. Success depends only on the common envelope, so
	/// GetResponse can return only the ResponseCommon for this element.
	/// </summary>
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		return true;
	}
}
/// <summary>
/// フレンドとバディリスト
/// </summary>
public class appNetElm_FriendBuddyList : appNetworkElement
{
	/// <summary>
	/// Holds the friend and buddy lists; both are built with the same DataFriend parser.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] friend_list;
		public appNetworkElement.DataFriend[] buddy_list;

		public Response(){}
		public void Reset(){
			this.friend_list = null;
			this.buddy_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
			this.buddy_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "buddy_list" ));
		}
	}

	/// <summary>
	/// m_IsAdjustTime is already true from the base constructor. Setting it again keeps the
	/// server-time offset updated from this reply even if the base default changes.
	/// </summary>
	public appNetElm_FriendBuddyList() : base(ConnectType.POST){
		m_IsAdjustTime = true;
		// Sets the appNetwork status that applies when the underlying web request itself fails.
		m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;
		SetParamDefault();
	}
	protected override string ApiName{
		get{ return "/friend/buddy_list"; }
	}

	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		// Uses the same two-step parse as the other endpoints: common envelope first, then this
		// body.
		appNetElm_FriendBuddyList.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendBuddyList.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド成立（申請されたフレンドを承認する）
/// </summary>
public class appNetElm_FriendEstablish : appNetworkElement
{
	/// <summary>
	/// friend_id is sent as a JSON number.
	/// </summary>
	public class Request {
		public long friend_id;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "friend_id",	friend_id ); 
			
			return j;
		}
	}
	
	/// <summary>
	/// The friend lists as they stand once the request has been established.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] received_friend_request_list;
		public appNetworkElement.DataFriend[] friend_list;
		
		public Response(){}
		public void Reset(){
			this.received_friend_request_list = null;
			this.friend_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "received_friend_request_list" ));
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
		}
	}
	
	/// <summary>
	/// req must be non-null; only its serialized form is kept.
	/// </summary>
	public appNetElm_FriendEstablish( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}

	protected override string ApiName{
		get{ return "/friend/establish"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendEstablish.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendEstablish.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド検索（コードで検索）
/// </summary>
public class appNetElm_FriendFind : appNetworkElement
{
	/// <summary>
	/// friend_code is a long and is sent as a JSON number.
	/// </summary>
	public class Request {
		public long friend_code;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "friend_code",	friend_code ); 
			
			return j;
		}
	}
	
	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Struct filled in place. DataUserSummary.Parse leaves it untouched for an empty object,
		/// so callers can check isValid to see whether a user was found.
		/// </summary>
		public appNetworkElement.DataUserSummary friend_user;
		
		public Response(){}
		/// <summary>
		/// Nothing to clear. Decode always overwrites friend_user, or leaves it unchanged for an
		/// empty object.
		/// </summary>
		public void Reset(){}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.friend_user.Parse( MiniJSONUtil.GetSafeDictionary( json, "friend_user" ) );
		}
	}
	
	public appNetElm_FriendFind( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/friend/find"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendFind.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendFind.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンドリスト
/// </summary>
public class appNetElm_FriendList : appNetworkElement
{
	/// <summary>
	/// Also built by appNetworkElement.ApplyNotify for notify code FriendList. Its reply then goes
	/// into appPlayerPrefs.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] received_friend_request_list;
		public appNetworkElement.DataFriend[] friend_list;
		
		public Response(){}
		public void Reset(){
			this.received_friend_request_list = null;
			this.friend_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "received_friend_request_list" ));
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
		}
	}
	
	/// <summary>
	/// Same error-status and time-adjust setup as appNetElm_FriendBuddyList.
	/// </summary>
	public appNetElm_FriendList() : base(ConnectType.POST){
		m_IsAdjustTime = true;
		m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;
		SetParamDefault();
	}
	protected override string ApiName{
		get{ return "/friend/list"; }
	}

	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendList.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendList.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド拒否（申請されたフレンドを拒否する）
/// </summary>
public class appNetElm_FriendRefuse : appNetworkElement
{
	/// <summary>
	/// friend_ids must be non-null, because the foreach in ToJson walks it. An empty array sends
	/// "friend_ids": [].
	/// </summary>
	public class Request {
		public long[] friend_ids;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			
			sysJson jsonFriendIDs = new sysJson(sysJson.Type.ARRAY);
			// Each id becomes one array element, in the order given; duplicates are sent as they
			// are.
			foreach( long friend_id in friend_ids ) {
				jsonFriendIDs.Add( friend_id );
			}
			j.AddField( "friend_ids", jsonFriendIDs ); 
			
			return j;
		}
	}

	/// <summary>
	/// Holds the received-request and friend lists from the refuse reply.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] received_friend_request_list;
		public appNetworkElement.DataFriend[] friend_list;
		
		public Response(){}
		public void Reset(){
			this.received_friend_request_list = null;
			this.friend_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "received_friend_request_list" ));
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
		}
	}
	
	/// <summary>
	/// req must be non-null and have friend_ids set before this call.
	/// </summary>
	public appNetElm_FriendRefuse( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/friend/refuse"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendRefuse.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendRefuse.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド解除
/// </summary>
public class appNetElm_FriendUnfriend : appNetworkElement
{
	/// <summary>
	/// friend_id is sent as a JSON number.
	/// </summary>
	public class Request {
		public long friend_id;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "friend_id",	friend_id ); 
			
			return j;
		}
	}
	
	/// <summary>
	/// Holds the received-request and friend lists from the unfriend reply.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataFriend[] received_friend_request_list;
		public appNetworkElement.DataFriend[] friend_list;
		
		public Response(){}
		public void Reset(){
			this.received_friend_request_list = null;
			this.friend_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.received_friend_request_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "received_friend_request_list" ));
			this.friend_list = appNetworkElement.ParseArrayData<appNetworkElement.DataFriend>( MiniJSONUtil.GetSafeList( json, "friend_list" ));
		}
	}
	
	public appNetElm_FriendUnfriend( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/friend/unfriend"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_FriendUnfriend.Response response = (appNetworkElement.ResponseParse<appNetElm_FriendUnfriend.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// ホームでのアクション
/// </summary>
public class appNetElm_HomeFeed : appNetworkElement
{
	/// <summary>
	/// DataCheerFeed.Parse reads no keys. The array therefore only tells how many feed entries
	/// arrived, with each element left at its defaults.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public appNetworkElement.DataCheerFeed[]		cheer_feed_list;
		public Response(){}
		public void Reset(){
			this.cheer_feed_list = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.cheer_feed_list = appNetworkElement.ParseArrayData<appNetworkElement.DataCheerFeed>( MiniJSONUtil.GetSafeList( json, "cheer_feed_list" ));
		}
	}
	/// <summary>
	/// POST with an empty object body.
	/// </summary>
	public appNetElm_HomeFeed() : base(ConnectType.POST){
		SetParamDefault();
	}
	protected override string ApiName{
		get{ return "/home/feed"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		appNetElm_HomeFeed.Response response = (appNetworkElement.ResponseParse<appNetElm_HomeFeed.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// 招待メッセージURL生成
/// </summary>
public class appNetElm_InvitationGenerate : appNetworkElement
{
	/// <summary>
	/// send_type is sent as its integer value, so LINE goes out as 1 and eMail as 2.
	/// </summary>
	public class Request
	{
		public enum SenderType {	LINE = 1, eMail = 2 }
		public appNetElm_InvitationGenerate.Request.SenderType send_type;

		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			json.AddField( "send_type", (int)send_type );
			return json;
		}
	}
	
	/// <summary>
	/// Holds the invitation URL and message text.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public string invitation_url;
		public string invitation_message;
		public Response() {}
		public void Reset(){}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.invitation_url = MiniJSONUtil.GetSafeString( json, "invitation_url" );
			this.invitation_message = MiniJSONUtil.GetSafeString( json, "invitation_message" );
			// Turns every literal backslash-n pair into a space, unlike the news and mail parsers,
			// which turn it into a line break. Trace: "Hi\\nthere" becomes "Hi there".
			if( string.IsNullOrEmpty( invitation_message ) == false ) {
				this.invitation_message = this.invitation_message.Replace("\\n"," ");
			}
		}
	}

	/// <summary>
	/// req must be non-null and have send_type set before this call.
	/// </summary>
	public appNetElm_InvitationGenerate( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}

	protected override string ApiName{
		get{ return "/invitation/generate"; }
	}

	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}

		appNetElm_InvitationGenerate.Response response = (appNetworkElement.ResponseParse<appNetElm_InvitationGenerate.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// フレンド申請承認
/// </summary>
public class appNetElm_InvitationJoin : appNetworkElement
{
	/// <summary>
	/// Only friend_code and a freshly queried jailbreak flag are serialized.
	/// </summary>
	public class Request
	{
		public long friend_code;
		public bool jb;
		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			
			json.AddField("friend_code", friend_code);
			// The value sent is whatever sysUtilPlugin.IsJailBreak() returns at the moment ToJson
			// runs.
			json.AddField("jb", sysUtilPlugin.IsJailBreak() );
			return json;
		}
	}
	
	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Struct filled in place by Parse; an empty "invite_user" object leaves it at defaults.
		/// </summary>
		public DataUserSummary invite_user;
		
		public Response(){}
		public void Reset(){
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.invite_user.Parse( MiniJSONUtil.GetSafeDictionary( json, "invite_user" ) );
		}
	}
	
	public appNetElm_InvitationJoin( Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/invitation/join"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_InvitationJoin.Response response = (appNetworkElement.ResponseParse<appNetElm_InvitationJoin.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// アイテムを交換する
/// </summary>
public class appNetElm_ItemExchange : appNetworkElement
{
	/// <summary>
	/// The int id is widened to long before serialization, matching how the other item ids are
	/// encoded.
	/// </summary>
	public class Request {
		public int	evolution_item_id;
		public Request(){}
		public sysJson ToJson(){
			sysJson j = new sysJson();
			j.AddField( "evolution_item_id", (long)evolution_item_id ); 
			return j;
		}
	}
	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Filled in place from the "user" object; a null lookup makes Parse throw and the reply is
		/// reported as unknown.
		/// </summary>
		public DataUser user;
		
		public Response(){}
		public void Reset(){
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.user.Parse(MiniJSONUtil.GetSafeDictionary( json, "user" ));
		}
	}
	
	public appNetElm_ItemExchange( Request req ) : base(ConnectType.POST){
		SetParamDefault( req.ToJson() );
	}
	protected override string ApiName{
		get{ return "/item/exchange"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		appNetElm_ItemExchange.Response response = (appNetworkElement.ResponseParse<appNetElm_ItemExchange.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		this.m_Responses.Add( response );
		return true;
	}
}
/// <summary>
/// メール一覧
/// </summary>
public class appNetElm_MailList : appNetworkElement
{
	/// <summary>
	/// offset is sent as a JSON number; the parameterless constructor sends 0.
	/// </summary>
	public class Request
	{
		public int offset;
		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			json.AddField( "offset",	offset );
			return json;
		}
	}

	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Null, not empty, when the server returns no mails.
		/// </summary>
		public appNetworkElement.DataMail[] user_mails;
		public Response(){}
		public void Reset(){
			this.user_mails = null;
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.user_mails = appNetworkElement.ParseArrayData<appNetworkElement.DataMail>( MiniJSONUtil.GetSafeList( json, "user_mails" ));
		}
	}
	
	/// <summary>
	/// Caller-chosen offset. Use the parameterless overload for the first page.
	/// </summary>
	public appNetElm_MailList( appNetElm_MailList.Request req ) : base(ConnectType.POST){
		SetParamDefault(req.ToJson());
	}
	/// <summary>
	/// Also used by ApplyNotify for notify code MailList.
	/// </summary>
	public appNetElm_MailList() : base(ConnectType.POST){
		appNetElm_MailList.Request request = new appNetElm_MailList.Request();
		request.offset = 0;
		SetParamDefault(request.ToJson());
	}

	protected override string ApiName{
		get{ return "/mail/list"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}

		appNetElm_MailList.Response response = (appNetworkElement.ResponseParse<appNetElm_MailList.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}

		this.m_Responses.Add(response);
		return true;
	}
}

/// <summary>
/// メールのステータスを更新する
/// </summary>
public class appNetElm_MailSet_Statuses : appNetworkElement
{
	/// <summary>
	/// user_mail_ids must be non-null because ToJson iterates it. status goes out as its integer
	/// value, e.g. DELETED as 2.
	/// </summary>
	public class Request
	{
		public long[] user_mail_ids;
		public DataMail.Status status;
		
		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			sysJson jsonMailIDs = new sysJson(sysJson.Type.ARRAY);
			foreach( long user_mail_id in user_mail_ids ) {
				jsonMailIDs.Add( user_mail_id );
			}
			json.AddField( "user_mail_ids", jsonMailIDs );
			json.AddField( "status", (int)status );
			return json;
		}
	}
	
	/// <summary>
	/// Returns both the updated user and the mail list.
	/// </summary>
	public class Response : appNetworkElement.IResponse {
		public DataUser user;
		public appNetworkElement.DataMail[] user_mails;
		
		public Response(){}
		public void Reset(){
		}
		/// <summary>
		/// The user object is required: a null lookup makes DataUser.Parse throw, and the reply is
		/// then reported as unknown.
		/// </summary>
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.user.Parse(MiniJSONUtil.GetSafeDictionary( json, "user" ));
			this.user_mails = appNetworkElement.ParseArrayData<appNetworkElement.DataMail>( MiniJSONUtil.GetSafeList( json, "user_mails" ));
		}
	}
	
	/// <summary>
	/// The request JSON is built once here from req.
	/// </summary>
	public appNetElm_MailSet_Statuses( appNetElm_MailSet_Statuses.Request req ) : base(ConnectType.POST){
		m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;	//!< 通信エラーでも続行
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/mail/set_statuses"; }
	}
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_MailSet_Statuses.Response response = (appNetworkElement.ResponseParse<appNetElm_MailSet_Statuses.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// ホスト情報削除API
/// </summary>
public class appNetElm_MatchingClose : appNetworkElement
{
	/// <summary>
	/// m_IsIgnoreError false sends the reply through the full OnParseResponse path, with
	/// maintenance flags, result handling and notify chaining.
	/// </summary>
	public appNetElm_MatchingClose() : base(ConnectType.POST){
		m_IsIgnoreError = false;
		
		SetParamDefault();
	}
	
	protected override string ApiName{
		get{ return "/matching/close"; }
	}

	/// <summary>
	/// Defines no body type, so only the common envelope is stored.
	/// </summary>
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		return true;
	}
}
/// <summary>
/// Fetches one host entry. DataHost.Parse substitutes its built-in fallbacks for any missing
/// hostname or port keys.
/// </summary>
public class appNetElm_MatchingHosts : appNetworkElement
{
	public class Response : appNetworkElement.IResponse {
		public DataHost host;
		
		public Response() {}
		public void Reset(){}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );
			
			this.host.Parse( MiniJSONUtil.GetSafeDictionary( json, "host" ));
		}
	}
	
	/// <summary>
	/// Parameterless POST with the same error-status setting as appNetElm_MatchingLists.
	/// </summary>
	public appNetElm_MatchingHosts() : base(ConnectType.POST){
		m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;	//!< 通信エラーでも続行
		SetParamDefault();
	}
	
	protected override string ApiName{
		get{ return "/matching/hosts"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_MatchingHosts.Response response = (appNetworkElement.ResponseParse<appNetElm_MatchingHosts.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
/// <summary>
/// Sends a location and passcode and gets back near and far host lists, each tagged by isFar.
/// </summary>
public class appNetElm_MatchingLists : appNetworkElement
{
	public class Request
	{
		/// <summary>
		/// Both coordinates are floats and are serialized as JSON numbers.
		/// </summary>
		public float latitude;
		public float longitude;
		/// <summary>
		/// Written even when null; how sysJson encodes a null string is decided by sysJson.
		/// </summary>
		public string passcode;
		
		public Request(){}
		public sysJson ToJson(){
			sysJson json = new sysJson();
			json.AddField( "latitude", latitude );
			json.AddField( "longitude", longitude );
			json.AddField( "passcode", passcode );
			return json;
		}
	}

	public class Response : appNetworkElement.IResponse {
		/// <summary>
		/// Near and far hosts arrive in two separate keys and share one element type.
		/// </summary>
		public appNetworkElement.DataMachingObject[] matching_hosts;
		public appNetworkElement.DataMachingObject[] far_matching_hosts;
		
		public Response(){}
		public void Reset(){
		}
		public void Decode( IDictionary json ){
			if( json == null ) throw new sysJsonException( GetType().ToString() + " Decode() >>  json is None" );

			// Each element's Parse resets isFar to false. The loops below therefore set the flag
			// after parsing and must stay after each ParseArrayData call.
			this.matching_hosts = appNetworkElement.ParseArrayData<appNetworkElement.DataMachingObject>( MiniJSONUtil.GetSafeList( json, "matching_hosts" ));
			// ParseArrayData returns null for a missing or empty list, hence the null check before
			// indexing.
			if( matching_hosts != null && matching_hosts.Length > 0 ) {
				for( int i=0,max=matching_hosts.Length; i<max; i++ ) {
					matching_hosts[i].isFar = false;
				}
			}
			// Trace: two far hosts come back from ParseArrayData with isFar false, and the loop
			// below sets both to true.
			this.far_matching_hosts = appNetworkElement.ParseArrayData<appNetworkElement.DataMachingObject>( MiniJSONUtil.GetSafeList( json, "far_matching_hosts" ));
			if( far_matching_hosts != null && far_matching_hosts.Length > 0 ) {
				for( int i=0,max=far_matching_hosts.Length; i<max; i++ ) {
					far_matching_hosts[i].isFar = true;
				}
			}
		}
	}
	
	/// <summary>
	/// Like most elements, this one keeps the server-time offset adjusted from its reply.
	/// </summary>
	public appNetElm_MatchingLists( appNetElm_MatchingLists.Request req ) : base(ConnectType.POST){
		m_DefaultWWWErrorStatus = appNetwork.ResultStatus.DefaultWWWErrorOk;	//!< 通信エラーでも続行
		m_IsAdjustTime = true;
		SetParamDefault(req.ToJson());
	}
	
	protected override string ApiName{
		get{ return "/matching/list"; }
	}
	
	public override bool OnParseResponse (){
		if (!(base.OnParseResponse ())) {
			return false;
		}
		
		appNetElm_MatchingLists.Response response = (appNetworkElement.ResponseParse<appNetElm_MatchingLists.Response>(this.ResultSuccess));
		if( response == null ) {
			this.ResultError = appNetworkElement.UNKNOWN_RESPONSE;
			return false;
		}
		
		this.m_Responses.Add(response);
		return true;
	}
}
