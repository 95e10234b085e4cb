/*
 * Holds the master data that the client downloads from the server and keeps in sync with it.
 * `MelleTorataThirdRootStructure` is the object the JSON response is mapped into: many lists of
 * table entries, one push-card object, a few damage factors and some notice strings.
 * `ServerForDataThird` points the request at `Urls.GET_ALL_DATA`. `MelleTorataThird` is a lazily
 * created shared model. After a download has been parsed into the base class's structure `St`, it
 * sorts every sortable list and re-serializes the JSON only when some order changed.
 * `ReviewIdentity` maps a JSON string into a fresh structure and compares each entry with the one
 * the per-type `Get` lookup returns, logging an error for any entry that is the same object or
 * differs in value.
 */
using UnityEngine;
using System.Collections.Generic;

using System;

namespace Models
{
	// ================================================================
	//! 第三次で使うルート要素の構造体
	public class MelleTorataThirdRootStructure : LogBase
	{
		//!	アイテムの種類
		public List<ItemDeckTypeStructure>		ItemDeckTypes
		{
			// Filled by the JSON mapper. It is one of the lists that `SortAllLists` passes to
			// `BaseStructure.Sort`, and `ReviewIdentity` checks its entries by `Id` against
			// `ItemDeckTypeStructure.Get`.
			get;
			set;
		}

		//!	アイテム
		public List<ItemStructure>				Items
		{
			get;
			set;
		}

		//!	アイテム
		public List<ItemObjectStructure>		ItemObjects
		{
			get;
			set;
		}

		//!	デッキタイプ
		public List<DeckTypeStructure>		DeckTypes
		{
			get;
			set;
		}

		//!	カードレア
		public List<CardRankStructure>		CardRanks
		{
			get;
			set;
		}

		//!	カードタイプ
		public List<CardTypeStructure>		CardTypes
		{
			get;
			set;
		}

		//!	カード属性
		public List<CardAttributeStructure>		CardAttributes
		{
			get;
			set;
		}

		//!	カード：進化
		public List<CardEvolutionStructure>		CardEvolutions
		{
			get;
			set;
		}

		//!	シナリオ
		public List<ScenarioStructure>		Scenarios
		{
			get;
			set;
		}

		//!	チャプター
		public List<ChapterStructure>		Chapters
		{
			get;
			set;
		}

		//!	ワールド
		public List<WorldStructure>		Worlds
		{
			get;
			set;
		}

		//!	ワールド名称
		public List<WorldsNameStructure>		WorldsNames
		{
			get;
			set;
		}

		//!	スポット
		public List<SpotStructure>		Spots
		{
			get;
			set;
		}

		//!	エリア
		public List<AreaStructure>		Areas
		{
			get;
			set;
		}

		//!	アリーナランク
		public List<ArenaRankStructure>		Arenas
		{
			get;
			set;
		}

		//!	贈り物
		public List<GiftStructure>		Gifts
		{
			get;
			set;
		}
		
		//!	シーン情報
		public List<SceneInfoStructure>		SceneInfos
		{
			// Unlike most lists here, `ReviewIdentity` finds this list's existing entries by
			// `SceneName` rather than by `Id`.
			get;
			set;
		}
		
		//!	ウェブービュー情報
		public List<WebViewInfoStructure>		WebViewInfos
		{
			get;
			set;
		}

		//!	課金情報
		public	List<PurchaseProductStructure>		PurchaseProducts
		{
			// `SortAllLists` does not sort this list, so it keeps the order it had in the JSON.
			// `ReviewIdentity` still checks its entries by `Id`.
			get;
			set;
		}
		
		//!	ローディング時に表示するHIPSのチップス
		public	List<TipsStructure>		Tips
		{
			get;
			set;
		}

		//!	メッセージ:戦闘放棄
		public	List<BattleGiveupTipsStructure>		BattleGiveupTips
		{
			get;
			set;
		}

		//!	システム制限
		public	List<GeneralRestrictionStructure>		GeneralRestrictions
		{
			get;
			set;
		}

		//!	ユーザーレベルテーブル
		public	List<UserLevelTableStructure>		UserLevelTables
		{
			get;
			set;
		}

		//!	カードレベルテーブル
		public	List<UserCardLevelTableStructure>		UserCardLevelTables
		{
			get;
			set;
		}

		//!	ユニオンレベルごとのカード経験値テーブル
		public	List<UserCardUnionKeikenTableStructure>		UserCardUnionKeikenTables
		{
			get;
			set;
		}

		//!	カードスキルレベルテーブル
		public	List<UserCardSkillLevelTableStructure>		UserCardSkillLevelTables
		{
			get;
			set;
		}

		//!	ユニオン条件テーブル
		public	List<UnionConditionStructure>		UnionConditions
		{
			get;
			set;
		}

		//!	ショップ
		public	List<ShopStructure>		Shops
		{
			get;
			set;
		}

		//!	バトルエフェクトプレハブ情報
		public	List<BattleEffectPrefabStructure>		BattleEffectPrefabs
		{
			get;
			set;
		}
		
		//!	バトルエフェクト情報
		public	List<BattleEffectStructure>		BattleEffects
		{
			get;
			set;
		}

		//!	バトル火花文字プレハブ情報
		public	List<BattleSparkTextPrefabStructure>		BattleSparkTextPrefabs
		{
			get;
			set;
		}

		//!	秘密の箱出現率のパターン
		public	List<SecretBoxAppearRateTypeStructure>		SecretBoxAppearRateTypes
		{
			get;
			set;
		}

		//!	バトルコンディション
		public	List<BattleConditionStructure>		BattleConditions
		{
			get;
			set;
		}

		//!	キューブガチャ特別PU情報
		public CubePushCardStructure				CubePushCard
		{
			// A single object rather than a list, so `SortAllLists` has nothing to sort here.
			// `ReviewIdentity` compares it directly with `St.CubePushCard`.
			get;
			set;
		}

		//!	キューブ交換テーブル情報
		public List<CubeTradeStructure>				CubeTradeData
		{
			get;
			set;
		}

		//!	キューブ素材買い取りテーブル情報
		public List<CubeSellStructure>				CubeSellData
		{
			// `ReviewIdentity` finds the existing entry by `TradeCardRank` through
			// `GetByCardRank`, not by `Id`.
			get;
			set;
		}
		
		//!	キューブ素材買い取りレアリティ確率テーブル情報
		public List<CubeSellRateStructure>				CubeSellRateData
		{
			get;
			set;
		}

		//ジェム課金情報
		public List<GemProductStructure>		GemProducts
		{
			// Neither sorted in `SortAllLists` nor checked in `ReviewIdentity`, so it stays in
			// JSON order.
			get;
			set;
		}

		//!	サブチュートリアル実行条件情報
		public List<SubTutorialStructure>		SubTutorials
		{
			get;
			set;
		}
		
		//!	サブチュートリアルメッセージ情報
		public List<GuideMessageStructure>		GuideMessages
		{
			get;
			set;
		}

		//!	石配布数マスタ
		public List<StoneBonusRewardStructure>		StoneBonusRewards
		{
			get;
			set;
		}
		
		//!	ユーザーランク
		public List<UserRankStructure>		BattleRanks
		{
			// The property name says battle rank, but the element type is `UserRankStructure`.
			// `ReviewIdentity` looks its entries up through `UserRankStructure.Get`.
			get;
			set;
		}

		//!	依頼情報
		public List<ExpeditionQuestStructure>			ExpeditionQuests
		{
			get;
			set;
		}

		//!	相性優位ダメージ係数(強)
		public	double						TimeFactorTypeStrong { get; set; }
		//!	相性優位ダメージ係数(弱)
		public	double						TimeFactorTypeWeak { get; set; }
		//!	レベル補正係数(自分ランク＞敵ランク)
		public	double						TimeFactorLevelOver { get; set; }
		//!	レベル補正係数(自分ランク＜敵ランク)
		public	double						TimeFactorLevelUnder { get; set; }

		/// <summary>
		/// 施設で使う土地情報
		/// </summary>
		public FacilityFieldStructure FacilityField { get; set; }

		/// <summary>
		/// 施設の拡張における開放条件情報
		/// </summary>
		public List<ExpandRestrictionStructure> ExpandRestriction { get; set; }

		/// <summary>
		/// 施設ごとの情報
		/// </summary>
		public List<FacilityStructure> Facilities { get; set; }

		/// <summary>
		/// 施設ごとの建設における情報
		/// </summary>
		public List<ConstructionStructure> Constructions { get; set; }

		/// <summary>
		/// 施設エフェクチブ情報
		/// </summary>
		public List<Effective> Effective { get; set; }

		/// <summary>
		/// 施設エフェクチブタイプ情報
		/// </summary>
		public List<EffectiveTypeStructure> EffectiveType { get; set; }

		/// <summary>
		/// 施設ごとのレベル上げにおける情報
		/// </summary>
		public List<ConstructionLevelTableStructure> ConstructionLevelTable { get; set; }

		/// <summary>
		/// 施設ごとのレベル上げにおける素材情報
		/// </summary>
		public List<ConstructionMaterialTableStructure> ConstructionMaterialTable { get; set; }

		/// <summary>
		/// 施設の拡張条件情報
		/// </summary>
		public List<ExpandMissionStructure> ExpandMission { get; set; }

		/// <summary>
		/// 拡張のオープン条件
		/// </summary>
		public string ExpandOpenRestrictionKey { get; set; }

		/// <summary>
		/// 召喚獣
		/// </summary>
		public List<EquipmentStructure> Equipments { get; set; }

		/// <summary>
		/// 召喚獣の効果
		/// </summary>
		public List<EquipmentEffectStructure> EquipmentEffects { get; set; }

		/// <summary>
		/// マイページにおけるキャラクターの設定情報
		/// </summary>
		public List<MypageCharacterStructure> MypageCharacterSettings { get; set; }
		
		/// <summary>
		/// カード合成テーブル情報
		/// </summary>
		public List<FormulaStructure> CompositionFormulas { get; set; }

		/// <summary>
		/// プレイヤー称号情報配列
		/// </summary>
		public List<PlayerTitleStructure> PlayerTitles { get; set; }
		
		//! 特商表記記載のお知らせ情報
		public string RefundInfoNoticeFirst { get; set; }

		//! 特商表記記載のお知らせ情報
		public string RefundInfoNoticeSecond { get; set; }

		//! 特商表記記載のお知らせ情報
		public string RefundInformationUrl { get; set; }

		// ----------------------------------------------------------------
		//! 取得したリストを全部ソートする
		/*!
			@retval	要素を入れ替えたらtrueを返す
		*/
		public	bool	SortAllLists()
		{
			// Starts false and is combined with each list's `Sort` result by `|=`. A single true
			// from any list makes the method return true. Because `|=` on `bool` does not
			// short-circuit, every later list is still sorted after one returns true. For example,
			// if only `Items` and `Shops` report a reorder, the value becomes true at `Items`,
			// stays true through `Shops` and everything else, and true is returned. Lists such as
			// `PurchaseProducts`, `GemProducts`, `Facilities`, `Constructions` and
			// `ConstructionLevelTable` are not passed to `Sort` below, so they keep their
			// deserialized order.
			bool	sortIsChange	=	false;

			//!	アイテムの種類
			sortIsChange	|=	BaseStructure.Sort( ItemDeckTypes );
			//!	アイテム
			sortIsChange	|=	BaseStructure.Sort( Items );
			//!	アイテム
			sortIsChange	|=	BaseStructure.Sort( ItemObjects );
			//!	デッキタイプ
			sortIsChange	|=	BaseStructure.Sort( DeckTypes );
			//!	カードレア
			sortIsChange	|=	BaseStructure.Sort( CardRanks );
			//!	カードタイプ
			sortIsChange	|=	BaseStructure.Sort( CardTypes );
			//!	カード属性
			sortIsChange	|=	BaseStructure.Sort( CardAttributes );
			//!	カード：進化
			sortIsChange	|=	BaseStructure.Sort( CardEvolutions );
			//!	シナリオ
			sortIsChange	|=	BaseStructure.Sort( Scenarios );
			//!	チャプター
			sortIsChange	|=	BaseStructure.Sort( Chapters );
			//!	ワールド
			sortIsChange	|=	BaseStructure.Sort( Worlds );
			//!	ワールド名称
			sortIsChange	|=	BaseStructure.Sort( WorldsNames );
			//!	スポット
			sortIsChange	|=	BaseStructure.Sort( Spots );
			//!	エリア
			sortIsChange	|=	BaseStructure.Sort( Areas );
			//!	アリーナランク
			sortIsChange	|=	BaseStructure.Sort( Arenas );
			//!	贈り物
			sortIsChange	|=	BaseStructure.Sort( Gifts );
			//!	シーン情報
			sortIsChange	|=	BaseStructure.Sort( SceneInfos );
			//!	ウェブービュー情報
			sortIsChange	|=	BaseStructure.Sort( WebViewInfos );
			//!	ローディング時に表示するHIPSのチップス
			sortIsChange	|=	BaseStructure.Sort( Tips );
			//!	メッセージ:戦闘放棄
			sortIsChange	|=	BaseStructure.Sort( BattleGiveupTips );
			//!	システム制限
			sortIsChange	|=	BaseStructure.Sort( GeneralRestrictions );
			//!	ユーザーレベルテーブル
			sortIsChange	|=	BaseStructure.Sort( UserLevelTables );

			//!	カードレベルテーブル
			sortIsChange	|=	BaseStructure.Sort( UserCardLevelTables );
			//!	ユニオンレベルごとのカード経験値テーブル
			sortIsChange	|=	BaseStructure.Sort( UserCardUnionKeikenTables );
			//!	カードスキルレベルテーブル
			sortIsChange	|=	BaseStructure.Sort( UserCardSkillLevelTables );
			//!	ユニオン条件テーブル
			sortIsChange	|=	BaseStructure.Sort( UnionConditions );
			//!	ショップ
			sortIsChange	|=	BaseStructure.Sort( Shops );

			//!	バトルエフェクトプレハブ情報
			sortIsChange	|=	BaseStructure.Sort( BattleEffectPrefabs );
			//!	バトルエフェクト情報
			sortIsChange	|=	BaseStructure.Sort( BattleEffects );
			//!	バトル火花文字プレハブ情報
			sortIsChange	|=	BaseStructure.Sort( BattleSparkTextPrefabs );
			//!	秘密の箱出現率のパターン
			sortIsChange	|=	BaseStructure.Sort( SecretBoxAppearRateTypes );
			//!	バトルコンディション
			sortIsChange	|=	BaseStructure.Sort( BattleConditions );
			
			//!	キューブ交換テーブル情報
			sortIsChange	|=	BaseStructure.Sort( CubeTradeData );
			//!	キューブ素材買い取りテーブル情報
			sortIsChange	|=	BaseStructure.Sort( CubeSellData );
			//!	キューブ素材買い取りレアリティ確率テーブル情報
			sortIsChange	|=	BaseStructure.Sort( CubeSellRateData );

			//!	サブチュートリアル情報
			sortIsChange	|=	BaseStructure.Sort( SubTutorials );
			//!	サブチュートリアルメッセージ情報
			sortIsChange	|=	BaseStructure.Sort( GuideMessages );
			//!	石配布数
			sortIsChange	|=	BaseStructure.Sort( StoneBonusRewards );
			//!	ユーザーランク
			sortIsChange	|=	BaseStructure.Sort( BattleRanks );

			//!	依頼情報
			sortIsChange	|=	BaseStructure.Sort( ExpeditionQuests );

			//!	施設ごとのレベル上げにおける素材情報
			sortIsChange	|=	BaseStructure.Sort(ConstructionMaterialTable);
			//!	施設の拡張ミッション
			sortIsChange	|=	BaseStructure.Sort(ExpandMission);
			//!	召喚獣
			sortIsChange	|=	BaseStructure.Sort(Equipments);
			//!	召喚獣の効果
			sortIsChange	|=	BaseStructure.Sort(EquipmentEffects);
			//!	マイページキャラクターの設定リスト
			sortIsChange	|=	BaseStructure.Sort(MypageCharacterSettings);
			//!	カード合成テーブル情報
			sortIsChange	|=	BaseStructure.Sort(CompositionFormulas);
			//!	プレイヤー称号情報
			sortIsChange	|=	BaseStructure.Sort(PlayerTitles);
			// True means at least one list changed its element order, which `PostDownloadProcess`
			// uses to decide whether the JSON text must be rebuilt. False means every sorted list
			// was already in order.
			return	sortIsChange;
		}

		// ----------------------------------------------------------------
		//! constructor
		public MelleTorataThirdRootStructure()
		{
		}
	}
	
	// ================================================================
	//! 第三次
	public class ServerForDataThird : ServerForJson
	{
		// ----------------------------------------------------------------
		//! 初期化
		protected override void Init()
		{
			// Runs as the base class's initialization hook and fixes which server endpoint this
			// request class fetches. It is the only setup the subclass adds.
			Url = Urls.GET_ALL_DATA;
		}
	}
	
	// ================================================================
	//! modelクラス
	public class MelleTorataThird : ModelsBaseWithServerForJson<MelleTorataThirdRootStructure, ServerForDataThird>
	{
		/// <summary>
		/// The one shared model returned by `GetInstance`. It stays null until the first call and
		/// is then reused for every later call.
		/// </summary>
		static MelleTorataThird instance;
		
		// ----------------------------------------------------------------
		public MelleTorataThird()
		{
		}

		// ----------------------------------------------------------------
		//! インスタンスの取得
		/*!
			staticではないメソッドは、必ずGetInstance()を使ってアクセスすること。
			そのための準備だと思って下さい。
		*/
		public static MelleTorataThird GetInstance()
		{
			// The first call creates the model and stores it, so later calls get that same object.
			// The constructor is public, so objects created with `new` elsewhere are separate from
			// this one.
			if ( instance == null )
			{
				instance = new MelleTorataThird();
			}
			// After the null check this is never null, so callers can use the result directly.
			return	instance;
		}

		/// <summary>
		/// Maps the given JSON into a brand-new root structure, independent of `St`, and then walks
		/// every checked table comparing new against existing. It only logs; it changes neither
		/// `St` nor the lookup tables. If any list in the mapped result is null, the matching
		/// `foreach` throws a `NullReferenceException` and the remaining checks do not run. Only
		/// entries present in the new JSON are visited, so existing entries that the JSON no longer
		/// contains are not reported.
		/// </summary>
		void ReviewIdentity( string json )
		{
			//	まずは素直にデシリアライズ
			var	newStructure	=	LitJson.JsonMapper.ToObject<MelleTorataThirdRootStructure>( json );

			//	CubePushCardStructure
			{
				// The new object comes from the fresh deserialization; the old one is the one
				// currently held in `St`.
				var rhs	=	newStructure.CubePushCard;
				var lhs	=	St.CubePushCard;
				// Passes only when the two are different objects whose values `SameValue` reports
				// as equal. Getting the very same reference back, or any difference in value, logs
				// the type name as an error.
				if ( ReferenceEquals( rhs, lhs ) || !CubePushCardStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CubePushCardStructure" );
				}
			}

			//	値
			if ( St.TimeFactorTypeStrong != newStructure.TimeFactorTypeStrong )
			{
				Debug.LogError( "Value" );
			}
			if ( St.TimeFactorTypeWeak != newStructure.TimeFactorTypeWeak )
			{
				Debug.LogError( "Value" );
			}
			if ( St.TimeFactorLevelOver != newStructure.TimeFactorLevelOver )
			{
				Debug.LogError( "Value" );
			}
			if ( St.TimeFactorLevelUnder != newStructure.TimeFactorLevelUnder )
			{
				Debug.LogError( "Value" );
			}

			//!	ItemDeckTypeStructure
			foreach( var rhs in newStructure.ItemDeckTypes )
			{
				// What `Get` returns for an `Id` it does not hold decides whether `SameValue`
				// reports a mismatch here. The loop itself does no separate check for a missing
				// entry.
				var	lhs	=	ItemDeckTypeStructure.Get( rhs.Id );
				// The reference test comes first, so an entry that is the same object logs even
				// though its values would trivially match.
				if ( ReferenceEquals( rhs, lhs ) || !ItemDeckTypeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ItemDeckTypeStructure" );
				}
			}
			
			//!	ItemStructure
			foreach( var rhs in newStructure.Items )
			{
				var	lhs	=	ItemStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ItemStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ItemStructure" );
				}
			}
			
			//!	ItemObjectStructure
			foreach( var rhs in newStructure.ItemObjects )
			{
				var	lhs	=	ItemObjectStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ItemObjectStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ItemObjectStructure" );
				}
			}
			
			//!	DeckTypeStructure
			foreach( var rhs in newStructure.DeckTypes )
			{
				var	lhs	=	DeckTypeStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !DeckTypeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "DeckTypeStructure" );
				}
			}
			
			//!	CardRankStructure
			foreach( var rhs in newStructure.CardRanks )
			{
				var	lhs	=	CardRankStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardRankStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardRankStructure" );
				}
			}
			
			//!	CardTypeStructure
			foreach( var rhs in newStructure.CardTypes )
			{
				var	lhs	=	CardTypeStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardTypeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardTypeStructure" );
				}
			}
			
			//!	CardAttributeStructure
			foreach( var rhs in newStructure.CardAttributes )
			{
				var	lhs	=	CardAttributeStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardAttributeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardAttributeStructure" );
				}
			}
			
			//!	CardEvolutionStructure
			foreach( var rhs in newStructure.CardEvolutions )
			{
				var	lhs	=	CardEvolutionStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CardEvolutionStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CardEvolutionStructure" );
				}
			}
			
			//!	ScenarioStructure
			foreach( var rhs in newStructure.Scenarios )
			{
				var	lhs	=	ScenarioStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ScenarioStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ScenarioStructure" );
				}
			}
			
			//!	ChapterStructure
			foreach( var rhs in newStructure.Chapters )
			{
				var	lhs	=	ChapterStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ChapterStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ChapterStructure" );
				}
			}
			
			//!	WorldStructure
			foreach( var rhs in newStructure.Worlds )
			{
				var	lhs	=	WorldStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !WorldStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "WorldStructure" );
				}
			}
			
			//!	WorldsNameStructure
			foreach( var rhs in newStructure.WorldsNames )
			{
				var	lhs	=	WorldsNameStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !WorldsNameStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "WorldsNameStructure" );
				}
			}
			
			//!	SpotStructure
			foreach( var rhs in newStructure.Spots )
			{
				var	lhs	=	SpotStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !SpotStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "SpotStructure" );
				}
			}
			
			//!	AreaStructure
			foreach( var rhs in newStructure.Areas )
			{
				var	lhs	=	AreaStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !AreaStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "AreaStructure" );
				}
			}
			
			//!	ArenaRankStructure
			foreach( var rhs in newStructure.Arenas )
			{
				var	lhs	=	ArenaRankStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ArenaRankStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ArenaRankStructure" );
				}
			}
			
			//!	GiftStructure
			foreach( var rhs in newStructure.Gifts )
			{
				var	lhs	=	GiftStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !GiftStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "GiftStructure" );
				}
			}
			
			//!	SceneInfoStructure
			foreach( var rhs in newStructure.SceneInfos )
			{
				//	主キーが違う物にした
				var	lhs	=	SceneInfoStructure.Get( rhs.SceneName );
				// The key is `SceneName` instead of `Id`, so two scene entries that share a name
				// but differ in other values would be compared against the same stored entry.
				if ( ReferenceEquals( rhs, lhs ) || !SceneInfoStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "SceneInfoStructure" );
				}
			}
			
			//!	WebViewInfoStructure
			foreach( var rhs in newStructure.WebViewInfos )
			{
				var	lhs	=	WebViewInfoStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !WebViewInfoStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "WebViewInfoStructure" );
				}
			}
			
			//	PurchaseProductStructure
			foreach( var rhs in newStructure.PurchaseProducts )
			{
				var	lhs	=	PurchaseProductStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !PurchaseProductStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "PurchaseProductStructure" );
				}
			}
			
			//	TipsStructure
			foreach( var rhs in newStructure.Tips )
			{
				var	lhs	=	TipsStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !TipsStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "TipsStructure" );
				}
			}
			
			//	BattleGiveupTipsStructure
			foreach( var rhs in newStructure.BattleGiveupTips )
			{
				var	lhs	=	BattleGiveupTipsStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !BattleGiveupTipsStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "BattleGiveupTipsStructure" );
				}
			}
			
			//	GeneralRestrictionStructure
			foreach( var rhs in newStructure.GeneralRestrictions )
			{
				var	lhs	=	GeneralRestrictionStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !GeneralRestrictionStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "GeneralRestrictionStructure" );
				}
			}

			//	UserLevelTableStructure
			foreach( var rhs in newStructure.UserLevelTables )
			{
				var	lhs	=	UserLevelTableStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UserLevelTableStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UserLevelTableStructure" );
				}
			}
			
			//	UserCardLevelTableStructure
			foreach( var rhs in newStructure.UserCardLevelTables )
			{
				var	lhs	=	UserCardLevelTableStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UserCardLevelTableStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UserCardLevelTableStructure" );
				}
			}
			
			//	UserCardUnionKeikenTableStructure
			foreach( var rhs in newStructure.UserCardUnionKeikenTables )
			{
				var	lhs	=	UserCardUnionKeikenTableStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UserCardUnionKeikenTableStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UserCardUnionKeikenTableStructure" );
				}
			}
			
			//	UserCardSkillLevelTableStructure
			foreach( var rhs in newStructure.UserCardSkillLevelTables )
			{
				var	lhs	=	UserCardSkillLevelTableStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UserCardSkillLevelTableStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UserCardSkillLevelTableStructure" );
				}
			}
			
			//	UnionConditionStructure
			foreach( var rhs in newStructure.UnionConditions )
			{
				var	lhs	=	UnionConditionStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UnionConditionStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UnionConditionStructure" );
				}
			}
			
			//	ShopStructure
			foreach( var rhs in newStructure.Shops )
			{
				var	lhs	=	ShopStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ShopStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ShopStructure" );
				}
			}
			
			//!	BattleEffectPrefabStructure
			foreach( var rhs in newStructure.BattleEffectPrefabs )
			{
				var	lhs	=	BattleEffectPrefabStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !BattleEffectPrefabStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "BattleEffectPrefabStructure" );
				}
			}
			
			//!	BattleEffectStructure
			foreach( var rhs in newStructure.BattleEffects )
			{
				var	lhs	=	BattleEffectStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !BattleEffectStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "BattleEffectStructure" );
				}
			}
			
			//!	BattleSparkTextPrefabStructure
			foreach( var rhs in newStructure.BattleSparkTextPrefabs )
			{
				var	lhs	=	BattleSparkTextPrefabStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !BattleSparkTextPrefabStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "BattleSparkTextPrefabStructure" );
				}
			}
			
			//!	SecretBoxAppearRateTypeStructure
			foreach( var rhs in newStructure.SecretBoxAppearRateTypes )
			{
				var	lhs	=	SecretBoxAppearRateTypeStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !SecretBoxAppearRateTypeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "SecretBoxAppearRateTypeStructure" );
				}
			}
			
			//!	BattleConditionStructure
			foreach( var rhs in newStructure.BattleConditions )
			{
				var	lhs	=	BattleConditionStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !BattleConditionStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "BattleConditionStructure" );
				}
			}
			
			//	CubeTradeStructure
			foreach( var rhs in newStructure.CubeTradeData )
			{
				var	lhs	=	CubeTradeStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CubeTradeStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CubeTradeStructure" );
				}
			}
			
			//	CubeSellStructure
			foreach( var rhs in newStructure.CubeSellData )
			{
				// Cube sell entries are matched by `TradeCardRank` through `GetByCardRank`. If two
				// entries share a rank, both are compared against whichever entry that lookup
				// returns for the rank.
				var	lhs	=	CubeSellStructure.GetByCardRank( rhs.TradeCardRank );
				if ( ReferenceEquals( rhs, lhs ) || !CubeSellStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CubeSellStructure" );
				}
			}
			
			//	CubeSellRateStructure
			foreach( var rhs in newStructure.CubeSellRateData )
			{
				var	lhs	=	CubeSellRateStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !CubeSellRateStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "CubeSellRateStructure" );
				}
			}
			
			//	SubTutorialStructure
			foreach( var rhs in newStructure.SubTutorials )
			{
				var	lhs	=	SubTutorialStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !SubTutorialStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "SubTutorialStructure" );
				}
			}
			
			//	GuideMessageStructure
			foreach( var rhs in newStructure.GuideMessages )
			{
				var	lhs	=	GuideMessageStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !GuideMessageStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "GuideMessageStructure" );
				}
			}
			
			//	StoneBonusRewardStructure
			StoneBonusRewardStructure.All().ForEach( ( x ) => { x.Dump(); } );
			// Same check as the other tables, but a mismatch also dumps the new entry.
			foreach( var rhs in newStructure.StoneBonusRewards )
			{
				var	lhs	=	StoneBonusRewardStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !StoneBonusRewardStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "StoneBonusRewardStructure" );
					// Prints the freshly mapped entry so it can be read next to the stored entries
					// dumped above.
					rhs.Dump();
					// Separates each mismatch's dump from the next one in the log.
					Debug.LogWarning( "---------------" );
				}
			}
			
			//	UserRankStructure
			foreach( var rhs in newStructure.BattleRanks )
			{
				// The new list comes from `BattleRanks`, while both the lookup and the comparison
				// use `UserRankStructure`.
				var	lhs	=	UserRankStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !UserRankStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "UserRankStructure" );
				}
			}

			//!	ExpeditionQuestStructure
			foreach( var rhs in newStructure.ExpeditionQuests )
			{
				// This is the last table checked. Its failures log "ExpeditionQuestStructure" like
				// the other loops, with no dump.
				var	lhs	=	ExpeditionQuestStructure.Get( rhs.Id );
				if ( ReferenceEquals( rhs, lhs ) || !ExpeditionQuestStructure.SameValue( rhs, lhs ) )
				{
					Debug.LogError( "ExpeditionQuestStructure" );
				}
			}
		}

		// ================================================================
		//! サーバーからののレスポンスを解析に成功した直後に行う処理
		/*!
			ModelsBaseWithServerForJson<RootStructure, ServerClass>から送られてくる
			コールバックを扱うための処理を書いた
			PostDownloadProcess()をオーバーライド。

			@param	json	サーバーからの生のデータ（json）
		*/
		public override void PostDownloadProcess( ref string json )
		{
			// Runs after the response has been parsed into `St`, so the lists are sorted in place
			// on the live data. The result says whether any list moved.
			bool	sortIsChanged	=	St.SortAllLists();

			// When nothing moved, `json` is left as the server sent it and no re-serialization
			// happens. When something moved, the string passed in by `ref` is replaced, so the
			// caller's copy matches the sorted order of `St` instead of the server's order.
			if ( sortIsChanged )
			{
				//	要素の並び順が変わったので再シリアライズ
				json	=	St.ToJson();
			}
		}
	}
}
