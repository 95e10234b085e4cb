using System;
using UnityEngine;
using Utility;
using System.Collections.Generic;
using System.Linq;
namespace Models
{
	/// <summary>
	/// Guide messages come from the third master data set.
	/// </summary>
	public class GuideMessageStructure:BaseStructure
	{
		public GuideMessageStructure()
		{
		}

		/// <summary>
		/// 表示メッセージ
		/// </summary>
		/// <value>The name.</value>
		public string Message { get; set; }

		/// <summary>
		/// 表示キャラクター
		/// </summary>
		/// <value>The name.</value>
		public string GuideCharacter { get; set; }

		/// <summary>
		/// 頭身
		/// </summary>
		/// <value>The name.</value>
		public string GuideFace { get; set; }

		/// <summary>
		/// メッセージのタイプ
		/// </summary>
		/// <value>The type.</value>
		public string MessageType { get; set; }

		/// <summary>
		/// 拡張ガイドメッセージのフラグ
		/// </summary>
		/// <value>拡張ガイドメッセージのフラグ</value>
		public string Flag { get; set; }

		/// <summary>
		/// 表示するメインクエストのID
		/// </summary>
		/// <value>メインクエストのStage</value>
		public string MainQuestId { get; set; }

		/// <summary>
		/// ストーリーボイスのID
		/// </summary>
		/// <value>ストーリーボイスのID</value>
		public string StoryVoiceId { get; set; }

		/// <summary>
		/// 表示順
		/// </summary>
		/// <value>The order.</value>
		public int Order { get; set; }

		/// <summary>
		/// 制限情報
		/// </summary>
		/// <value>The restrictions.</value>
		public List<RestrictionData> Restrictions { get; set; }

		/// <summary>
		/// 値が同一かチェックす(nullも許容する)
		/// </summary>
		/// <returns><c>true</c>, if value was sameed, <c>false</c> otherwise.</returns>
		/// <param name="x">The x coordinate.</param>
		/// <param name="y">The y coordinate.</param>
		public static bool SameValue(GuideMessageStructure x, GuideMessageStructure y)
		{
			// Two nulls are equal; GuideCharacter and Order are not compared.
			if(x == null && y == null) {
				return true;
			}
			if(x == null || y == null) {
				return false;
			}

			if(x.Message != y.Message) {
				return false;
			}
			if(x.GuideFace != y.GuideFace) {
				return false;
			}
			if(x.MessageType != y.MessageType) {
				return false;
			}
			if(x.Flag != y.Flag) {
				return false;
			}
			if(x.MainQuestId != y.MainQuestId) {
				return false;
			}
			if(x.StoryVoiceId != y.StoryVoiceId) {
				return false;
			}

			// Restrictions are compared element by element in order. A null list never equals an
			// empty list.
			if(x.Restrictions != null && y.Restrictions != null) {
				if(x.Restrictions.Count != y.Restrictions.Count) {
					return false;
				}
				for(int i = 0; i < x.Restrictions.Count; i++) {
					if(!RestrictionData.SameValue(x.Restrictions[i], y.Restrictions[i])) {
						return false;
					}
				}
			}else if(x.Restrictions != null || y.Restrictions != null) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 登録されている開放条件をすべて取得する
		/// </summary>
		/// <returns>The all restrictions.</returns>
		public List<RestrictionBase> GetAllRestrictions()
		{
			return new RestrictionHandler(Restrictions).GetAllRestrictions();
		}

		/// <summary>
		/// すべての条件に合格しているか
		/// </summary>
		/// <param name="user">User.</param>
		public bool AllRestrictionIsCleared(UserStructure user)
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsCleared(user);
		}

		/// <summary>
		/// 指定のジャンルをすべてクリア済みか
		/// </summary>
		/// <param name="user">User.</param>
		/// <param name="restrictionValue">Restriction value.</param>
		public bool AllRestrictionIsClearedBy<T>(UserStructure user, string restrictionValue) where T : RestrictionBase
		{
			return new RestrictionHandler(Restrictions).AllRestrictionIsClearedBy<T>(user, restrictionValue);
		}

		/// <summary>
		/// 指定の制限を取得する
		/// </summary>
		/// <returns>The restriction of.</returns>
		public T GetRestrictionOf<T>() where T : RestrictionBase
		{
			return new RestrictionHandler(Restrictions).GetRestrictionOf<T>();
		}

		/// <summary>
		/// 指定のIDの情報を返す
		/// </summary>
		/// <returns>The get.</returns>
		/// <param name="key">Key.</param>
		public static GuideMessageStructure Get(string key)
		{
			List<GuideMessageStructure> data = GuideMessageStructure.All();
			// Lookup uses the shared binary search helper on the full list.
			GuideMessageStructure st = GuideMessageStructure.BinarySearchFromList(data, key);
			return st;
		}

		/// <summary>
		/// 拡張ガイドメッセージの取得
		/// </summary>
		/// <returns>The available expand guide message.</returns>
		public static GuideMessageStructure GetAvailableExpandGuideMessage()
		{
			//拡張ガイドメッセージの取得
			List<GuideMessageStructure> guideMessageList = new List<GuideMessageStructure>(GuideMessageStructure.All());
			//Order順にソート
			guideMessageList.Sort((a, b) => a.Order - b.Order);

			for(int i = 0; i < guideMessageList.Count; i++) {
				// The lowest-Order expand message whose flag check passes is returned.
				if(guideMessageList[i].MessageType == ConstantsStructure.Get().EXPAND_GUIDE_MESSAGE_ID) {
					//拡張ガイドメッセージのフラグをチェック
					if(CheckClearExpandGuidMessageFlag(guideMessageList[i].Flag)) {
						return guideMessageList[i];
					}
				}
			}

			return null;
		}

		/// <summary>
		/// 拡張ガイドメッセージのフラグをチェック
		/// </summary>
		/// <returns><c>true</c>, if clear expand guid message flag was checked, <c>false</c> otherwise.</returns>
		/// <param name="messageFlag">Message flag.</param>
		public static bool CheckClearExpandGuidMessageFlag(string messageFlag)
		{
			switch(messageFlag) {
				//アクティビティのフラグが有効な時
				case "CanUpwell":
				case "FinishConstructionBuild":
					//全ての有効なアクティビティの確認を行う
					return Singleton<G>.Instance.User.St.Expand.CheckAllUfacility(messageFlag);
				//拡張アクティビティ レベルアップ可能時
				case "ConstructionLevel":
					return Singleton<G>.Instance.User.St.Expand.CanLevelUpConstruction();
				//アクティビティ建造
				case "CanConstructionBuild":
					//有効なアクティビティの確認を行う
					return Singleton<G>.Instance.User.St.Expand.CanBuildConstruction();
				//アクティビティのミッション
				case "AvailableExpandMission":
					return (Singleton<G>.Instance.User.St.GetAvailableMissionList().Count > 0);
				// Unknown flags, including a null flag, count as cleared.
				default:
					return true;
			}
		}

		/// <summary>
		/// 全データを配列で返す
		/// </summary>
		/// <returns>The all.</returns>
		public static List<GuideMessageStructure> All()
		{
			return Singleton<G>.Instance.DataThird.St.GuideMessages;
		}

		/// <summary>
		/// ランダムしたすべて
		/// </summary>
		/// <returns>The all.</returns>
		public static List<GuideMessageStructure> RandomAll()
		{
			List<GuideMessageStructure> st = new List<GuideMessageStructure>();
			// Shuffles by giving each message a random key. A new list is returned and the master
			// list is left untouched.
			st.AddRange(All().OrderBy((GuideMessageStructure _) => Singleton<G>.Instance.RND.Next()));
			return st;
		}

		/// <summary>
		/// 拡張ガイドメッセージ以外のメッセージ
		/// </summary>
		/// <returns>The all by mypage.</returns>
		public static List<GuideMessageStructure> RandomAllByMypage()
		{
			List<GuideMessageStructure> list = new List<GuideMessageStructure>();
			list.AddRange(All().FindAll(
				(GuideMessageStructure msg) => {
					// Leaves out expand guide messages, which are chosen by
					// GetAvailableExpandGuideMessage.
					return msg.MessageType != ConstantsStructure.Get().EXPAND_GUIDE_MESSAGE_ID;
				}
			).OrderBy((GuideMessageStructure _) => Singleton<G>.Instance.RND.Next()));
			return list;
		}
	}
}
