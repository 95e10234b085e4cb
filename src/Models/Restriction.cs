/*
 * Restriction rules that gate content on a user's state. Each RestrictionBase subclass reads the
 * raw RestrictionValue string in its own way, both to test a UserStructure in IsCleared and to
 * build a display line in GetSummaryText. RestrictionData stores the type key and value as data,
 * and ToRestrictionObject turns the key into the matching subclass. Several subclasses split
 * compound values on '_' or '&'. The deck-based rules read the selected deck and helper from the
 * shared G storage rather than from the user argument. Values are parsed again on every call, so
 * no parsed state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Models.Util;
using Utility;

namespace Models
{
	/// <summary>
	/// 制約条件基底
	/// </summary>
	
	public class RestrictionBase
	{
		/// <summary>
		/// Both strings are stored unparsed. A malformed value only shows up when IsCleared or
		/// GetSummaryText parses it, for example as an int.Parse exception.
		/// </summary>
		public	RestrictionBase( string type , string val )
		{
			RestrictionType		= type;
			RestrictionValue	= val;
		}
		public string RestrictionType
		{
			get;set;
		}
		public string RestrictionValue
		{
			get;set;
		}

		/// <summary>
		/// 制約条件を満たしていればtrue
		/// </summary>
		/// <param name="user"></param>
		/// <returns></returns>
		public virtual bool	IsCleared( UserStructure user )
		{
			// A plain RestrictionBase never counts as cleared. Each subclass in this file
			// overrides this method.
			return	false;
		}
		/// <summary>
		/// 制約条件テキストを取得
		/// </summary>
		/// <returns></returns>
		public virtual string GetSummaryText()
		{
			return	string.Empty;
		}
	}
	/// <summary>
	/// カード未入手制約
	/// </summary>
	public class RestrictionDoNotHaveCard : RestrictionBase
	{
		public RestrictionDoNotHaveCard( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			// This is the inverse of RestrictionGetCard. It clears only while the card id is
			// absent from CompleteCardIds.
			return !user.CompleteCardIds.Contains( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			// The card id is resolved through CardStructure.Get so the summary can show the card's
			// name instead of its id.
			CardStructure	card = CardStructure.Get( RestrictionValue );
			return	string.Format( "「{0}」を未入手" , card.Name );
		}
	}
	/// <summary>
	/// カード制約
	/// </summary>
	public class RestrictionGetCard : RestrictionBase
	{
		public RestrictionGetCard( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			return user.CompleteCardIds.Contains( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			CardStructure	card = CardStructure.Get( RestrictionValue );
			return	string.Format( "「{0}」を入手" , card.Name );
		}
	}
	/// <summary>
	/// カード制約レベル1含まない
	/// </summary>
	public class RestrictionGetLevelCard : RestrictionBase
	{
		public RestrictionGetLevelCard( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			// The value has the form "cardId_level", so "c100_3" gives cardId "c100" and needLv 3.
			// A value without '_' yields a one-element array, so datas[1] throws.
			string[] datas = RestrictionValue.Split('_');
			string cardId = datas[0];
			int needLv = int.Parse( datas[1] );
			// A card the user has never completed has no level entry, so it cannot clear.
			if( !user.CompleteCardIdLevel.ContainsKey(cardId))
			{
				return	false;
			}
			// The level test is inclusive. A completed level of 2 against needLv 3 fails, while
			// level 3 or higher falls through to true.
			if( user.CompleteCardIdLevel[cardId] < needLv )
			{
				return	false;
			}
			return	true;
		}
		public override string GetSummaryText()
		{
			string[]			datas = RestrictionValue.Split('_');
			string				cardId = datas[0];
			// This uses the same "cardId_level" split as IsCleared, so both methods must agree on
			// the format.
			int					reqLevel = int.Parse( datas[1] );
			CardStructure		card = CardStructure.Get( cardId );
			return	string.Format( "{0}のレベルを\n「Lv{1}」まで上げる" , card.Name, reqLevel );
		}
	}
	/// <summary>
	/// ユーザーレベル制約
	/// </summary>
	public class RestrictionUserLevel : RestrictionBase
	{
		public RestrictionUserLevel( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			// The test is inclusive. A value of "10" clears at user level 10 and above.
			int lv = int.Parse( RestrictionValue );
			return	user.Level >= lv;
		}
		public override string GetSummaryText()
		{
			int	lv = int.Parse( RestrictionValue );
			return	string.Format( "ユーザーLv{0}以上達成" , lv );
		}
	}
	/// <summary>
	/// ユーザーレベル制約（未満）
	/// </summary>
	public class RestrictionUserLevelLessThan : RestrictionBase
	{
		public RestrictionUserLevelLessThan( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			int lv = int.Parse( RestrictionValue );
			// The test is strict. A value of "10" clears at level 9 but not at 10, which is the
			// exact complement of RestrictionUserLevel with the same value.
			return	user.Level < lv;
		}
		public override string GetSummaryText()
		{
			int	lv = int.Parse( RestrictionValue );
			return	string.Format( "ユーザーLv{0}未満" , lv );
		}
	}

	/// <summary>
	/// クエストクリア制約
	/// </summary>
	public class RestrictionClearQuest : RestrictionBase
	{
		public RestrictionClearQuest( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			// A quest with no user record has never been played, so it counts as not cleared.
			UserQuestStructure	uQuest = user.GetUQuest( RestrictionValue );
			if( uQuest != null )
			{
				return	uQuest.IsCleared;
			}
			return	false;
		}
		public override string GetSummaryText()
		{
			QuestStructure	quest = QuestStructure.Get( RestrictionValue );
			return string.Format( "クエスト「{0}」をクリア" , quest.Name );
		}
	}
	/// <summary>
	/// タイマー制約
	/// </summary>
	public class RestrictionTimer : RestrictionBase
	{
		public RestrictionTimer( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The check uses the local clock; CheckInTime decides whether that moment falls inside
			// the configured window.
			TimerSettingStructure	timer = GetTimerSetting();
			return	timer.CheckInTime( DateTime.Now );
		}
		/// <summary>
		/// The value is a timer setting id. This method is public so callers can read the window's
		/// start and end directly.
		/// </summary>
		public TimerSettingStructure	GetTimerSetting()
		{
			return	TimerSettingStructure.Get( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			TimerSettingStructure	timer = GetTimerSetting();
			return	string.Format( "{0}〜{1}まで" , timer.StartDt , timer.EndDt );
		}
	}

	/// <summary>
	/// 曜日制限
	/// </summary>
	public class RestrictionWeekday : RestrictionBase
	{
		public RestrictionWeekday( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared(UserStructure user)
		{
			DateTime nowTime = DateTime.Now;
			// The values "1" to "7" map Monday through Sunday. Any other value never clears.
			if( RestrictionValue == "1" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Monday;
			}
			if( RestrictionValue == "2" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Tuesday;
			}
			if( RestrictionValue == "3" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Wednesday;
			}
			if( RestrictionValue == "4" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Thursday; ;
			}
			if( RestrictionValue == "5" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Friday; ;
			}
			if( RestrictionValue == "6" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Saturday; ;
			}
			if( RestrictionValue == "7" )
			{
				return	nowTime.DayOfWeek == DayOfWeek.Sunday; ;
			}
			return	false;
		}

		/// <summary>
		/// 終端時刻の取得
		/// </summary>
		/// <param name="now"></param>
		/// <returns></returns>
		public UtilTime	GetEndDt( DateTime now )
		{
			// The result is midnight at the start of the day after `now`, that is, the end of the
			// current day. For example, 14:30 on a Wednesday gives 00:00 on Thursday. The time of
			// day is dropped by building a new DateTime with zero hours, minutes and seconds.
			// RestrictionValue plays no part here.
			DateTime nextDay = now + TimeSpan.FromDays( 1 );
			return	UtilTime.CreateFromDt( new DateTime( nextDay.Year , nextDay.Month , nextDay.Day , 0 , 0 , 0 ) );
		}

		/// <summary>
		/// This uses the same "1" to "7" mapping as IsCleared, giving a one-character weekday
		/// label. An unknown value yields an empty string, so the summary shows only the suffix.
		/// </summary>
		public string	WeekDayString
		{
			get	
			{
				
				if( RestrictionValue == "1" )
				{
					return	( "月" );
				}
				if( RestrictionValue == "2" )
				{
					return	( "火" );
				}
				if( RestrictionValue == "3" )
				{
					return	( "水" );
				}
				if( RestrictionValue == "4" )
				{
					return	( "木" );
				}
				if( RestrictionValue == "5" )
				{
					return	( "金" );
				}
				if( RestrictionValue == "6" )
				{
					return	( "土" );
				}
				if( RestrictionValue == "7" )
				{
					return	( "日" );
				}
				return	string.Empty;
			}
		}

		public override string GetSummaryText()
		{
			return string.Format("{0}曜日" , WeekDayString );
		}
	}

	/// <summary>
	/// クエストpt最大
	/// </summary>
	public class RestrictionQuestPtMax : RestrictionBase
	{
		public RestrictionQuestPtMax( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This depends only on the user's quest points. It clears once the current points
			// reach or pass the maximum.
			return	user.CurrentQuestPt >= user.MaxQuestPt;
		}
		public override string GetSummaryText()
		{
			return	"体力MAX";
		}
	}

	/// <summary>
	/// プレゼントの存在
	/// </summary>
	public class RestrictionPresentCome : RestrictionBase
	{
		public RestrictionPresentCome( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This clears when the number of new presents is at least the parsed value. A value of
			// "1" means any present at all.
			return	user.NewPresentCount >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			return	"プレゼントあり";
		}
	}
	/// <summary>
	/// ギフトの存在
	/// </summary>
	public class RestrictionGiftCome : RestrictionBase
	{
		public RestrictionGiftCome( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This counts the entries in Ugifts against the parsed minimum, inclusively.
			return	user.Ugifts.Count >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			return	"ギフトあり";
		}
	}
	/// <summary>
	/// 所持カード数（指定数にまで到達しているか）
	/// </summary>
	public class RestrictionUcardLimitNearness : RestrictionBase
	{
		public RestrictionUcardLimitNearness( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The value is a margin below the cap, not a count. With MaxUcardCount 100 and a value
			// of "5", the rule clears from 95 cards upward.
			return	user.Ucards.Count >= user.MaxUcardCount - int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			return	"悪魔所持上限近く";
		}
	}
	/// <summary>
	/// 所持カード数（最大）
	/// </summary>
	public class RestrictionUcardLimit : RestrictionBase
	{
		public RestrictionUcardLimit( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This clears only when the card count has reached or passed the cap.
			return	user.Ucards.Count >= user.MaxUcardCount;
		}
		public override string GetSummaryText()
		{
			return	"悪魔所持上限";
		}
	}
	/// <summary>
	/// アイテム所持数（指定数にまで到達しているか）
	/// </summary>
	public class RestrictionItemLimitNearness : RestrictionBase
	{
		public RestrictionItemLimitNearness( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This works the same way as the card margin rule. With MaxUitemCount 50 and a value
			// of "3", it clears from 47 items upward.
			return	user.Uitems.Count >= user.MaxUitemCount - int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			return	"アイテム所持上限近く";
		}
	}
	/// <summary>
	/// アイテム所持数（最大）
	/// </summary>
	public class RestrictionItemLimit : RestrictionBase
	{
		public RestrictionItemLimit( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This clears when the item count is at or above MaxUitemCount.
			return	user.Uitems.Count >= user.MaxUitemCount;
		}
		public override string GetSummaryText()
		{
			return	"アイテム所持上限";
		}
	}
	/// <summary>
	/// 魔石所持数制限
	/// </summary>
	public class RestrictionUserCoin : RestrictionBase
	{
		public RestrictionUserCoin( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The coin threshold is inclusive. A value of "100" clears at exactly 100 coins.
			return	user.Coin >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "魔石{0}以上所持" , reqVal );
		}
	}
	/// <summary>
	/// フレンド申請が
	/// </summary>
	public class RestrictionFriendRequest : RestrictionBase
	{
		public RestrictionFriendRequest( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This compares the count of incoming friend requests with the parsed minimum,
			// inclusively.
			return	user.FriendRequestsToUser.Count >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "フレンド申請{0}件以上" , reqVal );
		}
	}
	/// <summary>
	/// 毎日ログインが
	/// </summary>
	public class RestrictionEverydayLogin : RestrictionBase
	{
		public RestrictionEverydayLogin( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The current login streak must be at least the parsed value.
			return	user.CurrentContinuousLogin >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "連続ログイン{0}回" , reqVal );
		}
	}
	/// <summary>
	/// m（指定数）日以上ログインを空けている
	/// </summary>
	public class RestrictionManyDayLogin : RestrictionBase
	{
		public RestrictionManyDayLogin( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// Without a previous login there is no gap to measure, so the rule fails.
			if( user.BeforeLastLoginDt == null )
			{
				return	false;
			}
			DateTime now = DateTime.Now;
			// The cutoff is the current time minus N days, and the rule clears when the previous
			// login is at or before it. With N = 3, a previous login 73 hours ago clears, while
			// one 71 hours ago does not.
			DateTime lastLoginDt = now.AddDays( -int.Parse( RestrictionValue ) );
			return	lastLoginDt >= user.BeforeLastLoginDt.GetDateTime();
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "{0}日以上間を開けたログイン" , reqVal );
		}
	}
	/// <summary>
	/// チュートリアル中
	/// </summary>
	public class RestrictionTutorial : RestrictionBase
	{
		public RestrictionTutorial( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The rule is cleared only while the tutorial has not yet ended.
			if( user.EndTutorial )
			{
				return	false;	
			}
			return	true;
		}
		public override string GetSummaryText()
		{
			return	"チュートリアル中";
		}
	}
	/// <summary>
	/// サモンキューブが未満
	/// </summary>
	public class RestrictionCubeNumLessThan : RestrictionBase
	{
		public RestrictionCubeNumLessThan( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The test is strict. A value of "5" clears with 4 cubes or fewer.
			return	user.SummonCube < int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "サモンキューブ{0}個未満所持" , reqVal );
		}
	}
	/// <summary>
	/// サモンキューブが以上
	/// </summary>
	public class RestrictionCubeNumMoreThan : RestrictionBase
	{
		public RestrictionCubeNumMoreThan( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The test is inclusive. A value of "5" clears at 5 cubes or more, so it is the
			// complement of cubeless with the same value.
			return	user.SummonCube >= int.Parse( RestrictionValue );
		}
		public override string GetSummaryText()
		{
			int reqVal = int.Parse( RestrictionValue );
			return string.Format( "サモンキューブ{0}個以上所持" , reqVal );
		}
	}

	/// <summary>
	/// 現在のメインクエスト制限
	/// </summary>
	public class RestrictionCurrentMainQuest : RestrictionBase
	{
		public RestrictionCurrentMainQuest( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// This compares quest ids. If the user has no current main quest, the rule fails.
			QuestStructure	quest = QuestStructure.Get( RestrictionValue );
			QuestStructure	mQuest = user.GetCurrentMainQuest();
			if( mQuest == null )
			{
				return	false;
			}
			return	mQuest.Id == quest.Id;
		}
		public override string GetSummaryText()
		{
			QuestStructure	quest = QuestStructure.Get( RestrictionValue );
			return string.Format( "現在のメインクエスト「{0}」" , quest.Name );
		}
	}
	/// <summary>
	/// クエスト削減
	/// </summary>
	public class RestrictionQuestDailyCount : RestrictionBase
	{
		public RestrictionQuestDailyCount( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The value has the form "questId_count". The rule clears while today's count is
			// strictly below the count, so "q1_3" clears after 0, 1 or 2 plays but not after 3. A
			// quest with no user record fails.
			string[] datas = RestrictionValue.Split( '_' );
			string id = datas[0];
			int	noLessThenCount = int.Parse( datas[1] );

			UserQuestStructure uQuest = user.GetUQuest( id );
			if( uQuest == null )
			{
				return	false;
			}
			return	noLessThenCount > uQuest.GetDailyCount();
		}
		public override string GetSummaryText()
		{
			string[] datas = RestrictionValue.Split( '_' );
			string id = datas[0];
			// Only the count is shown; the quest id is parsed but not used in the text.
			int	count = int.Parse( datas[1] );
			return string.Format( "クエスト最大実行回数:{0}" , count );
		}
	}
	/// <summary>
	/// ユーザーID下一桁制限
	/// </summary>
	public class RestrictionUserIdUnderOneColum : RestrictionBase
	{
		public RestrictionUserIdUnderOneColum( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The last character of the user id is parsed as a number and compared with the value.
			// A value of "7" matches ids ending in 7. The last character must be a digit for
			// int.Parse to succeed.
			int	reqValue = int.Parse( RestrictionValue );
			int	userValue = int.Parse( user.Id.Substring( user.Id.Length - 1 ) );
			return userValue == reqValue;
		}
		public override string GetSummaryText()
		{
			int	userVal = int.Parse( RestrictionValue );
			return string.Format("UserID下一桁{0}のみ" , userVal );
		}
	}
	/// <summary>
	/// 遠征クリア
	/// </summary>
	public class RestrictionClearExpedition : RestrictionBase
	{
		public RestrictionClearExpedition( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The first expedition entry whose quest id matches decides the result. Entries with a
			// null Quest are skipped, and if nothing matches the rule fails.
			foreach( var uQuest in user.ExpeditionUQuests )
			{
				if( uQuest.Quest == null ) continue;
				if( uQuest.Quest.Id == RestrictionValue )
				{
					return	uQuest.HasCleared;
				}
			}
			return	false;
		}
		public override string GetSummaryText()
		{
			ExpeditionQuestStructure	quest = ExpeditionQuestStructure.Get( RestrictionValue );
			return	string.Format( "遠征「{0}」をクリア" , quest.Name );
		}
	}
	/// <summary>
	/// 施設拡張
	/// </summary>
	public class RestrictioExpandedConstruction : RestrictionBase
	{
		public RestrictioExpandedConstruction( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// Any single facility listing the construction id among its expanded constructions is
			// enough to clear.
			foreach( UserFacilityStructure facility in user.Expand.Ufacilities )
			{
				if( facility.ExpandedConstructionIds.Contains( RestrictionValue ) )
				{
					return	true;
				}
			}
			return	false;
		}
		public override string GetSummaryText()
		{
			ConstructionStructure	cData = ConstructionStructure.Get( RestrictionValue );
			return	string.Format( "「{0}」を建造" , cData.Name );
		}
	}
	/// <summary>
	/// 建造物レベル
	/// </summary>
	public class RestrictionConstructionLevel : RestrictionBase
	{
		public RestrictionConstructionLevel( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The value has the form "constructionId_level". One matching construction at that
			// level or above, in any facility, clears the rule.
			string[] datas = RestrictionValue.Split( '_' );
			string id = datas[0];
			int needLv = int.Parse( datas[1] );

			foreach( UserFacilityStructure facility in user.Expand.Ufacilities )
			{
				foreach( UserConstructionStructure cons in facility.ExpandedUconstructions )
				{
					if( cons.Id == id && cons.Level >= needLv )
					{
						return	true;
					}
				}
			}
			return	false;
		}
		public override string GetSummaryText()
		{
			string[] datas = RestrictionValue.Split( '_' );
			string id = datas[0];
			int needLv = int.Parse( datas[1] );

			ConstructionStructure	cons = ConstructionStructure.Get( id );
			return	string.Format( "「{0}」のレベルを\n「Lv{1}」まで上げる" , cons.Name , needLv.ToString() );
		}
	}
	/// <summary>
	/// デッキコスト制限
	/// </summary>
	public class RestrictionDeckCostlLessThan : RestrictionBase
	{
		public RestrictionDeckCostlLessThan( string type , string val ) : base( type , val )
		{

		}
		public override bool IsCleared( UserStructure user )
		{
			// The deck comes from the shared storage key "QuestSelectedDeck", not from the user
			// argument. Without a deck the rule fails. The comparison is strict, so with a limit
			// of 30 a deck costing 29 clears and one costing 30 does not.
			int costLimit = int.Parse( RestrictionValue );
			var deck =  Singleton<G>.Instance.Storage.Get( "QuestSelectedDeck" ) as UserBattleDeckStructure;
			if( deck == null )
			{
				return	false;
			}
			int totalDeckCost = deck.TotalBattlePt();
			return	costLimit > totalDeckCost;
		}
		public override string GetSummaryText()
		{
			int costLimit = int.Parse( RestrictionValue );
			return	string.Format("デッキコスト{0}未満" , costLimit );
		}
	}

	/// <summary>
	/// デッキ属性制限
	/// </summary>
	public class RestrictionDeckContainsType : RestrictionBase {
		public	RestrictionDeckContainsType( string type , string val ) : base( type , val ) {
			
		}
		/// <summary>
		/// This key is what RestrictionData.ToRestrictionObject compares the stored type against to
		/// build this class.
		/// </summary>
		public	static string	RestrictionTypeName
		{
			get {
				return	"deckcontainstype";
			}
		}
		public override bool	IsCleared( UserStructure user )
		{
			// デッキ、もしくはサポートが属性持つなら許可
			var deck =  Singleton<G>.Instance.Storage.Get( "QuestSelectedDeck" ) as UserBattleDeckStructure;
			if( deck == null ) return false;
			// The type key of each deck card is collected, skipping null cards and cards with no
			// Card data.
			var ucards = deck.Ucards();
			if( ucards == null ) return false;
			var offeredType = new List<string>();
			foreach( var ucard in ucards )
			{
				if( ucard == null ) continue;
				var card = ucard.Card;
				if( card == null ) continue;
				offeredType.Add( card.TypeKey );
			}
			// The helper's leader card adds its type too, when the helper, card and type key are
			// all present.
			var support = Singleton<G>.Instance.Storage.Get( "QuestSelectedHeler" ) as CachedUserStructure;
			if( support != null )
			{
				var leaderUcard = support.LeaderUcard;
				if( leaderUcard != null )
				{
					var card = leaderUcard.Card;
					if( card != null )
					{
						string type = card.TypeKey;
						if( !string.IsNullOrEmpty(type) )
						{
							offeredType.Add( type );
						}
					}
				}
			}
			// Every offered type is removed from the required list, and the rule clears when
			// nothing is left. For a value of "a_b", a deck with type a plus a helper with type b
			// clears, while a deck with only a leaves b and fails. An empty value leaves no
			// requirement, so any existing deck clears.
			var requiredType = this.GetRequiredType();
			// 必要属性を満たしていくようにremove
			requiredType.RemoveAll( (string t) => { return offeredType.Contains( t ); } );
			return ( requiredType.Count == 0 );
		}
		private List<string>	GetRequiredType()
		{
			// RemoveEmptyEntries drops the empty pieces, so a value like "a__b_" still yields just
			// a and b.
			var sep = new char[]{ '_' };
			var retval = new List<string>();
			// _区切りで指定してあるのでそれを解析
			var type = RestrictionValue.Split( sep , StringSplitOptions.RemoveEmptyEntries );
			return new List<string>( type );
		}
		/// <summary>
		/// Each required key is resolved to its CardTypeStructure, and keys that resolve to null
		/// are dropped.
		/// </summary>
		private List<CardTypeStructure>	GetRequiredTypeObject()
		{
			var requiredType = GetRequiredType();
			var requiredTypeObjects = new List<CardTypeStructure>();
			foreach( var t in requiredType )
			{
				var tObj = CardTypeStructure.Get( t );
				if( tObj != null )
				{
					requiredTypeObjects.Add( tObj );
				}
			}
			return requiredTypeObjects;
		}
		/// <summary>
		/// Type keys that CardTypeStructure.Get cannot resolve are left out, so the summary names
		/// only the known types.
		/// </summary>
		private List<string>	GetRequiredTypeName()
		{
			var requiredType = GetRequiredType();
			var requiredTypeName = new List<string>();
			foreach( var t in requiredType )
			{
				var tObj = CardTypeStructure.Get( t );
				if( tObj != null )
				{
					requiredTypeName.Add( tObj.Name );
				}
			}
			return requiredTypeName;
		}

		public override string GetSummaryText()
		{
			var requiredTypeName = GetRequiredTypeName();
			var b = new StringBuilder();
			// The names are joined with no separator between them.
			foreach( var name in requiredTypeName )
			{
				b.Append( name );
			}
			return	string.Format("デッキに{0}属性を含む" , b.ToString() );
		}
	}

	/// <summary>
	/// 特定のガチャを何回ひいたか
	/// </summary>
	public class RestrictionUserGachaCount : RestrictionBase {
		public RestrictionUserGachaCount( string type , string val ) : base( type , val ) {
		}
		public static string	RestrictionTypeName
		{
			get {
				return "usergachacount";
			}
		}
		public override bool	IsCleared( UserStructure user )
		{
			// The value is a '&'-joined list of clauses, each "gachaId<count" or "gachaId>count",
			// and all clauses must hold. For example, "g1<3&g2>0" clears when g1 was drawn 0 to 2
			// times and g2 at least once. A clause without exactly one delimiter fails the whole
			// rule. A gacha the user never drew counts as 0.
			var split = RestrictionValue.Split( '&' );
			foreach( var t in split ) {
				var value = t.Split( new char[]{ '<', '>' } );
				if ( value.Length != 2 ) {
					return false;
				}
				// The comparison direction comes from whether the clause contains '<'. If it does
				// not, the clause is treated as '>'.
				bool isLess = 0 <= t.IndexOf( '<' );
				var	gachaId = value[ 0 ];
				int playedCount = 0;
				var gacha = user.GetUgacha( gachaId );
				if ( gacha != null ) {
					playedCount = gacha.TotalCount;
				}
				int playMax = int.Parse( value[ 1 ] );
				// Both bounds are strict. "<3" rejects a count of 3, and ">3" rejects a count of 3
				// as well.
				if ( isLess && playedCount >= playMax ) {
					return false;
				}
				if ( ! isLess && playedCount <= playMax ) {
					return false;
				}
			}
			return true;
		}
		public override string GetSummaryText()
		{
			// The summary parses the clauses the same way but skips malformed clauses and unknown
			// gacha ids instead of failing. The remaining clause texts are concatenated with no
			// separator.
			var split = RestrictionValue.Split( '&' );
			var summaryText = string.Empty;
			foreach( var t in split ) {
				var value = t.Split( new char[]{ '<', '>' } );
				if ( value.Length != 2 ) {
					continue;
				}
				bool isLess = 0 <= t.IndexOf( '<' );
				var	gachaId = value[ 0 ];
				var gacha = GachaStructure.Get( gachaId );
				if ( gacha == null ) {
					continue;
				}
				int playMax = int.Parse( value[ 1 ] );
				if ( isLess ) {
					summaryText += string.Format("{0}を引いた回数が{1}未満", gacha.Name, playMax);
				} else {
					summaryText += string.Format("{0}を引いた回数が{1}より多い", gacha.Name, playMax);
				}
			}
			return	summaryText;
		}
	}


	/// <summary>
	/// 制約条件
	/// </summary>
	public class RestrictionData : BaseStructure
	{
		public	RestrictionData()
		{
			
		}

		/// <summary>
		/// 制約条件種別（「getcard」等）
		/// </summary>
		public string RestrictionType
		{
			get;set;
		}
		/// <summary>
		/// 制約条件LID
		/// </summary>
		public string Value
		{
			get;set;
		}

		/// <summary>
		/// Two records are equal when both the type key and the value strings match. Two nulls
		/// count as equal.
		/// </summary>
		public static bool SameValue( RestrictionData x , RestrictionData y )
		{
			if( x == null && y == null )
			{
				return	true;
			}
			if( x == null || y == null )
			{
				return	false;
			}
			if( x.RestrictionType != y.RestrictionType )
			{
				return	false;
			}
			if( x.Value != y.Value )
			{
				return	false;
			}
			return	true;
		}

		/// <summary>
		/// 制約条件オブジェクトに変換
		/// </summary>
		/// <returns></returns>
		public RestrictionBase	ToRestrictionObject()
		{
			// The dispatch is an exact, case-sensitive string match on the type key. An unknown
			// key returns null, and handler callers skip null results. The last two checks use the
			// RestrictionTypeName constants of those classes.
			if( RestrictionType == "getcard" )
			{
				return	new RestrictionGetCard( RestrictionType , Value );
			}
			if( RestrictionType == "getlevelcard" )
			{
				return	new RestrictionGetLevelCard( RestrictionType , Value );
			}
			if( RestrictionType == "userlevel" )
			{
				return	new RestrictionUserLevel( RestrictionType , Value );
			}
			if( RestrictionType == "userlevelless" )
			{
				return	new RestrictionUserLevelLessThan( RestrictionType , Value );
			}
			if( RestrictionType == "clearquest" )
			{
				return	new RestrictionClearQuest( RestrictionType , Value );
			}
			if( RestrictionType == "timer" )
			{
				return	new RestrictionTimer( RestrictionType , Value );
			}
			if( RestrictionType == "weekday" )
			{
				return	new RestrictionWeekday( RestrictionType , Value );
			}
			if( RestrictionType == "questptmax" )
			{
				return	new RestrictionQuestPtMax( RestrictionType , Value );
			}
			if( RestrictionType == "presentcome" )
			{
				return	new RestrictionPresentCome( RestrictionType , Value );
			}
			if( RestrictionType == "giftcome" )
			{
				return	new RestrictionGiftCome( RestrictionType , Value );
			}
			if( RestrictionType == "ucardlimitnearness" )
			{
				return	new RestrictionUcardLimitNearness( RestrictionType , Value );
			}
			if( RestrictionType == "ucardlimit" )
			{
				return	new RestrictionUcardLimit( RestrictionType , Value );
			}
			if( RestrictionType == "itemlimitnearness" )
			{
				return	new RestrictionItemLimitNearness( RestrictionType , Value );
			}
			if( RestrictionType == "itemlimit" )
			{
				return	new RestrictionItemLimit( RestrictionType , Value );
			}
			if( RestrictionType == "usercoin" )
			{
				return	new RestrictionUserCoin( RestrictionType , Value );
			}
			if( RestrictionType == "friendrequest" )
			{
				return	new RestrictionFriendRequest( RestrictionType , Value );
			}
			if( RestrictionType == "everydaylogin" )
			{
				return	new RestrictionEverydayLogin( RestrictionType , Value );
			}
			if( RestrictionType == "manydaylogin" )
			{
				return	new RestrictionManyDayLogin( RestrictionType , Value );
			}
			if( RestrictionType == "tutorial" )
			{
				return	new RestrictionTutorial( RestrictionType , Value );
			}
			if( RestrictionType == "cubeless" )
			{
				return	new RestrictionCubeNumLessThan( RestrictionType , Value );
			}
			if( RestrictionType == "cubemore" )
			{
				return	new RestrictionCubeNumMoreThan( RestrictionType , Value );
			}
			if( RestrictionType == "currentmainquest" )
			{
				return	new RestrictionCurrentMainQuest( RestrictionType , Value );
			}
			if( RestrictionType == "questdailycount" )
			{
				return	new RestrictionQuestDailyCount( RestrictionType , Value );
			}
			if( RestrictionType == "useridunderonecolum" )
			{
				return	new RestrictionUserIdUnderOneColum( RestrictionType , Value );
			}
			if( RestrictionType == "clearexpedition" )
			{
				return	new RestrictionClearExpedition( RestrictionType , Value );
			}
			if( RestrictionType == "expandedconstruction" )
			{
				return	new RestrictioExpandedConstruction( RestrictionType , Value );
			}
			if( RestrictionType == "constructionlevel" )
			{
				return	new RestrictionConstructionLevel( RestrictionType , Value );
			}
			if( RestrictionType == "deckcostless" )
			{
				return	new RestrictionDeckCostlLessThan( RestrictionType , Value );
			}
			if( RestrictionType == "donothavecard" )
			{
				return	new RestrictionDoNotHaveCard( RestrictionType , Value );
			}
			if( RestrictionType == RestrictionUserGachaCount.RestrictionTypeName )
			{
				return	new RestrictionUserGachaCount( RestrictionType , Value );
			}
			if( RestrictionType == RestrictionDeckContainsType.RestrictionTypeName )
			{
				return	new RestrictionDeckContainsType( RestrictionType , Value );
			}

			return	null;
		}
	}
}
