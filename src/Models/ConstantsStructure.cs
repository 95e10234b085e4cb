/*
 * Carries one flat record of game-wide settings, such as intervals, limits, display names, ID
 * lists and rates. Each setting is a public get/set property with no logic of its own. Get()
 * returns the single record held in the DataConstants store, so callers read values straight from
 * it, as UserBattleDeckStructure.DeckPt does with RAID_DECK_COST_BONUS.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;
using Utility;

namespace Models {
	/// <summary>
	/// Nothing in this class checks or clamps these values. Any limit, interval or rate takes
	/// effect only where other code reads it.
	/// </summary>
	public class ConstantsStructure : BaseStructure {
		public ConstantsStructure() { }
		public int HELP_INTERVAL_SECS { get; set; }
		public int HELP_USERS_UPDATE_INTERVAL_SECS { get; set; }
		public int FRIEND_USERS_UPDATE_INTERVAL_SECS { get; set; }
		public int MAX_HELPER_COUNT { get; set; }
		public int MAX_FRIEND_REQUEST_COUNT { get; set; }
		public int FRIEND_USE_REWARD_GACHA_PT { get; set; }
		public int HELPER_USE_REWARD_GACHA_PT { get; set; }
		public int MAX_FRIEND_REQ_VIEW_COUNT { get; set; }
		public int MAX_GIFT_COUNT { get; set; }
		/// <summary>
		/// An ordered list of ints. Its length is not checked here, so readers must handle whatever
		/// count the data holds.
		/// </summary>
		public List<int> WANT_GIFT_POSITION { get; set; }
		public int RECEIVE_GIFT_INTERVAL_SECS { get; set; }
		public string CURRENT_UNION_CONDITION { get; set; }
		public int MAX_COMMENT_LENGTH { get; set; }
		public int MAX_NICKNAME_LENGTH { get; set; }
		public int MAX_ARENA_PT { get; set; }
		public int QUEST_PT_UPDATE_INTERVAL { get; set; }
		public int ARENA_PT_UPDATE_INTERVAL { get; set; }

		/// <summary>
		/// Each limit or rate here is a plain int. A range or default exists only in the data or in
		/// the code that reads it.
		/// </summary>
		public int MAX_GOLD { get; set; }
		public int MAX_GACHA_PT { get; set; }
		public int DEFAULT_MAX_UCARD_COUNT { get; set; }
		public int MAX_UCARD_COUNT { get; set; }
		public int DEFAULT_MAX_UITEM_COUNT { get; set; }
		public int MAX_UITEM_COUNT { get; set; }
		public int GACHA_COIN_NUM { get; set; }
		public int MAX_FINDABLE_INFO_COUNT { get; set; }
		public string ASSETBUNDLE_URL_BASE { get; set; }

		/// <summary>
		/// The two platform-specific strings are separate properties, so the caller picks the one
		/// that matches the running platform.
		/// </summary>
		public string LOCAL_DATA_ZIP_FILE_IPHONE_URL { get; set; }
		public string LOCAL_DATA_ZIP_FILE_ANDROID_URL { get; set; }
		public int MASTER_DATA_CHECK_INTERVAL_SECS { get; set; }
		/// <summary>
		/// This and the later string lists are used as loaded. No ordering, uniqueness or non-null
		/// rule is applied here.
		/// </summary>
		public List<string> DEFAULT_NAMES { get; set; }

		public int PRESENT_RECEIVE_DAY_LIMIT { get; set; }
		public int MAX_PRESENT_VIEW_COUNT { get; set; }
		/// <summary>
		/// These booleans are plain flags. Nothing here reads them, so they act only through other
		/// code.
		/// </summary>
		public bool IS_ALL_STORY_OPEN { get; set; }
		public bool IS_DEBUG_QUEST_OPEN { get; set; } 
		public int RAID_DECK_COST_BONUS { get; set; }
		public int MAX_SELL_CARD_SELECT_COUNT { get; set; }
		public int USER_MAX_LEVEL { get; set; }
		public int USER_CARD_SKILL_MAX_LEVEL { get; set; }
		public string GACHA_PT_NAME { get; set; }
		public string GOLD_NAME { get; set; }
		public string COIN_NAME { get; set; }
		public string CUBE_NAME { get; set; }
		public string DEFAULT_GACHA_KEY { get; set; }
		public List<string> TUTORIAL_DEFAULT_CARD_IDS { get; set; }
		public List<string> TUTORIAL_FIRST_NODECK_CARD_IDS { get; set; }
		public List<string> NO_SELL_OR_NO_MATERIAL_CARD_IDS { get; set; }
		/// <summary>
		/// Maps one string to another. A missing key makes a plain indexer read throw, while
		/// TryGetValue returns false.
		/// </summary>
		public Dictionary<string, string> CONFIRM_MATERIAL_CARD_IDS { get; set; }
		public int UCARD_SELL_GOLD_RATE { get; set; }
		public int UCARD_UNION_GOLD_RATE_R { get; set; }
		public int UCARD_UNION_GOLD_RATE_SR { get; set; }
		public int UCARD_UNION_GOLD_RATE_UR { get; set; }
		public int UCARD_UNION_GOLD_RATE_LGR { get; set; }
		public int UCARD_UNION_GOLD_TYPE_BONUS { get; set; }
		public int UCARD_UNION_GOLD_MIN_GOLD { get; set; }
		public int UCARD_UNION_GOLD_EXP_BONUS { get; set; }
		public List<string> UCARD_UNION_GOLD_EXP_KEYS { get; set; }
		public string SUMMON_CUBE_PUSH_MESSAGE { get; set; }
		public int QUEST_MAX_GOLD { get; set; }
		public int QUEST_MAX_RETRY { get; set; }
		public List<string> NO_EXPIRE_ABINFO_KEYS { get; set; }
		/// <summary>
		/// The two double settings allow fractional values, unlike the int rates above.
		/// </summary>
		public double EVO_BONUS_ORIGIN { get; set; }
		public double EVO_BONUS_POINT { get; set; }
		public int EXPAND_MAX_DROP_VIEW_NUM { get; set; }
		public int EXPAND_FINISH_USE_JEM_MINUTES { get; set; }
		public int UPWELL_FINISH_USE_JEM_MINUTES { get; set; }
		public int UPWELL_REMAINED_EXPIRE_SECS { get; set; }
		public string EXPAND_GUIDE_MESSAGE_ID { get; set; }
		public bool OFF_NOAH_BUTTON { get; set; }
		public string OPPAI_GUIDE_MESSAGE_ID { get; set; }
		public string DEFAULT_MYPAGE_CHARACTER_ID { get; set; }

		/// <summary>
		/// Unlike the other models, this takes no key and searches no list. It returns the record
		/// currently on DataConstants, so every caller shares the same instance.
		/// </summary>
		public static ConstantsStructure Get() {
			return Singleton<G>.Instance.DataConstants.St.Constants;
		}
	}
}
