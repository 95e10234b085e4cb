/// <summary>
/// Urls.
/// </summary>
public class Urls {
	/// <summary>
	/// The PROD iphone.
	/// </summary>
	public const string PRODUCTION_APP_SERVER_BASE = "https://production-server.example/";
	/// <summary>
	/// The staging iphone.
	/// </summary>
	public const string STAGING_APP_SERVER_BASE = "https://staging-server.example/";
	/// <summary>
	/// Sandbox base, returned when FORCE_SB is the highest-priority flag set or, with no flag set,
	/// in a debug build. Like the other bases it ends with a slash, so the endpoint paths below
	/// have no leading slash.
	/// </summary>
	public const string SB_APP_SERVER_BASE = "https://sandbox-server.example/";
	/// <summary>
	/// Local base over plain HTTP. It is chosen only when FORCE_LOCAL is set and neither
	/// FORCE_STAGING nor FORCE_SB is.
	/// </summary>
	public const string LOCAL_APP_SERVER_BASE = "http://localhost:34000/";
	/// <summary>
	/// The FORCE flags are mutable statics read on every APP_SERVER_BASE call, so setting one at
	/// runtime redirects every later endpoint lookup.
	/// </summary>
	public static bool FORCE_SB = false;
	public static bool FORCE_LOCAL = false;
	public static bool FORCE_STAGING = false;
	
	public static bool IS_STATIC_JSON_DOWNLOAD = true;
	public static string URL_BASE = string.Empty;
	/// <summary>
	/// The download URL fields start as empty strings and are public mutable statics.
	/// APP_SERVER_BASE never reads them, so setting one does not change any endpoint property
	/// below.
	/// </summary>
	public static string DATA_DOWNLOAD_URL = string.Empty;
	public static string CONSTANTS_DATA_DOWNLOAD_URL = string.Empty;
	public static string FIRST_DATA_DOWNLOAD_URL = string.Empty;
	public static string SECOND_DATA_DOWNLOAD_URL = string.Empty;
	public static string THIRD_DATA_DOWNLOAD_URL = string.Empty;
	public static string STATIC_DATA_DOWNLOAD_URL = string.Empty;
	public static string STATIC_CONSTANTS_DATA_DOWNLOAD_URL = string.Empty;
	public static string STATIC_FIRST_DATA_DOWNLOAD_URL = string.Empty;
	public static string STATIC_SECOND_DATA_DOWNLOAD_URL = string.Empty;
	public static string STATIC_THIRD_DATA_DOWNLOAD_URL = string.Empty;
	
	/// <summary>
	/// The app server base.
	/// </summary>
	public static string APP_SERVER_BASE()
	{
		// IsNullOrEmpty lets a null URL_BASE fall through to the flag checks just like an empty
		// one. This early return is the only path that writes no log line.
		if (!string.IsNullOrEmpty(URL_BASE)) {
			return URL_BASE;
		}
		
		// The flags are tested in a fixed order, staging then sandbox then local. For example,
		// FORCE_SB and FORCE_LOCAL both true returns the sandbox base because its test comes
		// first.
		if (FORCE_STAGING) {
			Logger.Log ("[Debug FORCE_STAGING]");
			return STAGING_APP_SERVER_BASE;
		}
		if (FORCE_SB) {
			Logger.Log("[Debug FORCE_SB]");
			return SB_APP_SERVER_BASE;
		}
		if (FORCE_LOCAL) {
			Logger.Log("[Debug FORCE_LOCAL]");
			return LOCAL_APP_SERVER_BASE;
		}
		// Reached only with no override and no flag set. Unity's isDebugBuild is true in the
		// editor and in development builds, so those use the sandbox while release builds fall
		// through to production.
		if (UnityEngine.Debug.isDebugBuild) {
			Logger.Log("[Debug iPhone Mode]");
			return SB_APP_SERVER_BASE;
		}
		
		// Every call that gets past the URL_BASE check logs one mode line, so each read of an
		// endpoint property adds one log entry.
		Logger.Log("[Production iPhone Mode]");
		return PRODUCTION_APP_SERVER_BASE;
	}
	
	/// <summary>
	/// Joins by plain concatenation with no separator handling. The base's trailing slash plus a
	/// path without a leading slash yields exactly one slash, e.g. the sandbox base followed by
	/// "quest/start".
	/// </summary>
	public static string APP_SERVER_BASE(string path){
		return APP_SERVER_BASE () + path;
	}
	
	/// <summary>
	/// Each endpoint property rebuilds its URL on every get instead of caching it. A change to
	/// URL_BASE or a FORCE flag is seen by the next read, but a caller that stored an earlier
	/// string keeps the old host.
	/// </summary>
	public static string GET_ALL_DATA {
		get{ return APP_SERVER_BASE ("get_all_data"); }
	}
	
	public static string GET_URL {
		get{ return APP_SERVER_BASE ("get_url"); }
	}
	
	/// <summary>
	/// Ends with a slash, unlike the other endpoints, so a caller can append a sub-path directly.
	/// </summary>
	public static string BASE_REDIRECTOR {
		get{ return APP_SERVER_BASE ("redirector/"); }
	}
	
	
	public static string PUT_PAYMENT {
		get{ return APP_SERVER_BASE ("payment/put"); }
	}
	
	public static string GET_USER {
		get{ return APP_SERVER_BASE ("user/get"); }
	}
	
	public static string UPDATE_BATTLE_PT {
		get{ return APP_SERVER_BASE ("user/update_battle_pt"); }
	}
	
	public static string GET_GACHA {
		get{ return APP_SERVER_BASE ("gacha/get"); }
	}
	
	public static string PUT_GACHA {
		get{ return APP_SERVER_BASE ("gacha/put"); }
	}
	
	public static string GET_ARENA {
		get{ return APP_SERVER_BASE ("arena/get"); }
	}
	
	public static string PUT_ARENA {
		get{ return APP_SERVER_BASE ("arena/put"); }
	}
	
	/// <summary>
	/// Paths are appended exactly as written, with no encoding or case change, so each string has
	/// to match its server route character for character.
	/// </summary>
	public static string SEARCH_OPPONENT {
		get{ return APP_SERVER_BASE ("arena/find_oppoment"); }
	}
		
	public static string ARENA_RANKING {
		get{ return APP_SERVER_BASE ("arena/arena_ranking"); }
	}
	public static string ARENA_FRIEND_RANKING {
		get{ return APP_SERVER_BASE ("arena/arena_friend_ranking"); }
	}
	
	public static string ARENA_BATTLE_RESULT {
		get{ return APP_SERVER_BASE ("arena/update_arena_battle_data"); }
	}
	
	public static string GET_CARD {
		get{ return APP_SERVER_BASE ("card/get"); }
	}
	public static string PUT_CARD {
		get{ return APP_SERVER_BASE ("card/put"); }
	}
	
	
	public static string SELL_UCARD {
		get{ return APP_SERVER_BASE ("card/sell"); }
	}
	
	public static string UPDATE_DECK {
		get{ return APP_SERVER_BASE ("card/update_deck"); }
	}
	public static string TOGGLE_UCARD_LOCK {
		get{ return APP_SERVER_BASE ("card/toggle_ucard_lock"); }
	}
	
	/// <summary>
	/// The push register and unregister routes live under the same "redirector/" prefix that
	/// BASE_REDIRECTOR returns.
	/// </summary>
	public static string PUT_REGISTER_PUSH {
		get{ return APP_SERVER_BASE ("redirector/push/register/put"); }
	}
	public static string PUT_UNREGISTER_PUSH {
		get{ return APP_SERVER_BASE ("redirector/push/unregister/put"); }
	}
	
	public static string TOGGLE_FAVORITE {
		get{ return APP_SERVER_BASE ("friend/toggle_favorite"); }
	}
	public static string SEARCH_USER {
		get{ return APP_SERVER_BASE ("friend/search_by_id"); }
	}
	public static string FRIEND_REQUEST {
		get{ return APP_SERVER_BASE ("friend/friend_request"); }
	}
	public static string ADD_FRIEND {
		get{ return APP_SERVER_BASE ("friend/add_friend"); }
	}
	
	public static string ADD_FRIEND_LIST {
		get{ return APP_SERVER_BASE ("friend/add_friend_list"); }
	}
	
	public static string REMOVE_FRIEND {
		get{ return APP_SERVER_BASE ("friend/remove_friend"); }
	}
	
	public static string REMOVE_FRIEND_REQUEST {
		get{ return APP_SERVER_BASE ("friend/remove_friend_request"); }
	}
	public static string REMOVE_FRIEND_REQUEST_LIST {
		get{ return APP_SERVER_BASE ("friend/remove_friend_request_list"); }
	}
	
	public static string UPDATE_GIFT {
		get{ return APP_SERVER_BASE ("gift/put"); }
	}
	
	public static string UNION_DO {
		get{ return APP_SERVER_BASE ("union/do"); }
	}
	
	public static string EVOLUTION_DO {
		get{ return APP_SERVER_BASE ("evolution/do"); }
	}
	
	public static string GET_AND_UPDATE_PRESENT {
		get{ return APP_SERVER_BASE ("present/put"); }
	}
	
	public static string UPDATE_USER_INFO {
		get{ return APP_SERVER_BASE ("user/put"); }
	}
	
	
	public static string UPDATE_SELL_ITEM {
		get{ return APP_SERVER_BASE ("item/sell"); }
	}
	public static string UPDATE_DECK_ITEM {
		get{ return APP_SERVER_BASE ("item/update_deck"); }
	}
	public static string UPDATE_COMPOUND_ITEM {
		get{ return APP_SERVER_BASE ("item/compound"); }
	}

	public static string UPDATE_TUTORIAL {
		get{ return APP_SERVER_BASE ("tutorial/put"); }
	}
	public static string UPDATE_TUTORIAL_CARD {
		get{ return APP_SERVER_BASE ("tutorial/choice_select_charactor"); }
	}
	
	
	
	public static string UPDATE_SUBTUTORIAL {
		get{ return APP_SERVER_BASE ("subtutorial/put"); }
	}
	public static string BUY_SHOP {
		get{ return APP_SERVER_BASE ("shop/buy"); }
	}
	/// <summary>
	/// Both account-transfer routes share the "move_user/" prefix and resolve through the same base
	/// selection as every other endpoint.
	/// </summary>
	public static string ID_TAKE_OVER_REQUEST {
		get{ return APP_SERVER_BASE ("move_user/id_take_over_request"); }
	}
	public static string ID_TAKE_OVER {
		get{ return APP_SERVER_BASE ("move_user/id_take_over"); }
	}
	
	public static string QUEST_START {
		get{ return APP_SERVER_BASE ("quest/start"); }
	}
	
	public static string QUEST_END {
		get{ return APP_SERVER_BASE ("quest/end"); }
	}
	
	public static string QUEST_CURE {
		get{ return APP_SERVER_BASE ("quest/cure"); }
	}
	
	public static string QUEST_GET_SPOT_REWARD {
		get{ return APP_SERVER_BASE ("quest/get_spot_reward"); }
	}
	
	public static string GET_SERIAL_NUMBER_REWARD {
		get{ return APP_SERVER_BASE ("serial_number/receive_reward"); }
	}
	
	public static string GET_USER_LOG {
		get{ return APP_SERVER_BASE ("user_log/get"); }
	}
	
	public static string HTML_NEWS_TOP {
		get{ return APP_SERVER_BASE ("html/news_top"); }
	}
	
	public static string HTML_NEWS_DETAIL {
		get{ return APP_SERVER_BASE ("html/news_detail"); }
	}
	
	public static string HTML_PAGES {
		get{ return APP_SERVER_BASE ("html/pages"); }
	}

	public static string HTML_COIN_RESTRICTION {
		get{ return APP_SERVER_BASE("html/coin_restriction"); }
	}

	public static string CRUSH_REPORT {
		get { return APP_SERVER_BASE("crush_report/put"); }
	}

	public static string CUBE_TRADE {
		get { return APP_SERVER_BASE("trade/put"); }
	}

	public static string WEBVIEW_REQUEST {
		get { return APP_SERVER_BASE("webview/put"); }
	}

	public static string UPDATE_REDIRECT_POPUP {
		get { return APP_SERVER_BASE("redirect_popup/put"); }
	}
	
	public static string GET_STORY_SCRIPT {
		get { return APP_SERVER_BASE("story/get"); }
	}

	/// <summary>
	/// Raid boss routes share "raid_boss/" and consist of a start/end pair plus reward, BP cure,
	/// rescue request, life check and reward notification routes.
	/// </summary>
	public static string RAID_BB_START {
		get { return APP_SERVER_BASE("raid_boss/start"); }
	}

	public static string RAID_BB_END{
		get { return APP_SERVER_BASE("raid_boss/end"); }
	}

	public static string RAID_BB_GET_REWARD{
		get { return APP_SERVER_BASE("raid_boss/get_reward"); }
	}

	public static string RAID_BB_CURE_BP{
		get { return APP_SERVER_BASE("raid_boss/cure_bp"); }
	}
	public static string RAID_BB_SEND_RESCUE_REQUEST{
		get { return APP_SERVER_BASE("raid_boss/send_rescue_request"); }
	}

	public static string RAID_BB_LIFE_CHECK{
		get { return APP_SERVER_BASE("raid_boss/life_check"); }
	}

	public static string RAID_BB_REWARD_NOTIFICATION{
		get { return APP_SERVER_BASE("raid_boss/reward_notification"); }
	}


	public static string GET_TEST_DATA {
		get { return APP_SERVER_BASE("app_test/get"); }
	}

	/// <summary>
	/// PvP routes follow the same layout as the raid boss group: start, end, opponent search,
	/// reward and BP cure under "pvp/".
	/// </summary>
	public static string PVP_START {
		get { return APP_SERVER_BASE("pvp/start"); }
	}

	public static string PVP_END{
		get { return APP_SERVER_BASE("pvp/end"); }
	}
	
	public static string PVP_FIND_OPPONENT {
		get { return APP_SERVER_BASE("pvp/find_opponent"); }
	}
	
	public static string PVP_GET_REWARD{
		get { return APP_SERVER_BASE("pvp/get_reward"); }
	}

	public static string PVP_CURE_BP{
		get { return APP_SERVER_BASE("pvp/cure_bp"); }
	}


	public static string PUT_ROULETTE_BONUS {
		get { return APP_SERVER_BASE("roulette_bonus/put"); }
	}

	public static string EXPEDITION_START {
		get { return APP_SERVER_BASE("expedition/start"); }
	}
	
	public static string EXPEDITION_END {
		get { return APP_SERVER_BASE("expedition/end"); }
	}
	
	public static string EXPEDITION_CANCEL {
		get { return APP_SERVER_BASE("expedition/cancel"); }
	}

	public static string GEM_TRADE {
		get { return APP_SERVER_BASE("gem/trade"); }
	}
	
	/// <summary>
	/// The expand routes nest one segment deeper, grouped by a second segment such as
	/// "unity_expand_index" or "unity_expand_facility". The whole multi-segment path is still
	/// appended to the single chosen base.
	/// </summary>
	public static string EXPAND_START{
		get { return APP_SERVER_BASE("expand/unity_expand_index/start"); }
	}
	
	public static string EXPAND_CANCEL {
		get { return APP_SERVER_BASE("expand/unity_expand_index/cancel"); }
	}
	
	public static string EXPAND_FINISH {
		get { return APP_SERVER_BASE("expand/unity_expand_index/finish"); }
	}
	
	public static string EXPAND_CHANGE_OWNER{
		get { return APP_SERVER_BASE("expand/unity_expand_index/change_owner"); }
	}
	
	public static string EXPAND_REMOVE_OWNER{
		get { return APP_SERVER_BASE("expand/unity_expand_index/remove_owner"); }
	}

	public static string EXPAND_LEVEL_UP{
		get { return APP_SERVER_BASE("expand/unity_expand_index/level_up"); }
	}
	
	public static string EXPAND_MISSION_RECEIVE {
		get { return APP_SERVER_BASE("expand/unity_expand_mission/mission_receive"); }
	}
	
	public static string EXPAND_UPWELL_FINISH {
		get { return APP_SERVER_BASE("expand/unity_expand_upwell/upwell_finish"); }
	}
	
	public static string EXPAND_CHANGE_FACILITY {
		get { return APP_SERVER_BASE("expand/unity_expand_facility/change_facility"); }
	}
	
	/// <summary>
	/// This route ends in "get" under its own "unity_expand_cached_user_data" group, separate from
	/// the index, mission, upwell and facility groups above.
	/// </summary>
	public static string EXPAND_CACHED_USER_DATA_GET {
		get { return APP_SERVER_BASE("expand/unity_expand_cached_user_data/get"); }
	}


	public static string MODIFY_EQUIPMENT {
		get { return APP_SERVER_BASE("equipment/modify"); }
	}
	
	public static string UPDATE_AGREEMENT {
		get { return APP_SERVER_BASE("agreement/update"); }
	}
	
	
	/// <summary>
	/// The last properties resolve through the same override, flag, debug and production chain, so
	/// a base set before the first request applies to all of them equally.
	/// </summary>
	public static string PRODUCTION_PRODUCE {
		get { return APP_SERVER_BASE("production/produce"); }
	}
	public static string MODIFY_PLAYER_TITLE {
		get { return APP_SERVER_BASE("player_title/modify"); }
	}
}
